/*
 * Warms up Orleans grains in the background once the silo starts, so the first real requests find
 * them already active. Execute checks the options, logs any clamped values and starts
 * RunInBackgroundAsync without awaiting it, so startup does not wait for warmup. Enabled groups
 * run one after another in a fixed order. Each group first builds a list of named targets, some
 * from database queries, and then runs them in parallel up to the effective concurrency. Failures
 * and cancellation are logged and counted per group rather than thrown.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

internal sealed class SiloGrainWarmupStartupTask : IStartupTask
{
    /// <summary>
    /// Key passed to GetModelCatalogGrain, so only the catalog grain under this key is warmed.
    /// </summary>
    internal const string ModelCatalogUserId = "default";
    /// <summary>
    /// Locale passed to GetTipsAsync; only this locale's tips are loaded by warmup.
    /// </summary>
    internal const string TipsLocale = "zh-CN";
    internal const int HeroRealtimeDashboardLimit = 3;

    /// <summary>
    /// The group names are used in log lines, and the single-target groups also use them as their
    /// target names.
    /// </summary>
    internal const string SessionActivityAggregateGroup = "SessionActivityAggregate";
    internal const string TipsCacheGroup = "TipsCache";
    internal const string LongLivedSingletonsGroup = "LongLivedSingletons";
    internal const string SessionManagersGroup = "SessionManagers";
    internal const string RecentSessionsGroup = "RecentSessions";

    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<SiloGrainWarmupOptions> _options;
    private readonly ILogger<SiloGrainWarmupStartupTask> _logger;
    /// <summary>
    /// Optional: when it is absent, only the startup token can cancel warmup.
    /// </summary>
    private readonly IHostApplicationLifetime? _applicationLifetime;

    public SiloGrainWarmupStartupTask(
        IRootServiceProvider rootServiceProvider,
        IGrainFactory grainFactory,
        IOptions<SiloGrainWarmupOptions> options,
        ILogger<SiloGrainWarmupStartupTask> logger,
        IHostApplicationLifetime? applicationLifetime = null)
    {
        _rootServiceProvider = rootServiceProvider;
        _grainFactory = grainFactory;
        _options = options;
        _logger = logger;
        _applicationLifetime = applicationLifetime;
    }

    /// <summary>
    /// Returns a completed task at once in both branches. The warmup task is not awaited, so any
    /// error must be handled inside RunInBackgroundAsync.
    /// </summary>
    public Task Execute(CancellationToken cancellationToken)
    {
        var settings = _options.Value;
        if (!settings.Enabled)
        {
            _logger.LogInformation(
                "Silo grain warmup is disabled by {SectionName}:Enabled. No warmup group will run.",
                "Orleans:StartupWarmup");
            return Task.CompletedTask;
        }

        LogClampedSettings(settings);
        // Not awaited on purpose. RunInBackgroundAsync catches every exception itself, so the
        // discarded task does not fault.
        RunInBackgroundAsync(settings, cancellationToken);
        return Task.CompletedTask;
    }

    internal async Task RunInBackgroundAsync(SiloGrainWarmupOptions settings, CancellationToken startupToken)
    {
        // Cancels when either the startup token or ApplicationStopping fires. With no lifetime,
        // CancellationToken.None adds nothing.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(
            startupToken,
            _applicationLifetime?.ApplicationStopping ?? CancellationToken.None);
        try
        {
            await RunGroupsAsync(settings, linked.Token);
        }
        catch (OperationCanceledException) when (linked.IsCancellationRequested)
        {
            _logger.LogInformation("Silo grain warmup stopped because the host is shutting down.");
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Silo grain warmup stopped after an unexpected error.");
        }
    }

    internal async Task RunGroupsAsync(SiloGrainWarmupOptions settings, CancellationToken cancellationToken)
    {
        var concurrency = settings.EffectiveMaxConcurrency;
        var groups = settings.Groups;

        _logger.LogInformation(
            "Silo grain warmup started with MaxConcurrency={MaxConcurrency}. " +
            "Groups: SessionActivityAggregate={Aggregate}, TipsCache={Tips}, LongLivedSingletons={Singletons}, " +
            "SessionManagers={Managers}, RecentSessions={Recent}.",
            concurrency,
            groups.SessionActivityAggregate,
            groups.TipsCache,
            groups.LongLivedSingletons,
            groups.SessionManagers,
            groups.RecentSessions);

        // The order of these blocks sets the warmup order, and each group finishes before the next
        // one starts. A group turned off in Groups is skipped without a log line of its own; the
        // start message above shows its flag.
        if (groups.SessionActivityAggregate)
        {
            await RunGroupAsync(
                SessionActivityAggregateGroup,
                _ => Task.FromResult<IReadOnlyList<WarmupTarget>>(BuildSessionActivityAggregateTargets()),
                concurrency,
                cancellationToken);
        }

        if (groups.TipsCache)
        {
            await RunGroupAsync(
                TipsCacheGroup,
                _ => Task.FromResult<IReadOnlyList<WarmupTarget>>(BuildTipsCacheTargets()),
                concurrency,
                cancellationToken);
        }

        if (groups.LongLivedSingletons)
        {
            await RunGroupAsync(
                LongLivedSingletonsGroup,
                _ => Task.FromResult<IReadOnlyList<WarmupTarget>>(BuildLongLivedSingletonTargets()),
                concurrency,
                cancellationToken);
        }

        if (groups.SessionManagers)
        {
            await RunGroupAsync(
                SessionManagersGroup,
                BuildSessionManagerTargetsAsync,
                concurrency,
                cancellationToken);
        }

        if (groups.RecentSessions)
        {
            // Read once here so that the lambda captures the effective value, not the raw setting.
            var recentSessionLimit = settings.EffectiveRecentSessionLimit;
            await RunGroupAsync(
                RecentSessionsGroup,
                token => BuildRecentSessionTargetsAsync(recentSessionLimit, token),
                concurrency,
                cancellationToken);
        }
    }

    private IReadOnlyList<WarmupTarget> BuildSessionActivityAggregateTargets()
    {
        return
        [
            new WarmupTarget(
                SessionActivityAggregateGroup,
                _ => _grainFactory.GetSessionActivityAggregateGrain().GetSummaryAsync())
        ];
    }

    private IReadOnlyList<WarmupTarget> BuildTipsCacheTargets()
    {
        return
        [
            new WarmupTarget(
                TipsCacheGroup,
                _ => _grainFactory.GetTipsCacheGrain().GetTipsAsync(TipsLocale))
        ];
    }

    private IReadOnlyList<WarmupTarget> BuildLongLivedSingletonTargets()
    {
        // Each entry has its own name so that a failure in one singleton is logged and counted
        // apart from the others. The lambdas ignore their token, so cancellation only stops
        // targets that have not started yet.
        return
        [
            new WarmupTarget(
                "GlobalCounter",
                _ => _grainFactory.GetGlobalCounterGrain().GetSnapshotAsync()),
            new WarmupTarget(
                "Quavazo",
                _ => _grainFactory.GetQuavazoGrain().GetSnapshotAsync()),
            new WarmupTarget(
                "HeroRealtimeDashboard",
                _ => _grainFactory.GetHeroRealtimeDashboardGrain().GetRealtimeDashboardSnapshotAsync(HeroRealtimeDashboardLimit)),
            new WarmupTarget(
                "RecentChangedRepo",
                _ => _grainFactory.GetRecentChangedRepoGrain().GetAsync()),
            new WarmupTarget(
                "ModelCatalog",
                _ => _grainFactory.GetModelCatalogGrain(ModelCatalogUserId).GetCatalogAsync()),
            new WarmupTarget(
                "DailyAchievement",
                _ => _grainFactory.GetDailyAchievementGrain().EnsureActivatedAsync()),
            new WarmupTarget(
                "GlobalAchievement",
                _ => _grainFactory.GetGlobalAchievementGrain().EnsureActivatedAsync()),
            new WarmupTarget(
                "HeroScenarioConfiguration",
                _ => _grainFactory.GetHeroScenarioConfigurationGrain().EnsureActivatedAsync())
        ];
    }

    private async Task<IReadOnlyList<WarmupTarget>> BuildSessionManagerTargetsAsync(CancellationToken cancellationToken)
    {
        // The project query does not take the token, so cancellation is checked right after it,
        // before any target is built.
        var projectIds = await _rootServiceProvider.RunInUoWAsync(
            async (SiloGrainWarmupStartupTaskDbService dbService) => await dbService.GetProjectIdsAsync());
        cancellationToken.ThrowIfCancellationRequested();

        // Builds one target per project. Each lambda captures its own projectId, and the name
        // carries the id so log lines point to the exact grain.
        return projectIds
            .Select(projectId => new WarmupTarget(
                $"SessionManager:{projectId.Value:D}",
                _ => _grainFactory.GetSessionManagerGrain(projectId).EnsureActivatedAsync()))
            .ToList();
    }

    private async Task<IReadOnlyList<WarmupTarget>> BuildRecentSessionTargetsAsync(int limit, CancellationToken cancellationToken)
    {
        // Which sessions and how many is decided by the db service; here limit is only passed
        // through.
        var sessionIds = await _rootServiceProvider.RunInUoWAsync(
            async (SiloGrainWarmupStartupTaskDbService dbService) => await dbService.GetRecentSessionIdsAsync(limit));
        cancellationToken.ThrowIfCancellationRequested();

        return sessionIds
            .Select(sessionId => new WarmupTarget(
                $"Session:{sessionId.Value}",
                _ => _grainFactory.GetSessionGrain(sessionId).InitializeAsync()))
            .ToList();
    }

    /// <summary>
    /// Counts outcomes per group. Targets that were cancelled, or never started because
    /// cancellation stopped the loop, count as neither succeeded nor failed, so they show up as
    /// Skipped.
    /// </summary>
    private async Task RunGroupAsync(
        string group,
        Func<CancellationToken, Task<IReadOnlyList<WarmupTarget>>> buildTargets,
        int concurrency,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        // Starts empty so that the finally block can read Count even when building the targets
        // throws.
        IReadOnlyList<WarmupTarget> targets = [];
        var succeeded = 0;
        var failed = 0;

        try
        {
            targets = await buildTargets(cancellationToken);
            // The per-target catches below stop one failing grain from ending the loop. Only
            // cancellation of the group token stops the remaining targets.
            await Parallel.ForEachAsync(
                targets,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = concurrency,
                    CancellationToken = cancellationToken
                },
                async (target, token) =>
                {
                    try
                    {
                        // Checked before the call, so a target picked up after cancellation ends
                        // as skipped and not as failed.
                        token.ThrowIfCancellationRequested();
                        await target.Invoke(token);
                        // Interlocked is needed because the loop bodies run at the same time.
                        Interlocked.Increment(ref succeeded);
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        _logger.LogInformation(
                            "Silo grain warmup cancelled for group {Group} target {Target}.",
                            group,
                            target.Name);
                    }
                    catch (Exception exception)
                    {
                        Interlocked.Increment(ref failed);
                        _logger.LogWarning(
                            exception,
                            "Silo grain warmup failed for group {Group} target {Target}.",
                            group,
                            target.Name);
                    }
                });
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation("Silo grain warmup group {Group} cancelled.", group);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Silo grain warmup group {Group} skipped because its target list could not be built.",
                group);
        }
        finally
        {
            stopwatch.Stop();
            // Example: 10 targets, 6 succeeded, 1 failed, cancellation stopped the rest, so
            // Skipped is 10 - 6 - 1 = 3. If building the list threw, targets is still empty and
            // all three counts are 0.
            var skipped = targets.Count - succeeded - failed;
            _logger.LogInformation(
                "Silo grain warmup group {Group} finished in {ElapsedMs} ms. " +
                "Succeeded={Succeeded}, Failed={Failed}, Skipped={Skipped}.",
                group,
                stopwatch.Elapsed.TotalMilliseconds,
                succeeded,
                failed,
                skipped);
        }
    }

    private void LogClampedSettings(SiloGrainWarmupOptions settings)
    {
        // Only warns. The Effective values are the ones actually used; the bounds in the messages
        // are literal numbers here.
        if (settings.EffectiveMaxConcurrency != settings.MaxConcurrency)
        {
            _logger.LogWarning(
                "Silo grain warmup MaxConcurrency {Configured} is outside {Min}-{Max} and was clamped to {Effective}.",
                settings.MaxConcurrency,
                1,
                16,
                settings.EffectiveMaxConcurrency);
        }

        if (settings.EffectiveRecentSessionLimit != settings.RecentSessionLimit)
        {
            _logger.LogWarning(
                "Silo grain warmup RecentSessionLimit {Configured} is above the hard maximum {HardMax} or below 1 and was clamped to {Effective}.",
                settings.RecentSessionLimit,
                50,
                settings.EffectiveRecentSessionLimit);
        }
    }

    /// <summary>
    /// Name is used only in logs. Invoke receives the loop's token, but the targets built above
    /// ignore it.
    /// </summary>
    private sealed record WarmupTarget(
        string Name,
        Func<CancellationToken, Task> Invoke);
}
