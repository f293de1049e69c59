using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public static partial class TokenMonitorQuotaGate
{
    /// <summary>
    /// Snapshots without quota provenance accept only ok data from the host hub, the usage source that carries limits. With
    /// provenance, only available quota from the two named quota sources counts. Everything else is
    /// rejected, including stale and failed data.
    /// </summary>
    public static bool IsUsable(TokenMonitorUsageSnapshotDto? snapshot)
    {
        if (snapshot is null || snapshot.Limits is null)
        {
            return false;
        }

        if (!HasQuotaProvenance(snapshot))
        {
            return snapshot.Status == TokenMonitorUsageStatus.ok &&
                   snapshot.Source == TokenMonitorUsageSource.hostHub;
        }

        return snapshot.QuotaStatus == TokenMonitorUsageStatus.ok &&
               snapshot.QuotaSource is
                   TokenMonitorQuotaSource.hostHub or
                   TokenMonitorQuotaSource.magpie;
    }

    /// <summary>
    /// A snapshot carries quota provenance once a separate quota read has been attempted.
    /// </summary>
    private static bool HasQuotaProvenance(TokenMonitorUsageSnapshotDto snapshot) =>
        snapshot.QuotaSource is not null || snapshot.QuotaStatus is not null;
}
