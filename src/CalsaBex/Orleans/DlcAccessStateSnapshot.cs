/*
 * Holds one Host-resolved DLC access state as an immutable record that Orleans can serialize: the
 * id asked for, the id it resolved to and any matched id, local install, enable, verify and active
 * flags with status text, a parallel set of Host-side flags, disable-override details, and resolve
 * and cache-expiry times. ToInstallationStateDto copies most of these into the contract DTO.
 */
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Snapshot of a Host-resolved DLC access state.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.DlcAccessStateSnapshot")]
public sealed record DlcAccessStateSnapshot
{
    /// <summary>
    /// Each Id number is the member's Orleans wire identity, so keep every existing number fixed
    /// and give any new member a new one; otherwise peers holding another copy of the type read
    /// fields into the wrong members.
    /// </summary>
    [Id(0)]
    public string RequestedDlcId { get; init; } = string.Empty;

    [Id(1)]
    public string DlcId { get; init; } = string.Empty;

    [Id(2)]
    public string? MatchedDlcId { get; init; }

    [Id(3)]
    public string DisplayName { get; init; } = string.Empty;

    [Id(4)]
    public bool IsInstalled { get; init; }

    [Id(5)]
    public bool IsEnabled { get; init; }

    [Id(6)]
    public bool IsVerified { get; init; }

    [Id(7)]
    public bool IsActive { get; init; }

    /// <summary>
    /// The unprefixed status strings default to empty, while the Host-prefixed strings at Ids 17 to
    /// 19 are nullable and start as null.
    /// </summary>
    [Id(8)]
    public string Status { get; init; } = string.Empty;

    [Id(9)]
    public string LifecycleState { get; init; } = string.Empty;

    [Id(10)]
    public string? FailureReason { get; init; }

    [Id(11)]
    public DateTimeOffset ResolvedAtUtc { get; init; }

    [Id(12)]
    public DateTimeOffset CacheExpiresAtUtc { get; init; }

    [Id(13)]
    public bool HostIsInstalled { get; init; }

    [Id(14)]
    public bool HostIsEnabled { get; init; }

    [Id(15)]
    public bool HostIsVerified { get; init; }

    [Id(16)]
    public bool HostIsActive { get; init; }

    [Id(17)]
    public string? HostStatus { get; init; }

    [Id(18)]
    public string? HostLifecycleState { get; init; }

    [Id(19)]
    public string? HostFailureReason { get; init; }

    [Id(20)]
    public bool DisableOverrideApplied { get; init; }

    [Id(21)]
    public string? OverrideSource { get; init; }

    [Id(22)]
    public DateTimeOffset? OverrideUpdatedAtUtc { get; init; }

    /// <summary>
    /// Copies field by field under the same names. RequestedDlcId, MatchedDlcId, ResolvedAtUtc and
    /// CacheExpiresAtUtc are not copied, so code that needs them must keep the snapshot.
    /// </summary>
    public DlcInstallationStateDto ToInstallationStateDto()
    {
        return new DlcInstallationStateDto
        {
            DlcId = DlcId,
            DisplayName = DisplayName,
            IsInstalled = IsInstalled,
            IsEnabled = IsEnabled,
            IsVerified = IsVerified,
            IsActive = IsActive,
            Status = Status,
            LifecycleState = LifecycleState,
            FailureReason = FailureReason,
            HostIsInstalled = HostIsInstalled,
            HostIsEnabled = HostIsEnabled,
            HostIsVerified = HostIsVerified,
            HostIsActive = HostIsActive,
            HostStatus = HostStatus,
            HostLifecycleState = HostLifecycleState,
            HostFailureReason = HostFailureReason,
            DisableOverrideApplied = DisableOverrideApplied,
            OverrideSource = OverrideSource,
            OverrideUpdatedAtUtc = OverrideUpdatedAtUtc
        };
    }
}
