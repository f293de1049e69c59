using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.Dlc;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Combines the host's DLC catalog with the add-on settings. The host decides what is installed,
/// verified and enabled; a setting can only switch an enabled add-on off, never on.
/// </summary>
internal static class DlcEffectiveResolution
{
    public static DlcEffectiveCatalogSnapshot ResolveCatalogSnapshot(
        DlcCatalogSnapshot hostSnapshot,
        IReadOnlyDictionary<string, DlcProgramOptionSnapshot> programOptionsByDlcId,
        DateTimeOffset resolvedAtUtc)
    {
        // Settings are keyed by canonical id, so an add-on known under both spellings has one entry.
        var programOptions = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        foreach (var (dlcId, option) in programOptionsByDlcId)
        {
            programOptions[DlcIdCanonicalizer.NormalizeCanonical(dlcId, option.DlcId)] = option;
        }

        var entries = hostSnapshot.Entries
            .Select(entry => DlcIdCanonicalizer.NormalizeCanonical(ResolveHostDlcId(entry)))
            .Concat(programOptions.Keys)
            .Where(dlcId => dlcId.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(dlcId => dlcId, StringComparer.OrdinalIgnoreCase)
            .Select(dlcId => ResolveEntry(
                hostSnapshot,
                dlcId,
                programOptions.GetValueOrDefault(dlcId),
                resolvedAtUtc))
            .ToList();

        return new DlcEffectiveCatalogSnapshot
        {
            HostSnapshot = hostSnapshot,
            ProgramOptionsByDlcId = programOptions,
            Entries = entries,
            ResolvedAtUtc = resolvedAtUtc
        };
    }

    public static DlcEffectiveCatalogEntry ResolveEntry(
        DlcCatalogSnapshot hostSnapshot,
        string requestedDlcId,
        DlcProgramOptionSnapshot? programOption,
        DateTimeOffset resolvedAtUtc)
    {
        var dlcId = DlcIdCanonicalizer.NormalizeCanonical(requestedDlcId);
        var matchingHostEntries = hostSnapshot.Entries
            .Where(entry => string.Equals(
                DlcIdCanonicalizer.NormalizeCanonical(ResolveHostDlcId(entry)),
                dlcId,
                StringComparison.Ordinal))
            .ToList();
        // Of several packages for one add-on, the enabled one speaks for it.
        var hostEntry = matchingHostEntries
            .OrderByDescending(entry => entry.IsEnabled)
            .ThenByDescending(entry => entry.VerifiedGrant is not null)
            .FirstOrDefault();

        var hostIsInstalled = hostEntry is not null;
        var hostIsEnabled = hostEntry?.IsEnabled == true;
        var hostIsVerified = hostEntry?.VerifiedGrant is not null;
        // The catalog enables a package only after its grant checks passed.
        var hostIsActive = hostIsEnabled && hostEntry!.LifecycleState == DlcLifecycleState.Enabled;
        var disableOverrideApplied = programOption?.IsDisabled == true;
        var isEnabled = hostIsEnabled && !disableOverrideApplied;

        return new DlcEffectiveCatalogEntry
        {
            DlcId = dlcId,
            MatchedDlcId = hostEntry is null ? null : ResolveHostDlcId(hostEntry),
            DisplayName = ResolveDisplayName(hostEntry, dlcId),
            IsInstalled = hostIsInstalled,
            IsEnabled = isEnabled,
            IsVerified = hostIsVerified,
            IsActive = hostIsActive && !disableOverrideApplied,
            Status = hostEntry is null
                ? "NotInstalled"
                : disableOverrideApplied && hostIsEnabled
                    ? DlcLoadStatus.Disabled.ToString()
                    : hostEntry.Status.ToString(),
            LifecycleState = hostEntry is null
                ? "NotInstalled"
                : disableOverrideApplied && hostIsEnabled
                    ? DlcLifecycleState.Disabled.ToString()
                    : hostEntry.LifecycleState.ToString(),
            FailureReason = hostEntry is null
                ? $"DLC '{dlcId}' is not installed."
                : disableOverrideApplied && hostIsEnabled
                    ? $"DLC '{dlcId}' is turned off in the program options."
                    : hostEntry.FailureReason,
            HostIsInstalled = hostIsInstalled,
            HostIsEnabled = hostIsEnabled,
            HostIsVerified = hostIsVerified,
            HostIsActive = hostIsActive,
            HostStatus = hostEntry?.Status.ToString(),
            HostLifecycleState = hostEntry?.LifecycleState.ToString(),
            HostFailureReason = hostEntry?.FailureReason,
            ProgramOptionApplied = programOption is not null,
            ProgramOptionSource = programOption?.Source,
            ProgramOptionUpdatedAtUtc = programOption?.UpdatedAtUtc,
            DisableOverrideApplied = disableOverrideApplied,
            DisableOverrideSource = disableOverrideApplied ? programOption!.Source : null,
            DisableOverrideUpdatedAtUtc = disableOverrideApplied ? programOption!.UpdatedAtUtc : null,
            HostEntry = hostEntry,
            MatchingHostEntries = matchingHostEntries,
            ProgramOption = programOption ?? new DlcProgramOptionSnapshot { DlcId = dlcId }
        };
    }

    private static string ResolveHostDlcId(DlcCatalogEntry entry)
    {
        return entry.Descriptor?.DlcId is { Length: > 0 } descriptorId
            ? descriptorId
            : entry.Manifest?.DlcId is { Length: > 0 } manifestId
                ? manifestId
                : entry.CandidateName;
    }

    private static string ResolveDisplayName(DlcCatalogEntry? hostEntry, string dlcId)
    {
        return hostEntry?.Descriptor?.DisplayName is { Length: > 0 } descriptorName
            ? descriptorName
            : hostEntry?.Manifest?.DisplayName is { Length: > 0 } manifestName
                ? manifestName
                : dlcId;
    }
}
