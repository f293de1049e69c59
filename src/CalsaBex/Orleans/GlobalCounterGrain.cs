/*
 * Keeps persisted running totals for a fixed set of named metrics and applies each increment at
 * most once per dedupe key. IncrementAsync trims and checks the metric and key, rejects keys
 * already in a bounded map of recent keys, and forwards positive tokenTotal deltas to the
 * achievement grain. It then updates the counter, records the key with its timestamp, trims the
 * map and writes state. Snapshots read in-memory state, and reset clears storage before
 * deactivating.
 */
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

internal sealed class GlobalCounterGrain : Grain, IGlobalCounterGrain
{
    /// <summary>
    /// Upper bound on remembered dedupe keys. Beyond it the entries with the oldest timestamps are
    /// dropped, so an evicted key that shows up again is counted again.
    /// </summary>
    private const int MaxRecentDedupeKeys = 4096;
    private readonly ILogger<GlobalCounterGrain> _logger;
    private readonly IPersistentState<GlobalCounterState> _state;
    /// <summary>
    /// Optional factory. When it is null, the grain's own GrainFactory is used to reach the
    /// achievement grain.
    /// </summary>
    private readonly IGrainFactory? _grainFactory;

    /// <summary>
    /// State is bound to the "global-counter" entry in the "Default" storage provider.
    /// </summary>
    public GlobalCounterGrain(
        ILogger<GlobalCounterGrain> logger,
        [PersistentState("global-counter", "Default")]
        IPersistentState<GlobalCounterState> state,
        IGrainFactory? grainFactory = null)
    {
        _logger = logger;
        _state = state;
        _grainFactory = grainFactory;
    }

    public async Task<GlobalCounterMutationResult> IncrementAsync(GlobalCounterMutation mutation)
    {
        ArgumentNullException.ThrowIfNull(mutation);

        var metric = NormalizeRequired(mutation.Metric);
        var dedupeKey = NormalizeRequired(mutation.DedupeKey);
        // A blank metric or key, a metric GlobalCounterMetricKeys does not support, or a negative
        // delta is rejected without touching state, while a delta of zero passes. The result
        // echoes the raw metric, and CurrentValue is 0 when the metric is blank or unknown to
        // GetMetricValue.
        if (metric is null || dedupeKey is null || !GlobalCounterMetricKeys.IsSupported(metric) || mutation.Delta < 0)
        {
            return new GlobalCounterMutationResult
            {
                Metric = mutation.Metric,
                Delta = mutation.Delta,
                Applied = false,
                CurrentValue = GetMetricValue(metric),
                LastUpdatedUtc = _state.State.LastUpdatedUtc
            };
        }

        // A key already in the recent map means this mutation was applied before, so the current
        // value is reported with Applied false and nothing is written.
        if (_state.State.RecentDedupeKeys.ContainsKey(dedupeKey))
        {
            return new GlobalCounterMutationResult
            {
                Metric = metric,
                Delta = mutation.Delta,
                Applied = false,
                CurrentValue = GetMetricValue(metric),
                LastUpdatedUtc = _state.State.LastUpdatedUtc
            };
        }

        var occurredAtUtc = NormalizeTimestamp(mutation.OccurredAtUtc);
        // The counter changes, the key is recorded and state is written only after the
        // achievement call returns, so if it throws, nothing is applied and a retry with the same
        // key is counted once.
        await ProjectAchievementsAsync(metric, dedupeKey, mutation.Delta, occurredAtUtc);
        ApplyMetric(metric, mutation.Delta);
        _state.State.LastUpdatedUtc = occurredAtUtc;
        _state.State.RecentDedupeKeys[dedupeKey] = occurredAtUtc;
        // Trimming runs after the new key is added, so the new key is dropped only if its
        // timestamp is among the oldest.
        TrimRecentDedupeKeys();
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "Applied global counter mutation. Metric={Metric} Delta={Delta} CurrentValue={CurrentValue}",
            metric,
            mutation.Delta,
            GetMetricValue(metric));

        // With a delta of zero, Applied is true and the key is recorded, but the value is
        // unchanged and no achievement call is made.
        return new GlobalCounterMutationResult
        {
            Metric = metric,
            Delta = mutation.Delta,
            Applied = true,
            CurrentValue = GetMetricValue(metric),
            LastUpdatedUtc = _state.State.LastUpdatedUtc
        };
    }

    public Task<GlobalCounterSnapshot> GetSnapshotAsync()
    {
        return Task.FromResult(ToSnapshot());
    }

    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(
            _state,
            resetInMemory: null,
            deactivateOnIdle: DeactivateOnIdle);
    }

    private GlobalCounterSnapshot ToSnapshot()
    {
        return new GlobalCounterSnapshot
        {
            ProjectCreatedCount = _state.State.ProjectCreatedCount,
            SessionCreatedCount = _state.State.SessionCreatedCount,
            SessionArchivedCount = _state.State.SessionArchivedCount,
            SessionDeletedCount = _state.State.SessionDeletedCount,
            ProposalOptimizedCount = _state.State.ProposalOptimizedCount,
            ProposalGeneratedCount = _state.State.ProposalGeneratedCount,
            ProposalExecutedCount = _state.State.ProposalExecutedCount,
            ProposalArchivedCount = _state.State.ProposalArchivedCount,
            TokenInputTotal = _state.State.TokenInputTotal,
            TokenCachedInputTotal = _state.State.TokenCachedInputTotal,
            TokenOutputTotal = _state.State.TokenOutputTotal,
            TokenCachedOutputTotal = _state.State.TokenCachedOutputTotal,
            LastUpdatedUtc = _state.State.LastUpdatedUtc,
            TokenTotal = _state.State.TokenTotal,
        };
    }

    /// <summary>
    /// Uses the same literal names as ApplyMetric. Null or unmatched names yield 0.
    /// </summary>
    private long GetMetricValue(string? metric)
    {
        return metric switch
        {
            "projectCreatedCount" => _state.State.ProjectCreatedCount,
            "sessionCreatedCount" => _state.State.SessionCreatedCount,
            "sessionArchivedCount" => _state.State.SessionArchivedCount,
            "sessionDeletedCount" => _state.State.SessionDeletedCount,
            "proposalOptimizedCount" => _state.State.ProposalOptimizedCount,
            "proposalGeneratedCount" => _state.State.ProposalGeneratedCount,
            "proposalExecutedCount" => _state.State.ProposalExecutedCount,
            "proposalArchivedCount" => _state.State.ProposalArchivedCount,
            "tokenInputTotal" => _state.State.TokenInputTotal,
            "tokenCachedInputTotal" => _state.State.TokenCachedInputTotal,
            "tokenOutputTotal" => _state.State.TokenOutputTotal,
            "tokenCachedOutputTotal" => _state.State.TokenCachedOutputTotal,
            "tokenTotal" => _state.State.TokenTotal,
            _ => 0
        };
    }

    /// <summary>
    /// Adds delta to the matching total. With no default branch, an unmatched name leaves state
    /// unchanged.
    /// </summary>
    private void ApplyMetric(string metric, long delta)
    {
        switch (metric)
        {
            case "projectCreatedCount":
                _state.State.ProjectCreatedCount += delta;
                break;
            case "sessionCreatedCount":
                _state.State.SessionCreatedCount += delta;
                break;
            case "sessionArchivedCount":
                _state.State.SessionArchivedCount += delta;
                break;
            case "sessionDeletedCount":
                _state.State.SessionDeletedCount += delta;
                break;
            case "proposalOptimizedCount":
                _state.State.ProposalOptimizedCount += delta;
                break;
            case "proposalGeneratedCount":
                _state.State.ProposalGeneratedCount += delta;
                break;
            case "proposalExecutedCount":
                _state.State.ProposalExecutedCount += delta;
                break;
            case "proposalArchivedCount":
                _state.State.ProposalArchivedCount += delta;
                break;
            case "tokenInputTotal":
                _state.State.TokenInputTotal += delta;
                break;
            case "tokenCachedInputTotal":
                _state.State.TokenCachedInputTotal += delta;
                break;
            case "tokenOutputTotal":
                _state.State.TokenOutputTotal += delta;
                break;
            case "tokenCachedOutputTotal":
                _state.State.TokenCachedOutputTotal += delta;
                break;
            case "tokenTotal":
                _state.State.TokenTotal += delta;
                break;
        }
    }

    private async Task ProjectAchievementsAsync(
        string metric,
        string dedupeKey,
        long delta,
        DateTime occurredAtUtc)
    {
        // A delta of zero or less produces no achievement update.
        if (delta <= 0)
        {
            return;
        }

        // Only tokenTotal feeds achievements. For example, tokenTotal with delta 1500 sends
        // TokenCount 1500 along with the dedupe key and timestamp, while tokenInputTotal sends
        // nothing.
        if (metric == "tokenTotal")
        {
            await (_grainFactory ?? GrainFactory)
                .GetGlobalAchievementGrain()
                .ApplyTokenConsumptionAsync(new GlobalAchievementTokenConsumptionRequest
                {
                    SourceDedupeKey = dedupeKey,
                    OccurredAtUtc = occurredAtUtc,
                    TokenCount = delta
                });
        }
    }

    private void TrimRecentDedupeKeys()
    {
        if (_state.State.RecentDedupeKeys.Count <= MaxRecentDedupeKeys)
        {
            return;
        }

        // With 4100 entries, the 4 with the earliest timestamps are removed. ToList fixes the
        // selection first, so the dictionary is not changed while it is being enumerated.
        foreach (var staleKey in _state.State.RecentDedupeKeys
                     .OrderBy(entry => entry.Value)
                     .Take(_state.State.RecentDedupeKeys.Count - MaxRecentDedupeKeys)
                     .ToList())
        {
            _state.State.RecentDedupeKeys.Remove(staleKey.Key);
        }
    }

    /// <summary>
    /// Null or whitespace-only input becomes null, so callers test a single case. Otherwise the
    /// value is trimmed, so " tokenTotal " matches "tokenTotal".
    /// </summary>
    private static string? NormalizeRequired(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value.Trim();
    }

    /// <summary>
    /// default(DateTime) becomes the current UTC time and Utc values pass through. Local and
    /// Unspecified values go through ToUniversalTime, which treats Unspecified as local time.
    /// </summary>
    private static DateTime NormalizeTimestamp(DateTime value)
    {
        return value == default
            ? DateTime.UtcNow
            : value.Kind == DateTimeKind.Utc
                ? value
                : value.ToUniversalTime();
    }
}
