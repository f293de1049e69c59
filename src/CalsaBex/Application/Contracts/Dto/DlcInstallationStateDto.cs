/*
 * Installation state of one DLC and, in the Host-prefixed fields, the same flags, status,
 * lifecycle state and failure reason for the host. The last three fields record whether a disable
 * override was applied, its source and when it was updated. Status and lifecycle values are plain
 * strings, so their allowed values are set by whatever fills them.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DlcInstallationStateDto
{
    [Id(0)] public string DlcId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public bool IsInstalled { get; set; }
    [Id(3)] public bool IsEnabled { get; set; }
    [Id(4)] public bool IsVerified { get; set; }
    [Id(5)] public string Status { get; set; } = string.Empty;
    [Id(6)] public string LifecycleState { get; set; } = string.Empty;
    [Id(7)] public bool IsActive { get; set; }
    [Id(8)] public string? FailureReason { get; set; }
    [Id(9)] public bool HostIsInstalled { get; set; }
    [Id(10)] public bool HostIsEnabled { get; set; }
    [Id(11)] public bool HostIsVerified { get; set; }
    [Id(12)] public bool HostIsActive { get; set; }
    [Id(13)] public string? HostStatus { get; set; }
    [Id(14)] public string? HostLifecycleState { get; set; }
    [Id(15)] public string? HostFailureReason { get; set; }
    [Id(16)] public bool DisableOverrideApplied { get; set; }
    [Id(17)] public string? OverrideSource { get; set; }
    [Id(18)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
}
