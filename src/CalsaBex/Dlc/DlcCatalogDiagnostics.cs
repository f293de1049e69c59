/*
 * Logs a finished DLC warmup snapshot, with every message prefixed by the host component name.
 * First comes one information line with counts of entries, enabled entries, verified grants and
 * available content mounts. Then each entry gets one line: information with its source and mount
 * count when enabled, otherwise a warning with status, lifecycle state and failure reason.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.Dlc;

public static class DlcCatalogDiagnostics
{
    public static void LogSnapshot(ILogger logger, string hostComponent, DlcCatalogSnapshot snapshot)
    {
        logger.LogInformation(
            "{HostComponent} DLC warmup completed. Entries={EntryCount}, Enabled={EnabledCount}, VerifiedGrants={GrantCount}, ContentMounts={ContentMountCount}.",
            hostComponent,
            snapshot.Entries.Count,
            snapshot.EnabledEntries.Count,
            snapshot.VerifiedGrants.Count,
            snapshot.Entries.SelectMany(entry => entry.ContentMounts).Count(mount => mount.IsAvailable));

        foreach (var entry in snapshot.Entries)
        {
            if (entry.IsEnabled)
            {
                logger.LogInformation(
                    "{HostComponent} DLC '{CandidateName}' enabled from {SourceFormat} at '{DirectoryPath}' with {ContentMountCount} content mounts.",
                    hostComponent,
                    entry.CandidateName,
                    entry.SourceFormat,
                    entry.DirectoryPath,
                    entry.ContentMounts.Count);

                // Skips the warning so an enabled entry is logged once.
                continue;
            }

            logger.LogWarning(
                "{HostComponent} DLC '{CandidateName}' is {Status}/{LifecycleState} ({SourceFormat}). Failure={FailureReason}",
                hostComponent,
                entry.CandidateName,
                entry.Status,
                entry.LifecycleState,
                entry.SourceFormat,
                entry.FailureReason ?? "<none>");
        }
    }
}
