/*
 * A hosted loop polls once at start, then again after each 60-second wait or earlier when a config
 * save wakes it; ApplyAsync runs an extra poll straight away. A semaphore lets only one poll run
 * at a time, so the loop and ApplyAsync never interleave their settings reads or the
 * compare-and-replace of Latest. Each poll picks usage and quota sources from the cached runtime
 * settings, reading them from the store when the cache is empty. It then builds one snapshot and
 * passes it to PublishAsync. PublishAsync versions the snapshot, stores it, records it, and pushes
 * updates and allowed quota alerts when the optional message service and rule reader exist.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.SignalR;

namespace CalsaBex.Application.Services;

/// <summary>
/// Background poll of token usage and quota. Each round resolves the sources from the runtime
/// settings (frontend config, re-read after every save or pushed through ApplyAsync), reads them,
/// publishes the result as Latest and hands it to the history recorder. The version grows only
/// when a status or a value changed; a changed snapshot is pushed to the clients, and quota edges
/// that the notification rules allow are pushed as alerts.
/// </summary>
public sealed class TokenMonitorUsageMonitor : BackgroundService, ITokenMonitorUsageMonitor
{
    /// <summary>
    /// This is the longest wait between rounds. A save or ApplyAsync can start a round sooner.
    /// </summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(60);

    private readonly IFrontendConfigTokenMonitorStore _settingsStore;
    /// <summary>
    /// These three dependencies are optional. Without the config store nothing wakes the loop on
    /// save. Without the message service nothing is pushed. Without the rule reader no alerts are
    /// evaluated.
    /// </summary>
    private readonly IFrontendConfigStore? _configStore;
    private readonly IMessageService? _messageService;
    private readonly INotificationRuleReader? _notificationRules;
    /// <summary>
    /// A single tracker per monitor keeps the quota baselines from one snapshot to the next, which
    /// lets it report edges rather than levels.
    /// </summary>
    private readonly TokenMonitorQuotaAlertTracker _alertTracker = new();
    private readonly TokenMonitorTokscaleLocator _tokscaleLocator;
    private readonly ITokenMonitorTokscaleReader _tokscaleReader;
    private readonly ITokenMonitorMagpieReader _magpieReader;
    private readonly ITokenMonitorHostHubReader _hostHubReader;
    private readonly ITokenMonitorUsageReader _fileReader;
    private readonly ITokenMonitorHistoryRecorder _historyRecorder;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<TokenMonitorUsageMonitor> _logger;
    /// <summary>
    /// This gate allows one poll at a time. Without it, two polls could both read the same previous
    /// snapshot and give out the same version twice.
    /// </summary>
    private readonly SemaphoreSlim _pollGate = new(1, 1);
    /// <summary>
    /// The maximum count is 1, so several saves before the loop waits again collapse into a single
    /// early wake.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);
    /// <summary>
    /// A null value means the next poll reloads the settings from the store.
    /// </summary>
    private TokenMonitorRuntimeSettings? _settings;
    /// <summary>
    /// This initial disabled snapshot is the "previous" value that the first PublishAsync compares
    /// against.
    /// </summary>
    private TokenMonitorUsageSnapshotDto _latest = new()
    {
        Status = TokenMonitorUsageStatus.disabled,
        Source = TokenMonitorUsageSource.None
    };

    public TokenMonitorUsageMonitor(
        IFrontendConfigTokenMonitorStore settingsStore,
        TokenMonitorTokscaleLocator tokscaleLocator,
        ITokenMonitorTokscaleReader tokscaleReader,
        ITokenMonitorMagpieReader magpieReader,
        ITokenMonitorHostHubReader hostHubReader,
        ITokenMonitorUsageReader fileReader,
        ITokenMonitorHistoryRecorder historyRecorder,
        TimeProvider timeProvider,
        ILogger<TokenMonitorUsageMonitor> logger,
        IFrontendConfigStore? configStore = null,
        IMessageService? messageService = null,
        INotificationRuleReader? notificationRules = null)
    {
        _settingsStore = settingsStore;
        _tokscaleLocator = tokscaleLocator;
        _tokscaleReader = tokscaleReader;
        _magpieReader = magpieReader;
        _hostHubReader = hostHubReader;
        _fileReader = fileReader;
        _historyRecorder = historyRecorder;
        _timeProvider = timeProvider;
        _logger = logger;
        _configStore = configStore;
        _messageService = messageService;
        _notificationRules = notificationRules;
        // The handler only clears state and releases the wake semaphore; the actual reload happens
        // on the next poll.
        if (_configStore is not null)
        {
            // A save only clears the cached settings and wakes the loop; the read happens there.
            _configStore.Saved += _ => ForgetSettingsAndWake();
        }
    }

    public TokenMonitorUsageSnapshotDto Latest => Volatile.Read(ref _latest);

    public async Task ApplyAsync(TokenMonitorRuntimeSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The given settings replace the cache so the poll skips the store read. The file reader's
        // cache is cleared so the file is re-read. The poll then waits its turn at the gate if a
        // loop poll is running.
        Volatile.Write(ref _settings, settings);
        _fileReader.Reset();
        await PollOnceAsync(cancellationToken).ConfigureAwait(false);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A failed poll is logged and the loop still waits and retries. Only cancellation
                // from stopping ends it.
                await PollOnceAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Token monitor poll failed.");
            }

            try
            {
                // The wait ends after PollInterval or earlier on a release from a save. Either way
                // the next round runs, so the returned bool is ignored.
                await _wake.WaitAsync(PollInterval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation here can only come from stoppingToken, so the loop ends.
                return;
            }
        }
    }

    internal async Task PollOnceAsync(CancellationToken cancellationToken)
    {
        await _pollGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Settings are loaded lazily, so a cleared cache costs one store read on the next
            // round only.
            var settings = Volatile.Read(ref _settings);
            if (settings is null)
            {
                settings = await _settingsStore.GetRuntimeSettingsAsync(cancellationToken).ConfigureAwait(false);
                Volatile.Write(ref _settings, settings);
            }

            // Short-circuit evaluation means the tokscale locator runs only when monitoring is
            // enabled and the selection is auto or tokscale.
            var tokscaleAvailable = settings.Enabled
                && settings.UsageSelection is TokenMonitorUsageSelection.auto or TokenMonitorUsageSelection.tokscale
                && await _tokscaleLocator.ResolveAsync(cancellationToken).ConfigureAwait(false) is not null;
            var sources = TokenMonitorSourceResolver.Resolve(settings, tokscaleAvailable);
            var snapshot = await ReadSnapshotAsync(settings, sources, cancellationToken).ConfigureAwait(false);
            await PublishAsync(snapshot, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _pollGate.Release();
        }
    }

    private async Task<TokenMonitorUsageSnapshotDto> ReadSnapshotAsync(
        TokenMonitorRuntimeSettings settings,
        TokenMonitorResolvedSources sources,
        CancellationToken cancellationToken)
    {
        // Host hub stats are fetched at most once per round and shared by the usage and quota
        // branches below.
        var plan = TokenMonitorRequestPlan.From(sources);
        var now = _timeProvider.GetUtcNow();
        TokenMonitorHostHubStatsResult? hostHubStats = plan.HostHubStats && settings.HostHub is { } hub
            ? await _hostHubReader.ReadStatsAsync(hub, cancellationToken).ConfigureAwait(false)
            : null;

        TokenMonitorUsageReadResult usage;
        // The first matching branch wins: preset status, then tokscale, then Magpie, then host
        // hub, then the legacy file, and finally unconfigured.
        if (sources.Usage.PresetStatus is { } usagePreset)
        {
            usage = new TokenMonitorUsageReadResult(usagePreset, Source: sources.Usage.Source ?? TokenMonitorUsageSource.None);
        }
        else if (plan.Tokscale)
        {
            // Tokscale is asked for the local calendar date, not the UTC date.
            usage = await _tokscaleReader.ReadAsync(DateOnly.FromDateTime(_timeProvider.GetLocalNow().DateTime),
                cancellationToken).ConfigureAwait(false);
        }
        else if (plan.MagpieUsage && settings.MagpieGateway is { } gateway)
        {
            usage = await _magpieReader.ReadUsageAsync(gateway, cancellationToken).ConfigureAwait(false);
        }
        else if (sources.Usage.Source == TokenMonitorUsageSource.hostHub && hostHubStats is not null)
        {
            usage = hostHubStats.Usage;
        }
        else if (plan.LegacyFile)
        {
            usage = await _fileReader.ReadAsync(cancellationToken).ConfigureAwait(false);
        }
        else
        {
            usage = new TokenMonitorUsageReadResult(TokenMonitorUsageStatus.unconfigured, Source: TokenMonitorUsageSource.None);
        }

        TokenMonitorQuotaReadResult? quota = null;
        if (sources.Quota.PresetStatus is { } quotaPreset)
        {
            // A preset quota status with no source gives no quota at all, so the snapshot's quota
            // fields stay null.
            quota = sources.Quota.Source is { } presetSource ? new TokenMonitorQuotaReadResult(quotaPreset, presetSource) : null;
        }
        else if (plan.MagpieQuotas && settings.MagpieGateway is { } quotaGateway)
        {
            quota = await _magpieReader.ReadQuotasAsync(quotaGateway, cancellationToken).ConfigureAwait(false);
        }
        else if (sources.Quota.Source == TokenMonitorQuotaSource.hostHub && hostHubStats is not null)
        {
            quota = hostHubStats.Quota;
        }

        // An ok quota read replaces the usage reader's limits; otherwise the usage limits are
        // kept. Missing totals become 0, and QuotaReadAtUtc is set only when a quota result
        // exists.
        return new TokenMonitorUsageSnapshotDto
        {
            Status = usage.Status,
            Source = usage.Source,
            FailureReason = usage.FailureReason,
            DateKey = usage.DateKey,
            TotalTokens = usage.TotalTokens ?? 0,
            CostUsd = usage.CostUsd ?? 0m,
            ReadAtUtc = now,
            Limits = quota is { Status: TokenMonitorUsageStatus.ok } ? quota.Limits : usage.Limits,
            Periods = usage.Periods,
            QuotaSource = quota?.Source,
            QuotaStatus = quota?.Status,
            QuotaFailureReason = quota?.FailureReason,
            QuotaReadAtUtc = quota is null ? null : now
        };
    }

    private async Task PublishAsync(TokenMonitorUsageSnapshotDto snapshot, CancellationToken cancellationToken)
    {
        var previous = Latest;
        var changed = TokenMonitorSnapshotFingerprint.TransitionChanged(previous, snapshot)
            || TokenMonitorSnapshotFingerprint.ValuesChanged(previous, snapshot);
        // If the previous version is 5, a changed snapshot gets 6 and an unchanged one keeps 5.
        snapshot.SnapshotVersion = changed ? previous.SnapshotVersion + 1 : previous.SnapshotVersion;
        // Latest is replaced before any push, so readers see the new snapshot even if a push below
        // fails.
        Volatile.Write(ref _latest, snapshot);
        // Disabled snapshots are kept out of history. Every other status is recorded, including
        // failures.
        if (snapshot.Status != TokenMonitorUsageStatus.disabled)
        {
            _historyRecorder.Enqueue(snapshot);
        }

        try
        {
            // Clients are sent a snapshot only when its version grew.
            if (changed && _messageService is not null)
            {
                await _messageService.SendTokenMonitorUsageUpdatedAsync(snapshot).ConfigureAwait(false);
            }

            if (_notificationRules is null)
            {
                return;
            }

            var rules = await _notificationRules.GetTokenUsageAlertRulesAsync(cancellationToken).ConfigureAwait(false);
            // The tracker sees every snapshot so its baselines stay current; only allowed edges go out.
            foreach (var transition in _alertTracker.Evaluate(snapshot, rules.WarningThresholdPercent, _timeProvider.GetUtcNow()))
            {
                // An edge is dropped when the rules disallow its kind or when there is no message
                // service; the tracker has already recorded it either way.
                if (rules.Allows(transition.Kind) && _messageService is not null)
                {
                    await _messageService.SendTokenUsageAlertAsync(new TokenUsageAlertRaisedDto
                    {
                        Kind = transition.Kind.ToString(),
                        Provider = transition.Provider,
                        WindowKind = transition.WindowKind
                    }).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Push failures are only logged, so Latest and history stay updated. Cancellation is
            // not caught here and propagates to the poll's caller.
            _logger.LogWarning(ex, "Token monitor update could not be pushed to the clients.");
        }
    }

    /// <summary>
    /// This runs on the config store's Saved event. It clears the cached settings and the file
    /// reader's cache, then wakes the loop.
    /// </summary>
    private void ForgetSettingsAndWake()
    {
        Volatile.Write(ref _settings, null);
        _fileReader.Reset();
        try
        {
            _wake.Release();
        }
        catch (SemaphoreFullException)
        {
            // A wake-up is already pending.
        }
    }
}
