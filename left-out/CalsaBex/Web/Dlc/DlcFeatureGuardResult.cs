/*
 * Pairs a feature key with a DLC access snapshot to decide whether that feature may run. When it
 * may not, ToErrorDto turns the same snapshot into a structured error.
 */
using CalsaBex.Orleans;

namespace CalsaBex.Web.Dlc;

/// <summary>
/// 表示一次 DLC Feature 前置判断的结果。
/// </summary>
public sealed record DlcFeatureGuardResult(
    string FeatureKey,
    DlcAccessStateSnapshot Snapshot)
{
    /// <summary>
    /// Only the snapshot's overall IsActive flag decides this. The separate installed, enabled and
    /// verified flags, the host state and any override are not checked here, though they are copied
    /// into the error.
    /// </summary>
    public bool IsAllowed => Snapshot.IsActive;

    /// <summary>
    /// Does not check IsAllowed itself. It copies every snapshot field alongside the fixed code
    /// "FeatureDisabled", so a client can see which DLC or host condition is off. The message names
    /// the feature key and the DLC display name.
    /// </summary>
    public DlcFeatureDisabledErrorDto ToErrorDto()
    {
        return new DlcFeatureDisabledErrorDto
        {
            Error = $"Feature '{FeatureKey}' requires active DLC '{Snapshot.DisplayName}'.",
            ErrorCode = "FeatureDisabled",
            FeatureKey = FeatureKey,
            DlcId = Snapshot.DlcId,
            DisplayName = Snapshot.DisplayName,
            Status = Snapshot.Status,
            IsInstalled = Snapshot.IsInstalled,
            IsEnabled = Snapshot.IsEnabled,
            IsVerified = Snapshot.IsVerified,
            IsActive = Snapshot.IsActive,
            FailureReason = Snapshot.FailureReason,
            HostIsInstalled = Snapshot.HostIsInstalled,
            HostIsEnabled = Snapshot.HostIsEnabled,
            HostIsVerified = Snapshot.HostIsVerified,
            HostIsActive = Snapshot.HostIsActive,
            HostStatus = Snapshot.HostStatus,
            HostLifecycleState = Snapshot.HostLifecycleState,
            HostFailureReason = Snapshot.HostFailureReason,
            DisableOverrideApplied = Snapshot.DisableOverrideApplied,
            OverrideSource = Snapshot.OverrideSource,
            OverrideUpdatedAtUtc = Snapshot.OverrideUpdatedAtUtc
        };
    }
}
