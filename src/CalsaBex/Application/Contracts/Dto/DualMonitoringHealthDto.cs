/*
 * Health report across agent CLIs: optional statuses for three named tools, a list of monitoring
 * channels, the overall status and the UTC time of the check.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DualMonitoringHealthDto
{
    [Id(0)] public HealthStatusDto? ClaudeCode { get; set; }
    [Id(1)] public HealthStatusDto? Codex { get; set; }
    [Id(2)] public HealthStatusDto? Copilot { get; set; }
    [Id(3)] public List<AgentCliMonitoringChannelDto> Channels { get; set; } = [];
    [Id(4)] public HealthStatus OverallStatus { get; set; }
    [Id(5)] public DateTime CheckedAtUtc { get; set; }
}
