/*
 * Keeps the trusted skill provider catalog in one persisted state object and serves it to callers.
 * Reads and edits first run EnsureSeededAsync, which stores a cloned copy of the built-in presets
 * once. Upserts and deletes edit the list in place, keep it sorted, bump Version and write state,
 * and every method returns a deep-copied snapshot. ResetToDefaultsAsync discards custom entries
 * and restores the presets. Resolution of a source string is passed to
 * TrustedSkillProviderResolutionHelper against a snapshot.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

/// <summary>
/// Keyed grain that stores the trusted skill provider catalog for the whole system.
/// </summary>
internal sealed class TrustedSkillProviderGrain : Grain, ITrustedSkillProviderGrain, IResettableGrain
{
    private readonly ILogger<TrustedSkillProviderGrain> _logger;
    private readonly IPersistentState<TrustedSkillProviderState> _state;
    /// <summary>
    /// Seven built-in entries with SortOrder 10 through 70 in steps of 10, each matched by
    /// owner-prefix rules. They are only ever copied into state through CloneEntry, so edits to the
    /// stored entries never change this shared static list.
    /// </summary>
    private static readonly IReadOnlyList<TrustedSkillProviderEntryState> PresetEntries =
    [
        new()
        {
            ProviderId = "vercel",
            DisplayName = "Vercel",
            BadgeLabel = "Vercel",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 10,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "vercel/",
                },
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "vercel-labs/",
                },
            ],
        },
        new()
        {
            ProviderId = "azure",
            DisplayName = "Azure",
            BadgeLabel = "Azure",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 20,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "Azure/",
                },
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "azure-samples/",
                },
            ],
        },
        new()
        {
            ProviderId = "anthropics",
            DisplayName = "anthropics",
            BadgeLabel = "anthropics",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 30,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "anthropics/",
                },
            ],
        },
        new()
        {
            ProviderId = "microsoft",
            DisplayName = "Microsoft",
            BadgeLabel = "Microsoft",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 40,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "microsoft/",
                },
            ],
        },
        new()
        {
            ProviderId = "browser-use",
            DisplayName = "browser-use",
            BadgeLabel = "browser-use",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 50,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "browser-use/",
                },
            ],
        },
        new()
        {
            ProviderId = "example-author",
            DisplayName = "example-author",
            BadgeLabel = "example-author",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 60,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "example-author/",
                },
            ],
        },
        new()
        {
            ProviderId = "shadcn-ui",
            DisplayName = "shadcn-ui",
            BadgeLabel = "shadcn-ui",
            IsPreset = true,
            IsEnabled = true,
            SortOrder = 70,
            MatchRules =
            [
                new TrustedSkillProviderMatchRuleState
                {
                    MatchType = TrustedSkillProviderMatchRuleType.OwnerPrefix,
                    Value = "shadcn-ui/",
                },
            ],
        },
    ];

    /// <summary>
    /// The state is bound to the name "trusted-skill-provider" in the "Default" storage provider;
    /// changing either makes the grain read different persisted data.
    /// </summary>
    public TrustedSkillProviderGrain(
        ILogger<TrustedSkillProviderGrain> logger,
        [PersistentState("trusted-skill-provider", "Default")] IPersistentState<TrustedSkillProviderState> state)
    {
        _logger = logger;
        _state = state;
    }

    /// <inheritdoc />
    /// <summary>
    /// Resets persisted trusted provider state (clear + write cleared state).
    /// </summary>
    public Task ResetStateAsync()
    {
        // Once deactivated, the next activation runs OnActivateAsync and therefore
        // EnsureSeededAsync again.
        return GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    /// <inheritdoc />
    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // Seeding here lets the first call see the presets; the per-method EnsureSeededAsync calls
        // return at once after the flag is set.
        await EnsureSeededAsync();
        _logger.LogDebug("Activated TrustedSkillProviderGrain for key {Key}", this.GetPrimaryKeyString());
    }

    /// <inheritdoc />
    public async Task<TrustedSkillProviderSnapshot> GetSnapshotAsync()
    {
        await EnsureSeededAsync();
        // ToSnapshot deep-copies entries and rules, so callers cannot mutate grain state through
        // the result.
        return _state.State.ToSnapshot();
    }

    /// <inheritdoc />
    public async Task<TrustedSkillProviderResolutionSnapshot> ResolveAsync(string source)
    {
        await EnsureSeededAsync();
        return TrustedSkillProviderResolutionHelper.Resolve(_state.State.ToSnapshot(), source);
    }

    /// <inheritdoc />
    public async Task<TrustedSkillProviderSnapshot> UpsertAsync(TrustedSkillProviderEntryState entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        await EnsureSeededAsync();

        // The entry is normalized before lookup so matching uses the normalized id. The lookup
        // ignores case, so upserting "Azure" replaces the stored "azure" entry and stores the new
        // casing.
        var normalizedEntry = NormalizeEntry(entry);
        var existingIndex = _state.State.Entries.FindIndex(item =>
            string.Equals(item.ProviderId, normalizedEntry.ProviderId, StringComparison.OrdinalIgnoreCase));
        if (existingIndex >= 0)
        {
            // An existing entry keeps its stored IsPreset value whatever the caller sends; only a
            // new entry takes IsPreset from the input.
            normalizedEntry.IsPreset = _state.State.Entries[existingIndex].IsPreset;
            _state.State.Entries[existingIndex] = normalizedEntry;
        }
        else
        {
            _state.State.Entries.Add(normalizedEntry);
        }

        // Re-sorting is needed because the upsert may append or change SortOrder. Setting the flag
        // makes sure a later EnsureSeededAsync never overwrites a user-edited catalog with
        // presets.
        SortEntries(_state.State.Entries);
        _state.State.Version++;
        _state.State.HasInitializedPresets = true;
        await _state.WriteStateAsync();
        return _state.State.ToSnapshot();
    }

    /// <inheritdoc />
    public async Task<TrustedSkillProviderSnapshot> DeleteAsync(string providerId)
    {
        // The id is validated before seeding, so a blank id throws without touching state.
        var normalizedProviderId = TrustedSkillProviderResolutionHelper.Normalize(providerId);
        if (string.IsNullOrWhiteSpace(normalizedProviderId))
        {
            throw new ArgumentException("Provider id is required.", nameof(providerId));
        }

        await EnsureSeededAsync();

        // An unknown id removes nothing and leads to no write and no version bump; the current
        // snapshot is still returned.
        var removedCount = _state.State.Entries.RemoveAll(entry =>
            string.Equals(entry.ProviderId, normalizedProviderId, StringComparison.OrdinalIgnoreCase));
        if (removedCount > 0)
        {
            _state.State.Version++;
            // With the flag set, deleting every entry leaves the catalog empty, because
            // EnsureSeededAsync skips seeding when the flag is true even at zero entries.
            _state.State.HasInitializedPresets = true;
            await _state.WriteStateAsync();
        }

        return _state.State.ToSnapshot();
    }

    /// <inheritdoc />
    public async Task<TrustedSkillProviderSnapshot> ResetToDefaultsAsync()
    {
        // All entries are replaced, including custom ones, and this method does not call
        // EnsureSeededAsync first.
        _state.State.Entries = PresetEntries.Select(TrustedSkillProviderState.CloneEntry).ToList();
        SortEntries(_state.State.Entries);
        // The version always moves forward and is at least 1: 0 becomes 1, 5 becomes 6, and a
        // negative value such as -3 becomes 1.
        _state.State.Version = Math.Max(1, _state.State.Version + 1);
        _state.State.HasInitializedPresets = true;
        await _state.WriteStateAsync();
        return _state.State.ToSnapshot();
    }

    private async Task EnsureSeededAsync()
    {
        // Seeding is skipped if the flag is set or if any entries already exist, so stored entries
        // without the flag are kept as they are.
        if (_state.State.HasInitializedPresets || _state.State.Entries.Count > 0)
        {
            return;
        }

        _state.State.Entries = PresetEntries.Select(TrustedSkillProviderState.CloneEntry).ToList();
        SortEntries(_state.State.Entries);
        // An existing version is kept rather than bumped: 0 becomes 1, 4 stays 4.
        _state.State.Version = Math.Max(1, _state.State.Version);
        _state.State.HasInitializedPresets = true;
        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Builds a new entry rather than changing the caller's object; rules are cloned before their
    /// values are rewritten.
    /// </summary>
    private static TrustedSkillProviderEntryState NormalizeEntry(TrustedSkillProviderEntryState entry)
    {
        var normalizedProviderId = TrustedSkillProviderResolutionHelper.Normalize(entry.ProviderId);
        if (string.IsNullOrWhiteSpace(normalizedProviderId))
        {
            throw new ArgumentException("Provider id is required.", nameof(entry));
        }

        var normalizedDisplayName = TrustedSkillProviderResolutionHelper.Normalize(entry.DisplayName);
        if (string.IsNullOrWhiteSpace(normalizedDisplayName))
        {
            throw new ArgumentException("Display name is required.", nameof(entry));
        }

        // Rules pass through these steps in order: null rules are dropped, each value is
        // normalized, blank values are dropped, and exact duplicates of type and value are
        // removed. That duplicate test compares strings with default case-sensitive equality, so
        // "Azure/" and "azure/" both survive. The rules are then ordered by type, longer values
        // first, then case-insensitively; for example "abcd/" comes before "ab/".
        var matchRules = (entry.MatchRules ?? [])
            .Where(rule => rule is not null)
            .Select(TrustedSkillProviderState.CloneRule)
            .Select(rule =>
            {
                rule.Value = TrustedSkillProviderResolutionHelper.Normalize(rule.Value);
                return rule;
            })
            .Where(rule => !string.IsNullOrWhiteSpace(rule.Value))
            .GroupBy(rule => new
            {
                rule.MatchType,
                rule.Value,
            })
            .Select(group => group.First())
            .OrderBy(rule => rule.MatchType)
            .ThenByDescending(rule => rule.Value.Length)
            .ThenBy(rule => rule.Value, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An entry whose rules are all null or blank is rejected, so every stored entry has at
        // least one usable rule.
        if (matchRules.Count == 0)
        {
            throw new ArgumentException("At least one match rule is required.", nameof(entry));
        }

        return new TrustedSkillProviderEntryState
        {
            ProviderId = normalizedProviderId,
            DisplayName = normalizedDisplayName,
            BadgeLabel = string.IsNullOrWhiteSpace(entry.BadgeLabel)
                ? normalizedDisplayName
                : entry.BadgeLabel.Trim(),
            IsPreset = entry.IsPreset,
            IsEnabled = entry.IsEnabled,
            SortOrder = entry.SortOrder,
            MatchRules = matchRules,
        };
    }

    private static void SortEntries(List<TrustedSkillProviderEntryState> entries)
    {
        // Orders by SortOrder, then display name ignoring case, then provider id ignoring case, so
        // entries with equal SortOrder still come out in a fixed order. For example, at SortOrder
        // 10 "alpha" precedes "Beta".
        entries.Sort((left, right) =>
        {
            var sortOrderComparison = left.SortOrder.CompareTo(right.SortOrder);
            if (sortOrderComparison != 0)
            {
                return sortOrderComparison;
            }

            var nameComparison = string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase);
            if (nameComparison != 0)
            {
                return nameComparison;
            }

            return string.Compare(left.ProviderId, right.ProviderId, StringComparison.OrdinalIgnoreCase);
        });
    }
}
