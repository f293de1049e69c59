using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DualMonitoringHealthDto
{
    [Id(0)] public string ClaudeCode { get; set; } = string.Empty;
    [Id(1)] public string Codex { get; set; } = string.Empty;
    [Id(2)] public List<string>? Copilot { get; set; } = [];
    [Id(3)] public FrontendConfigGlobalNotificationChannelsDto Channels { get; set; }
    [Id(4)] public string OverallStatus { get; set; } = string.Empty;
    [Id(5)] public DateTime CheckedAtUtc { get; set; }
}
