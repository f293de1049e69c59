/*
 * Adds to a probe's status, timing, error and version the details of a validation run: the mode,
 * the model checked, the pass flag, and the expected, actual and normalized replies. It also
 * carries running, stale and recovered flags, a snapshot version and probe start, finish and
 * reason.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Result of one health probe. AgentCliMonitoringChannelDto and CodeServerHealthSnapshotDto extend
/// it; their Ids are numbered separately from these.
/// </summary>
[GenerateSerializer]
public class HealthStatusDto
{
    [Id(0)] public HealthStatus Status { get; set; }
    [Id(1)] public long? ResponseTimeMs { get; set; }
    [Id(2)] public DateTime LastCheckTime { get; set; }
    [Id(3)] public string? Error { get; set; }
    [Id(4)] public string? Version { get; set; }
    [Id(5)] public string? ResolvedExecutablePath { get; set; }
    [Id(6)] public string? ValidationMode { get; set; }
    [Id(7)] public string? CheckedModel { get; set; }
    [Id(8)] public bool? ValidationPassed { get; set; }
    [Id(9)] public string? ExpectedResponse { get; set; }
    [Id(10)] public string? ActualResponse { get; set; }
    [Id(11)] public string? NormalizedResponse { get; set; }
    [Id(12)] public bool IsProbeRunning { get; set; }
    [Id(13)] public bool IsStale { get; set; }
    [Id(14)] public bool IsRecovered { get; set; }
    [Id(15)] public long SnapshotVersion { get; set; }
    [Id(16)] public DateTime? ProbeStartedAtUtc { get; set; }
    [Id(17)] public DateTime? ProbeFinishedAtUtc { get; set; }
    /// <summary>
    /// New fields here take Id 19 onward. An existing Id must not be reused or renumbered, or the
    /// Orleans serializer will read data written with the old numbers into the wrong fields.
    /// </summary>
    [Id(18)] public string? ProbeReason { get; set; }
}
