/*
 * Keeps one persisted catalog per grain key of secondary profession entries, grouped under a
 * primary profession id, and returns deep-copied snapshots to callers. On activation it sets any
 * missing SupportsImage flag to false and saves only if something changed. UpsertAsync,
 * ReplaceEntriesAsync and DeleteAsync trim the ids they receive and compare them ignoring case.
 * They keep each list ordered by SortOrder, then Name, then Id, increment Version and write state
 * before building a fresh snapshot. Stored entries and snapshot entries are both produced through
 * CloneEntry, so callers never hold references into the persisted lists.
 */
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Orleans;

/// <summary>
/// The state is bound to the "secondary-profession-catalog" state name in the "Default" storage
/// provider; every change goes through state.State and is saved with WriteStateAsync.
/// </summary>
internal sealed class SecondaryProfessionCatalogGrain(
    ILogger<SecondaryProfessionCatalogGrain> logger,
    [PersistentState("secondary-profession-catalog", "Default")]
    IPersistentState<SecondaryProfessionCatalogState> state)
    : Grain, ISecondaryProfessionCatalogGrain
{
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Runs after base activation so that the loaded state is present, and before any catalog
        // call reads the entries.
        await NormalizeSupportsImageDefaultsAsync();
        logger.LogInformation("Activated SecondaryProfessionCatalogGrain for user {UserId}", this.GetPrimaryKeyString());
    }

    public Task<SecondaryProfessionCatalogSnapshot> GetCatalogAsync()
    {
        return Task.FromResult(BuildSnapshot());
    }

    public async Task<SecondaryProfessionCatalogSnapshot> UpsertAsync(SecondaryProfessionCatalogEntryState entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        // The trimmed primary id becomes the dictionary key, so " Mining " is stored under
        // "Mining"; a null or blank id throws before any state changes.
        var normalizedPrimaryId = entry.PrimaryProfessionId?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedPrimaryId))
        {
            throw new ArgumentException("Primary profession id is required.", nameof(entry));
        }

        var normalizedSecondaryId = entry.Id?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedSecondaryId))
        {
            throw new ArgumentException("Secondary profession id is required.", nameof(entry));
        }

        // A missing group yields null, which is replaced by a new list; that list enters the
        // dictionary only through the sorted reassignment below.
        state.State.EntriesByPrimaryProfessionId.TryGetValue(normalizedPrimaryId, out var entries);
        if (entries is null)
        {
            entries = [];
        }

        // The caller's object is copied so that later edits by the caller cannot reach stored
        // state; the trimmed ids overwrite the copied ones.
        var updatedEntry = CloneEntry(entry);
        updatedEntry.Id = normalizedSecondaryId;
        updatedEntry.PrimaryProfessionId = normalizedPrimaryId;
        updatedEntry.SupportsImage ??= false;

        // Ids are matched ignoring case, so upserting "Smith" over a stored "smith" replaces that
        // entry, and the stored Id takes the new spelling.
        var existingIndex = entries.FindIndex(item => string.Equals(item.Id, normalizedSecondaryId, StringComparison.OrdinalIgnoreCase));
        if (existingIndex >= 0)
        {
            entries[existingIndex] = updatedEntry;
        }
        else
        {
            entries.Add(updatedEntry);
        }

        // The whole list is re-sorted on every upsert; for example SortOrder 2 "Alchemy" and
        // SortOrder 1 "Mining" put Mining first, and equal SortOrders fall back to Name and then
        // Id.
        state.State.EntriesByPrimaryProfessionId[normalizedPrimaryId] = entries
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Version increases on every successful upsert, even when the new entry equals the old
        // one.
        state.State.Version++;

        await state.WriteStateAsync();
        return BuildSnapshot();
    }

    public async Task<SecondaryProfessionCatalogSnapshot> ReplaceEntriesAsync(
        string primaryProfessionId,
        List<SecondaryProfessionCatalogEntryState> entries)
    {
        if (string.IsNullOrWhiteSpace(primaryProfessionId))
        {
            throw new ArgumentException("Primary profession id is required.", nameof(primaryProfessionId));
        }

        var normalizedPrimaryId = primaryProfessionId.Trim();
        // A null list counts as empty. Null entries, entries with a blank Id or
        // PrimaryProfessionId, and entries whose trimmed primary id differs from the target
        // (ignoring case) are dropped. Among duplicate Ids, ignoring case, the first in input
        // order is kept.
        var normalizedEntries = (entries ?? [])
            .Where(entry => entry is not null)
            .Select(CloneEntry)
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Id)
                            && !string.IsNullOrWhiteSpace(entry.PrimaryProfessionId)
                            && string.Equals(entry.PrimaryProfessionId.Trim(), normalizedPrimaryId, StringComparison.OrdinalIgnoreCase))
            .Select(entry =>
            {
                entry.Id = entry.Id.Trim();
                entry.PrimaryProfessionId = normalizedPrimaryId;
                entry.SupportsImage ??= false;
                return entry;
            })
            .GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .OrderBy(entry => entry.SortOrder)
            .ThenBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An empty result removes the group key instead of storing an empty list, so replacing a
        // group with nothing deletes it.
        if (normalizedEntries.Count == 0)
        {
            state.State.EntriesByPrimaryProfessionId.Remove(normalizedPrimaryId);
        }
        else
        {
            state.State.EntriesByPrimaryProfessionId[normalizedPrimaryId] = normalizedEntries;
        }

        // Version is incremented and state written even when nothing changed, such as replacing an
        // absent group with an empty list.
        state.State.Version++;
        await state.WriteStateAsync();
        return BuildSnapshot();
    }

    public async Task<SecondaryProfessionCatalogSnapshot> DeleteAsync(string secondaryProfessionId, string primaryProfessionId)
    {
        if (string.IsNullOrWhiteSpace(secondaryProfessionId))
        {
            throw new ArgumentException("Secondary profession id is required.", nameof(secondaryProfessionId));
        }

        if (string.IsNullOrWhiteSpace(primaryProfessionId))
        {
            throw new ArgumentException("Primary profession id is required.", nameof(primaryProfessionId));
        }

        var normalizedPrimaryId = primaryProfessionId.Trim();

        // If no group exists under the trimmed primary id, nothing is written and the current
        // snapshot is returned.
        if (state.State.EntriesByPrimaryProfessionId.TryGetValue(normalizedPrimaryId, out var entries))
        {
            // Every entry whose Id equals the trimmed id, ignoring case, is removed; an empty
            // remainder removes the whole group key.
            entries = entries.Where(item => !string.Equals(item.Id, secondaryProfessionId.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (entries.Count == 0)
            {
                state.State.EntriesByPrimaryProfessionId.Remove(normalizedPrimaryId);
            }
            else
            {
                state.State.EntriesByPrimaryProfessionId[normalizedPrimaryId] = entries;
            }

            // Version increments whenever the group exists, even if no entry matched the id.
            state.State.Version++;
            await state.WriteStateAsync();
        }

        return BuildSnapshot();
    }

    private async Task NormalizeSupportsImageDefaultsAsync()
    {
        // Set only when a null flag is filled in, so activation writes to storage only when data
        // actually changed.
        var requiresWrite = false;

        foreach (var entries in state.State.EntriesByPrimaryProfessionId.Values)
        {
            foreach (var entry in entries)
            {
                if (!entry.SupportsImage.HasValue)
                {
                    entry.SupportsImage = false;
                    requiresWrite = true;
                }
            }
        }

        if (!requiresWrite)
        {
            return;
        }

        state.State.Version++;
        await state.WriteStateAsync();
    }

    private SecondaryProfessionCatalogSnapshot BuildSnapshot()
    {
        // The snapshot's keys use a case-insensitive comparer, whatever comparer the stored
        // dictionary has, and Version is captured when the snapshot is built.
        var snapshot = new SecondaryProfessionCatalogSnapshot
        {
            Version = state.State.Version,
            EntriesByPrimaryProfessionId = new Dictionary<string, List<SecondaryProfessionCatalogEntryState>>(StringComparer.OrdinalIgnoreCase)
        };

        foreach (var kvp in state.State.EntriesByPrimaryProfessionId)
        {
            // Each list is deep-copied, and a null list in state shows up as an empty list.
            snapshot.EntriesByPrimaryProfessionId[kvp.Key] = (kvp.Value ?? [])
                .Select(CloneEntry)
                .ToList();
        }

        return snapshot;
    }

    /// <summary>
    /// Builds a new DefaultParameters dictionary with case-insensitive keys and new
    /// FieldConstraints objects, so the clone shares no mutable collection with its source.
    /// </summary>
    private static SecondaryProfessionCatalogEntryState CloneEntry(SecondaryProfessionCatalogEntryState entry)
    {
        return new SecondaryProfessionCatalogEntryState
        {
            Id = entry.Id,
            PrimaryProfessionId = entry.PrimaryProfessionId,
            Family = entry.Family,
            Name = entry.Name,
            Summary = entry.Summary,
            Icon = entry.Icon,
            SourceLabel = entry.SourceLabel,
            SortOrder = entry.SortOrder,
            SupportsImage = entry.SupportsImage,
            DefaultParameters = new Dictionary<string, string>(entry.DefaultParameters, StringComparer.OrdinalIgnoreCase),
            FieldConstraints = entry.FieldConstraints.Select(constraint => new SecondaryProfessionFieldConstraintState
            {
                Key = constraint.Key,
                IsRequired = constraint.IsRequired,
                IsReadOnly = constraint.IsReadOnly,
                Description = constraint.Description
            }).ToList()
        };
    }
}
