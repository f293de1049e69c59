/*
 * An Orleans grain that holds one model catalog snapshot in persistent state named
 * "magpie-agent-catalog" on the "Default" storage provider. SetSnapshotAsync stores a copy of its
 * input and persists it, and GetSnapshotAsync returns a fresh copy, so callers never share entry
 * lists with the grain.
 */
#nullable disable
using System;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;

namespace CalsaBex.Orleans;

internal sealed class MagpieAgentCatalogGrain : Grain, IMagpieAgentCatalogGrain
{
    private readonly IPersistentState<MagpieModelCatalogSnapshot> _state;

    public MagpieAgentCatalogGrain(
        [PersistentState(stateName: "magpie-agent-catalog", storageName: "Default")]
        IPersistentState<MagpieModelCatalogSnapshot> state)
    {
        _state = state;
    }

    public Task<MagpieModelCatalogSnapshot> GetSnapshotAsync()
    {
        // A caller who edits the returned lists leaves the held state unchanged.
        return Task.FromResult(CloneSnapshot(_state.State));
    }

    public async Task SetSnapshotAsync(MagpieModelCatalogSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // The copy is assigned before the write, so if WriteStateAsync throws, the in-memory state
        // already holds the new snapshot while storage keeps the old one.
        _state.State = CloneSnapshot(snapshot);
        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Rebuilds the Entries list, each entry and each ReasoningLevels list, and assigns the other
    /// values directly. A null Entries or ReasoningLevels makes LINQ throw ArgumentNullException.
    /// </summary>
    private static MagpieModelCatalogSnapshot CloneSnapshot(MagpieModelCatalogSnapshot source)
    {
        return new MagpieModelCatalogSnapshot
        {
            Entries = Enumerable.Select(source.Entries, static entry => new MagpieModelCatalogEntrySnapshot
            {
                Id = entry.Id,
                DisplayName = entry.DisplayName,
                ContextLength = entry.ContextLength,
                MaxOutputTokens = entry.MaxOutputTokens,
                ImageInput = entry.ImageInput,
                ToolCalling = entry.ToolCalling,
                Reasoning = entry.Reasoning,
                ReasoningLevels = Enumerable.ToList(entry.ReasoningLevels),
            }).ToList(),
            LastAttemptedAtUtc = source.LastAttemptedAtUtc,
            LastSuccessfulRefreshAtUtc = source.LastSuccessfulRefreshAtUtc,
            IsStale = source.IsStale,
            StaleReason = source.StaleReason,
            LastFailureKind = source.LastFailureKind,
            LastFailureDescription = source.LastFailureDescription,
            ConfigurationFingerprint = source.ConfigurationFingerprint,
            BaseUrl = source.BaseUrl,
            MagpieAgentId = source.MagpieAgentId,
            RefreshDurationMs = source.RefreshDurationMs,
            UpstreamEnablement = source.UpstreamEnablement,
        };
    }
}
