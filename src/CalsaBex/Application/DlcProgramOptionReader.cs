/*
 * Supplies per-DLC program options by merging values from application configuration with values
 * persisted in the system configuration grain. Configured options come from a fixed map built on
 * each call, and persisted ones come from the grain. For each DLC id, MergeProgramOption picks the
 * persisted snapshot only when it looks explicitly set. Otherwise it falls back to the configured
 * one, and failing that to a default snapshot holding just the id. Results are fresh copies, and
 * all id lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Dlc;
using CalsaBex.Orleans;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

internal sealed class DlcProgramOptionReader : IDlcProgramOptionReader, ITransientDependency
{
    private readonly IOptions<DlcProgramOptions> _options;
    private readonly IGrainFactory _grainFactory;

    public DlcProgramOptionReader(
        IOptions<DlcProgramOptions> options,
        IGrainFactory grainFactory)
    {
        _options = options;
        _grainFactory = grainFactory;
    }

    public async Task<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>> GetProgramOptionsAsync(
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here; the grain call below does not receive the token.
        cancellationToken.ThrowIfCancellationRequested();

        // Rebuilt on every call from the current options value rather than cached.
        var configuredSnapshots = BuildConfiguredProgramOptionMap(_options.Value);
        var persistedSnapshots = await _grainFactory.GetSystemConfigurationGrain().GetDlcProgramOptionsAsync();
        return MergeProgramOptions(configuredSnapshots, persistedSnapshots);
    }

    public async Task<DlcProgramOptionSnapshot> GetProgramOptionAsync(string dlcId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The id is canonicalized before both the grain lookup and the configured-map lookup, so
        // both sources are keyed the same way.
        var normalizedDlcId = DlcIdCanonicalizer.NormalizeCanonical(dlcId);
        var configuredSnapshots = BuildConfiguredProgramOptionMap(_options.Value);
        var persistedSnapshot = await _grainFactory
            .GetSystemConfigurationGrain()
            .GetDlcProgramOptionAsync(normalizedDlcId);
        // A missing configured entry leaves configuredSnapshot null, which MergeProgramOption
        // handles.
        configuredSnapshots.TryGetValue(normalizedDlcId, out var configuredSnapshot);
        return MergeProgramOption(configuredSnapshot, persistedSnapshot, normalizedDlcId);
    }

    private static Dictionary<string, DlcProgramOptionSnapshot> BuildConfiguredProgramOptionMap(
        DlcProgramOptions options)
    {
        var snapshots = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        // Only the turbo-engine id is configured here, so the configured map always holds exactly
        // that one entry.
        AddConfiguredOption(snapshots, "calsabex.turbo-engine", options.TurboEngine);
        return snapshots;
    }

    private static IReadOnlyDictionary<string, DlcProgramOptionSnapshot> MergeProgramOptions(
        IReadOnlyDictionary<string, DlcProgramOptionSnapshot> configuredSnapshots,
        IReadOnlyDictionary<string, DlcProgramOptionSnapshot> persistedSnapshots)
    {
        var merged = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        // The key set is the union of both sources, so a DLC known to either one appears in the
        // result.
        var keys = new HashSet<string>(configuredSnapshots.Keys, StringComparer.OrdinalIgnoreCase);

        foreach (var key in persistedSnapshots.Keys)
        {
            keys.Add(key);
        }

        foreach (var key in keys)
        {
            configuredSnapshots.TryGetValue(key, out var configuredSnapshot);
            persistedSnapshots.TryGetValue(key, out var persistedSnapshot);
            merged[key] = MergeProgramOption(configuredSnapshot, persistedSnapshot, key);
        }

        return merged;
    }

    /// <summary>
    /// Persisted wins only when explicit. Example: configured turbo-engine is disabled, and the
    /// persisted entry has IsDisabled false, no UpdatedAtUtc and blank Source, so it is not
    /// explicit and the result stays disabled. Give that persisted entry an UpdatedAtUtc and it
    /// wins, making the DLC enabled.
    /// </summary>
    private static DlcProgramOptionSnapshot MergeProgramOption(
        DlcProgramOptionSnapshot? configuredSnapshot,
        DlcProgramOptionSnapshot? persistedSnapshot,
        string canonicalDlcId)
    {
        if (IsExplicitPersistedProgramOption(persistedSnapshot))
        {
            return CloneProgramOption(persistedSnapshot!, canonicalDlcId);
        }

        return configuredSnapshot is null
            ? new DlcProgramOptionSnapshot { DlcId = canonicalDlcId }
            : CloneProgramOption(configuredSnapshot, canonicalDlcId);
    }

    /// <summary>
    /// A persisted snapshot counts as explicitly set if it is disabled, has an update time, or has
    /// a non-blank source; an all-default record is ignored. NotNullWhen lets the caller skip a
    /// null check after a true result.
    /// </summary>
    private static bool IsExplicitPersistedProgramOption(
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] DlcProgramOptionSnapshot? snapshot)
    {
        return snapshot is not null &&
               (snapshot.IsDisabled ||
                snapshot.UpdatedAtUtc is not null ||
                !string.IsNullOrWhiteSpace(snapshot.Source));
    }

    private static void AddConfiguredOption(
        IDictionary<string, DlcProgramOptionSnapshot> snapshots,
        string dlcId,
        DlcProgramToggleOptions? toggle)
    {
        var normalizedDlcId = DlcIdCanonicalizer.Normalize(dlcId);
        // Turbo-engine is always added, and a missing toggle or Enabled value means disabled,
        // because !(null ?? false) is true.
        if (string.Equals(normalizedDlcId, "calsabex.turbo-engine", StringComparison.OrdinalIgnoreCase))
        {
            snapshots[normalizedDlcId] = CreateProgramOptionSnapshot(
                normalizedDlcId,
                isDisabled: !(toggle?.Enabled ?? false),
                source: toggle?.Source);
            return;
        }

        // For any other id, an entry is added only when Enabled has a value, so absent settings
        // leave no configured snapshot.
        if (toggle?.Enabled is not { } enabled)
        {
            return;
        }

        snapshots[normalizedDlcId] = CreateProgramOptionSnapshot(
            normalizedDlcId,
            isDisabled: !enabled,
            source: toggle.Source);
    }

    private static DlcProgramOptionSnapshot CreateProgramOptionSnapshot(
        string canonicalDlcId,
        bool isDisabled,
        string? source)
    {
        return new DlcProgramOptionSnapshot
        {
            DlcId = canonicalDlcId,
            IsDisabled = isDisabled,
            Source = string.IsNullOrWhiteSpace(source) ? null : source.Trim()
        };
    }

    /// <summary>
    /// Copies into a new object so callers cannot alter the source snapshots; the id is
    /// re-canonicalized using the caller's key alongside the stored id.
    /// </summary>
    private static DlcProgramOptionSnapshot CloneProgramOption(DlcProgramOptionSnapshot snapshot, string dlcId)
    {
        return new DlcProgramOptionSnapshot
        {
            DlcId = DlcIdCanonicalizer.NormalizeCanonical(snapshot.DlcId, dlcId),
            IsDisabled = snapshot.IsDisabled,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = snapshot.Source
        };
    }
}
