using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public static partial class TokenMonitorQuotaGate
{
    /// <summary>
    /// Snapshots without quota provenance accept only available data from the ccs source. With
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
            return snapshot.Status == TokenMonitorUsageStatus.available &&
                   snapshot.Source == TokenMonitorUsageSource.ccs;
        }

        return snapshot.QuotaStatus == TokenMonitorUsageStatus.available &&
               snapshot.QuotaSource is
                   TokenMonitorQuotaSource.codexRateLimits or
                   TokenMonitorQuotaSource.claudeCodeOAuthApi;
    }
}
