using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HealthStatusDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public int ResponseTimeMs { get; set; }
    [Id(2)] public DateTime LastCheckTime { get; set; }
    [Id(3)] public ErrorDto Error { get; set; }
    [Id(4)] public string ValidationMode { get; set; } = string.Empty;
    [Id(5)] public string CheckedModel { get; set; } = string.Empty;
    [Id(6)] public bool ValidationPassed { get; set; }
    [Id(7)] public string ExpectedResponse { get; set; } = string.Empty;
    [Id(8)] public string ActualResponse { get; set; } = string.Empty;
    [Id(9)] public string NormalizedResponse { get; set; } = string.Empty;
    [Id(10)] public string Version { get; set; } = string.Empty;
    [Id(11)] public string ResolvedExecutablePath { get; set; } = string.Empty;
    [Id(12)] public bool IsProbeRunning { get; set; }
    [Id(13)] public bool IsStale { get; set; }
    [Id(14)] public bool IsRecovered { get; set; }
    [Id(15)] public int SnapshotVersion { get; set; }
    [Id(16)] public DateTime? ProbeStartedAtUtc { get; set; }
    [Id(17)] public DateTime? ProbeFinishedAtUtc { get; set; }
    [Id(18)] public string ProbeReason { get; set; } = string.Empty;
}
