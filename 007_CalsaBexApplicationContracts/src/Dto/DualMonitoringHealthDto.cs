using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DualMonitoringHealthDto
{
    [Id(0)] public string ClaudeCode { get; set; } = string.Empty;
    [Id(1)] public string Codex { get; set; } = string.Empty;
    [Id(2)] public string Copilot { get; set; } = string.Empty;
    [Id(3)] public List<string> Channels { get; set; } = [];
    [Id(4)] public string OverallStatus { get; set; } = string.Empty;
    [Id(5)] public DateTime CheckedAtUtc { get; set; }
}
