/*
 * Serves token-usage alert rules mapped from the notification section of the config store and
 * keeps the last mapped result briefly. Each cached entry records the generation counter value it
 * was read under. The store's Saved event bumps that counter, so a later call rereads the store
 * even inside the time window. The cache uses volatile and interlocked access instead of locks, so
 * concurrent callers that miss the cache may each read the store.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the current notification rules from the frontend config store. A five
/// second process-local cache suppresses repeated reads; saving the config
/// invalidates the cache.
/// </summary>
public sealed class NotificationRuleReader : INotificationRuleReader
{
    internal static readonly TimeSpan CacheLifetime = TimeSpan.FromSeconds(5);

    private readonly IFrontendConfigStore _store;
    private readonly TimeProvider _timeProvider;
    private CachedRules? _cached;
    /// <summary>
    /// Bumped on every save; a cached entry counts only while its generation equals this value.
    /// </summary>
    private long _generation;

    public NotificationRuleReader(IFrontendConfigStore store, TimeProvider? timeProvider = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _timeProvider = timeProvider ?? TimeProvider.System;
        _store.Saved += OnSaved;
    }

    public async Task<TokenUsageAlertRules> GetTokenUsageAlertRulesAsync(CancellationToken cancellationToken = default)
    {
        // Taken before the store read, so the window counts from the request: a read started at
        // t=0 that takes 2s stays valid only until t=5.
        var now = _timeProvider.GetUtcNow();
        var cached = Volatile.Read(ref _cached);
        if (cached is not null
            && cached.Generation == Interlocked.Read(ref _generation)
            && now - cached.ReadAtUtc < CacheLifetime)
        {
            return cached.Rules;
        }

        // Captured before awaiting the store, so a save during GetAsync leaves this entry with an
        // older generation and the next call rereads.
        var generation = Interlocked.Read(ref _generation);
        var result = await _store.GetAsync(cancellationToken);
        // A missing snapshot maps as a default notifications object rather than failing.
        var rules = Map(result.Snapshot?.Notifications ?? new FrontendConfigNotificationsDto());
        Volatile.Write(ref _cached, new CachedRules(rules, now, generation));
        return rules;
    }

    private void OnSaved(FrontendConfigSnapshotDto snapshot)
    {
        Interlocked.Increment(ref _generation);
    }

    // Absent global rules fall back to the defaults of FrontendConfigGlobalRulesDto.
    private static TokenUsageAlertRules Map(FrontendConfigNotificationsDto notifications)
    {
        var rules = notifications.GlobalRules ?? new FrontendConfigGlobalRulesDto();
        return new TokenUsageAlertRules(
            notifications.Enabled,
            rules.TokenUsageWarning.Enabled,
            rules.TokenUsageExhausted.Enabled,
            rules.TokenUsageReset.Enabled,
            rules.TokenUsageWarning.ThresholdPercent);
    }

    private sealed record CachedRules(TokenUsageAlertRules Rules, DateTimeOffset ReadAtUtc, long Generation);
}
