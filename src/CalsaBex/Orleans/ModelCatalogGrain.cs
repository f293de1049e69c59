/*
 * Stores one user's model catalogue as a persisted map from agent CLI id to a sorted list of model
 * entries, plus a Version counter. Upsert, replace and delete trim the ids, change the map in
 * memory, increment Version and await WriteStateAsync before building the snapshot they return.
 * Inbound entries are cloned before they are stored, and BuildSnapshot clones every stored entry
 * on the way out, so callers and state do not share lists or dictionaries. Reset hands clearing
 * and deactivation to GrainResetHelper.
 */
using CalsaBex.Orleans.State;
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Orleans;

/// <summary>
/// Per-user catalogue of models, keyed by agent CLI id; every mutation bumps Version and persists
/// before returning a fresh snapshot.
/// </summary>
internal sealed class ModelCatalogGrain(
    ILogger<ModelCatalogGrain> logger,
    [PersistentState("model-catalog", "Default")]
    IPersistentState<ModelCatalogState> state)
    : Grain, IModelCatalogGrain, IResettableGrain
{
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        logger.LogInformation("Activated ModelCatalogGrain for user {UserId}", this.GetPrimaryKeyString());
    }

    public Task<ModelCatalogSnapshot> GetCatalogAsync()
    {
        // A read neither writes nor changes Version; the result is a fresh copy built from the
        // in-memory state.
        return Task.FromResult(BuildSnapshot());
    }

    public async Task<ModelCatalogSnapshot> UpsertAsync(ModelCatalogEntryState entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        // Both ids are trimmed before use, so " claude " and "claude" address the same bucket; a
        // null or whitespace-only id throws ArgumentException before state is touched.
        var normalizedAgentCliId = entry.AgentCliId?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedAgentCliId))
        {
            throw new ArgumentException("Agent CLI id is required.", nameof(entry));
        }

        var normalizedModelId = entry.Id?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedModelId))
        {
            throw new ArgumentException("Model id is required.", nameof(entry));
        }

        // For an agent CLI id not stored yet, TryGetValue leaves entries null and a new empty list
        // stands in; it becomes the bucket only through the assignment below.
        state.State.EntriesByAgentCliId.TryGetValue(normalizedAgentCliId, out var entries);
        entries ??= [];

        // The caller's object is copied, so it never aliases stored state.
        var updatedEntry = CloneEntry(entry);
        updatedEntry.Id = normalizedModelId;
        updatedEntry.AgentCliId = normalizedAgentCliId;

        // Model ids match ignoring case, so upserting "GPT-4" over a stored "gpt-4" replaces that
        // entry and keeps the new casing instead of adding a second one.
        var existingIndex = entries.FindIndex(item => string.Equals(item.Id, normalizedModelId, StringComparison.OrdinalIgnoreCase));
        if (existingIndex >= 0)
        {
            entries[existingIndex] = updatedEntry;
        }
        else
        {
            entries.Add(updatedEntry);
        }

        // Sort returns a new list, so the bucket is reassigned even when an existing entry was
        // only replaced in place.
        state.State.EntriesByAgentCliId[normalizedAgentCliId] = Sort(entries);
        // Version is raised before the write, so the returned snapshot already carries the new
        // number.
        state.State.Version++;

        await state.WriteStateAsync();
        return BuildSnapshot();
    }

    public async Task<ModelCatalogSnapshot> ReplaceEntriesAsync(string agentCliId, List<ModelCatalogEntryState> entries)
    {
        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            throw new ArgumentException("Agent CLI id is required.", nameof(agentCliId));
        }

        // Each incoming entry is cloned, kept only if it has an id and its own trimmed agent CLI
        // id equals this one ignoring case, then trimmed and stamped with this id; among ids equal
        // ignoring case the first in the caller's list wins, so ["a", "A", "b"] keeps "a" and "b".
        var normalizedAgentCliId = agentCliId.Trim();
        // Entries of another agent CLI are dropped rather than moved to their own bucket.
        var normalizedEntries = (entries ?? [])
            .Where(entry => entry is not null)
            .Select(CloneEntry)
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Id)
                            && !string.IsNullOrWhiteSpace(entry.AgentCliId)
                            && string.Equals(entry.AgentCliId.Trim(), normalizedAgentCliId, StringComparison.OrdinalIgnoreCase))
            .Select(entry =>
            {
                // The mutation happens on the clone, so the caller's objects keep their untrimmed
                // values.
                entry.Id = entry.Id.Trim();
                entry.AgentCliId = normalizedAgentCliId;
                return entry;
            })
            .GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToList();

        // An empty list removes the bucket instead of storing an empty list.
        if (normalizedEntries.Count == 0)
        {
            state.State.EntriesByAgentCliId.Remove(normalizedAgentCliId);
        }
        else
        {
            state.State.EntriesByAgentCliId[normalizedAgentCliId] = Sort(normalizedEntries);
        }

        // Version moves on every replace, even when the new list equals the stored one.
        state.State.Version++;
        await state.WriteStateAsync();
        return BuildSnapshot();
    }

    public async Task<ModelCatalogSnapshot> DeleteAsync(string modelId, string agentCliId)
    {
        if (string.IsNullOrWhiteSpace(modelId))
        {
            throw new ArgumentException("Model id is required.", nameof(modelId));
        }

        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            throw new ArgumentException("Agent CLI id is required.", nameof(agentCliId));
        }

        var normalizedAgentCliId = agentCliId.Trim();

        // Deleting from an unknown agent CLI writes nothing and leaves Version unchanged.
        if (state.State.EntriesByAgentCliId.TryGetValue(normalizedAgentCliId, out var entries))
        {
            // The trimmed model id is compared ignoring case; when no entry matches, the list is
            // unchanged but Version still moves and state is still written. Kept entries stay in
            // their stored order, so no re-sort is needed.
            entries = entries.Where(item => !string.Equals(item.Id, modelId.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (entries.Count == 0)
            {
                state.State.EntriesByAgentCliId.Remove(normalizedAgentCliId);
            }
            else
            {
                state.State.EntriesByAgentCliId[normalizedAgentCliId] = entries;
            }

            state.State.Version++;
            await state.WriteStateAsync();
        }

        return BuildSnapshot();
    }

    public Task ResetStateAsync()
    {
        // GrainResetHelper receives the persisted state and the grain's DeactivateOnIdle.
        return GrainResetHelper.ClearAndDeactivateAsync(state, null, DeactivateOnIdle);
    }

    /// <summary>
    /// SortOrder, then Name, then Id, so readers get a stable order.
    /// </summary>
    private static List<ModelCatalogEntryState> Sort(IEnumerable<ModelCatalogEntryState> entries)
    {
        return entries
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Deep-copies every list so callers cannot change grain state through the returned snapshot.
    /// </summary>
    private ModelCatalogSnapshot BuildSnapshot()
    {
        // Keys in the returned map are looked up ignoring case.
        var snapshot = new ModelCatalogSnapshot
        {
            Version = state.State.Version,
            EntriesByAgentCliId = new Dictionary<string, List<ModelCatalogEntryState>>(StringComparer.OrdinalIgnoreCase)
        };

        foreach (var kvp in state.State.EntriesByAgentCliId)
        {
            // A null stored list shows up as an empty list in the snapshot.
            snapshot.EntriesByAgentCliId[kvp.Key] = (kvp.Value ?? [])
                .Select(CloneEntry)
                .ToList();
        }

        return snapshot;
    }

    private static ModelCatalogEntryState CloneEntry(ModelCatalogEntryState entry)
    {
        // DefaultParameters and FieldConstraints are rebuilt as new collections, so editing a
        // clone's dictionary or constraint list never reaches the source entry.
        return new ModelCatalogEntryState
        {
            Id = entry.Id,
            AgentCliId = entry.AgentCliId,
            Family = entry.Family,
            Name = entry.Name,
            Summary = entry.Summary,
            SourceLabel = entry.SourceLabel,
            SortOrder = entry.SortOrder,
            Icon = entry.Icon,
            DefaultParameters = new Dictionary<string, string>(entry.DefaultParameters, StringComparer.OrdinalIgnoreCase),
            FieldConstraints = entry.FieldConstraints.Select(constraint => new ModelFieldConstraintState
            {
                Key = constraint.Key,
                IsRequired = constraint.IsRequired,
                IsReadOnly = constraint.IsReadOnly,
                Description = constraint.Description
            }).ToList()
        };
    }
}
