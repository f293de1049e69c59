/*
 * Pairs a feature key with a DLC access snapshot to decide whether the feature may run and, when
 * it may not, to build an error payload from that snapshot.
 */
using CalsaBex.Orleans;

namespace CalsaBex.Web.Dlc;

public sealed record DlcFeatureGuardResult(
    string FeatureKey,
    DlcAccessStateSnapshot Snapshot)
{
    /// <summary>
    /// Permission rests only on the snapshot's IsActive flag; being installed, enabled or verified
    /// does not by itself allow the feature.
    /// </summary>
    public bool IsAllowed => Snapshot.IsActive;

    public DlcFeatureDisabledErrorDto ToErrorDto()
    {
        // Copies the snapshot's DLC, host and override state, adds the feature key and the fixed
        // code "FeatureDisabled", and writes a message naming both the feature and the DLC display
        // name.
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
