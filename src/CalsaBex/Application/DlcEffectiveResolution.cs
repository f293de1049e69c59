/*
 * Builds effective DLC catalog entries by matching each add-on id against the host catalog and its
 * program option. ResolveCatalogSnapshot canonicalizes the option keys, gathers ids from both host
 * entries and options, and resolves each one through ResolveEntry, so an option for an add-on the
 * host lacks still yields a NotInstalled entry. ResolveEntry picks one host entry, derives the
 * host flags, lowers them by the disable override and returns host and effective values side by
 * side. Ids are deduplicated ignoring case but matched ordinally after canonicalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.Dlc;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Combines the host's DLC catalog with the program options (the per-add-on disable switch) into
/// the effective state. A program option can only switch an add-on off: the effective flags are
/// never higher than the host's own install, grant and load state.
/// </summary>
internal static class DlcEffectiveResolution
{
    /// <summary>
    /// Status and lifecycle text for an id that matches no host entry.
    /// </summary>
    private const string NotInstalledStatus = "NotInstalled";

    public static DlcEffectiveCatalogSnapshot ResolveCatalogSnapshot(
        DlcCatalogSnapshot hostSnapshot,
        IReadOnlyDictionary<string, DlcProgramOptionSnapshot> programOptionsByDlcId,
        DateTimeOffset resolvedAtUtc)
    {
        // Case-insensitive, so a lookup by any casing of a canonical id finds its option.
        var options = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        foreach (var (dlcId, option) in programOptionsByDlcId)
        {
            // The option's own DlcId is passed along with the key; when two keys canonicalize to
            // one id, the later one in enumeration order overwrites the earlier.
            options[DlcIdCanonicalizer.NormalizeCanonical(dlcId, option.DlcId)] = option;
        }

        // Host ids come first, then option ids; empty ids are dropped and duplicates removed
        // ignoring case, keeping the first spelling. E.g. host ids a, b and option keys B, c give
        // a, b, c, where c resolves as not installed.
        var dlcIds = hostSnapshot.Entries
            .Select(ResolveHostEntryId)
            .Concat(options.Keys)
            .Where(dlcId => dlcId.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Entries keep the order of the id list and share one timestamp.
        return new DlcEffectiveCatalogSnapshot
        {
            HostSnapshot = hostSnapshot,
            ProgramOptionsByDlcId = options,
            Entries = dlcIds
                .Select(dlcId => ResolveEntry(
                    hostSnapshot,
                    dlcId,
                    options.GetValueOrDefault(dlcId),
                    resolvedAtUtc))
                .ToList(),
            ResolvedAtUtc = resolvedAtUtc
        };
    }

    public static DlcEffectiveCatalogEntry ResolveEntry(
        DlcCatalogSnapshot hostSnapshot,
        string dlcId,
        DlcProgramOptionSnapshot? programOption,
        DateTimeOffset resolvedAtUtc)
    {
        var canonicalDlcId = DlcIdCanonicalizer.NormalizeCanonical(dlcId);
        // Several host entries can resolve to the same canonical id, so all of them are collected.
        var matchingEntries = hostSnapshot.Entries
            .Where(entry => string.Equals(ResolveHostEntryId(entry), canonicalDlcId, StringComparison.Ordinal))
            .ToList();
        // An enabled candidate wins over failed or disabled copies of the same add-on.
        var hostEntry = matchingEntries.FirstOrDefault(entry => entry.IsEnabled) ?? matchingEntries.FirstOrDefault();

        var hostIsInstalled = hostEntry is not null;
        var hostIsEnabled = hostEntry?.IsEnabled ?? false;
        var hostIsVerified = hostEntry?.VerifiedGrant is not null;
        // Active needs all four: installed, enabled, a verified grant and load status Enabled. An
        // enabled entry without a VerifiedGrant is enabled but not active.
        var hostIsActive = hostIsInstalled &&
                           hostIsEnabled &&
                           hostIsVerified &&
                           hostEntry!.Status == DlcLoadStatus.Enabled;
        // Enum names as text; both stay null when no host entry matched.
        var hostStatus = hostEntry?.Status.ToString();
        var hostLifecycleState = hostEntry?.LifecycleState.ToString();

        // Without an option, a default one for this id is used, so later reads need no null
        // checks.
        var option = programOption ?? new DlcProgramOptionSnapshot { DlcId = canonicalDlcId };
        // A passed option counts as applied only when it carries something: the disable flag, an
        // update time or a non-blank source; an option with none of these is reported as not
        // applied.
        var programOptionApplied = programOption is not null &&
                                   (programOption.IsDisabled ||
                                    programOption.UpdatedAtUtc is not null ||
                                    !string.IsNullOrWhiteSpace(programOption.Source));
        var disableOverrideApplied = option.IsDisabled;

        // The override can only lower: host enabled with the option disabled gives false, and with
        // the host disabled no option makes it true.
        var isEnabled = hostIsEnabled && !disableOverrideApplied;
        var isActive = hostIsActive && !disableOverrideApplied;
        // Precedence is not installed, then the disable override, then the host's own value; an
        // option disabling an add-on the host lacks still reports NotInstalled. The null-forgiving
        // reads are reached only when a host entry exists.
        var status = !hostIsInstalled
            ? NotInstalledStatus
            : disableOverrideApplied
                ? DlcLoadStatus.Disabled.ToString()
                : hostStatus!;
        var lifecycleState = !hostIsInstalled
            ? NotInstalledStatus
            : disableOverrideApplied
                ? DlcLifecycleState.Disabled.ToString()
                : hostLifecycleState!;
        // Same precedence as status; a non-blank option source is appended in parentheses, so
        // source X gives "... disabled by program option (X)."
        var failureReason = !hostIsInstalled
            ? $"DLC '{canonicalDlcId}' is not installed."
            : disableOverrideApplied
                ? $"DLC '{canonicalDlcId}' is disabled by program option{(string.IsNullOrWhiteSpace(option.Source) ? string.Empty : $" ({option.Source})")}."
                : hostEntry!.FailureReason;

        // Effective and host values are both returned, so what the override changed stays visible;
        // option source and time are filled only while the option or override applies, otherwise
        // null.
        return new DlcEffectiveCatalogEntry
        {
            DlcId = canonicalDlcId,
            // The host entry's own id, which can differ from the canonical DlcId in its spelling.
            MatchedDlcId = hostEntry is null ? null : hostEntry.Descriptor?.DlcId ?? hostEntry.Manifest?.DlcId ?? hostEntry.CandidateName,
            DisplayName = ResolveDisplayName(hostEntry, canonicalDlcId),
            IsInstalled = hostIsInstalled,
            IsEnabled = isEnabled,
            IsVerified = hostIsVerified,
            IsActive = isActive,
            Status = status,
            LifecycleState = lifecycleState,
            FailureReason = failureReason,
            HostIsInstalled = hostIsInstalled,
            HostIsEnabled = hostIsEnabled,
            HostIsVerified = hostIsVerified,
            HostIsActive = hostIsActive,
            HostStatus = hostStatus,
            HostLifecycleState = hostLifecycleState,
            HostFailureReason = hostEntry?.FailureReason,
            ProgramOptionApplied = programOptionApplied,
            ProgramOptionSource = programOptionApplied ? option.Source : null,
            ProgramOptionUpdatedAtUtc = programOptionApplied ? option.UpdatedAtUtc : null,
            DisableOverrideApplied = disableOverrideApplied,
            DisableOverrideSource = disableOverrideApplied ? option.Source : null,
            DisableOverrideUpdatedAtUtc = disableOverrideApplied ? option.UpdatedAtUtc : null,
            HostEntry = hostEntry,
            MatchingHostEntries = matchingEntries,
            ProgramOption = option
        };
    }

    /// <summary>
    /// The loaded descriptor's id first, then the manifest's, then the folder name.
    /// </summary>
    private static string ResolveHostEntryId(DlcCatalogEntry entry)
    {
        return DlcIdCanonicalizer.NormalizeCanonical(
            entry.Descriptor?.DlcId,
            DlcIdCanonicalizer.NormalizeCanonical(entry.Manifest?.DlcId, entry.CandidateName));
    }

    private static string ResolveDisplayName(DlcCatalogEntry? hostEntry, string canonicalDlcId)
    {
        // Descriptor name first, then the manifest's; blank names are skipped, and when neither
        // has text the canonical id is used. The chosen name is trimmed, so "  Pack " becomes
        // "Pack".
        var displayName = hostEntry?.Descriptor?.DisplayName;
        if (string.IsNullOrWhiteSpace(displayName))
        {
            displayName = hostEntry?.Manifest?.DisplayName;
        }

        return string.IsNullOrWhiteSpace(displayName) ? canonicalDlcId : displayName.Trim();
    }
}
