/*
 * Tests the game and achievement grains by building each grain by hand, outside an Orleans silo,
 * over an in-memory persistent state and a reflection proxy that answers for the grain factory and
 * the message service. Each test calls the grain, then asserts on the state object the grain wrote
 * to. Grains that call one another are linked by registering real grain instances in the proxy
 * factory. For example, achievement grains pay their rewards into the pool grain, so the pool's
 * balance can be read afterwards. Many tests repeat a call with the same dedupe key or id to check
 * that the grain counts it once.
 */
using System.Reflection;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Grains;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using Xunit;

namespace CalsaBex.Tests;

public sealed class GameJobsTests
{
    /// <summary>
    /// Holds persistent state in memory. The test passes one instance to the grain and reads State
    /// afterwards, so the grain's writes are visible without any storage. A write sets RecordExists
    /// and a fresh Etag, a clear only resets RecordExists, and a read does nothing, so State is
    /// never reloaded behind the grain's back.
    /// </summary>
    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag { get; private set; }
        public bool RecordExists { get; private set; }
        public Task ClearStateAsync() { RecordExists = false; return Task.CompletedTask; }
        public Task WriteStateAsync() { RecordExists = true; Etag = Guid.NewGuid().ToString("N"); return Task.CompletedTask; }
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    /// <summary>Hands out one grain instance per grain interface; calls with no answer complete empty.</summary>
    public class Stub<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Keyed by interface type. A grain is stored under every interface it implements, and a
        /// later grain sharing an interface overwrites the earlier entry. Tests may add entries
        /// after creation, as the token-total test does.
        /// </summary>
        public Dictionary<Type, object> Grains { get; } = [];

        public static T Create(params object[] grains)
        {
            // The object returned is both a T and a Stub<T>, which is why the cast through object
            // below reaches the Grains dictionary.
            var proxy = DispatchProxy.Create<T, Stub<T>>();
            foreach (var grain in grains)
            {
                // GetInterfaces also returns inherited interfaces, so a grain is found whether it
                // is requested by its own interface or by a base interface.
                foreach (var grainInterface in grain.GetType().GetInterfaces())
                {
                    ((Stub<T>)(object)proxy).Grains[grainInterface] = grain;
                }
            }

            return proxy;
        }

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            // Only generic GetGrain calls are answered. Their key arguments are ignored, so every
            // key gets the same instance, and a type with no entry yields null.
            if (targetMethod!.Name == "GetGrain" && targetMethod.IsGenericMethod)
            {
                return Grains.GetValueOrDefault(targetMethod.GetGenericArguments()[0]);
            }

            // Any other method that returns a plain Task gets a completed task. Everything else
            // gets null, including methods returning Task<T>.
            return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    /// <summary>
    /// Builds the pool grain over the given state with default allocation options and optional
    /// auto-growth options. Its factory and message service are empty proxies, so it reaches no
    /// other grain.
    /// </summary>
    private static QuavazoGrain Quavazo(MemoryState<QuavazoState> state, QuavazoAutoGrowthOptions? growth = null) => new(
        state,
        Stub<IGrainFactory>.Create(),
        Options.Create(new QuavazoAllocationOptions()),
        Options.Create(growth ?? new QuavazoAutoGrowthOptions()),
        NullLogger<QuavazoGrain>.Instance,
        Stub<IMessageService>.Create());

    [Fact]
    public async Task An_achievement_event_advances_the_daily_bucket_once_and_pays_its_reward_step_into_the_pool()
    {
        var pool = new MemoryState<QuavazoState>(new QuavazoState());
        var daily = new MemoryState<DailyAchievementState>(new DailyAchievementState());
        var grain = new DailyAchievementGrain(daily, Stub<IGrainFactory>.Create(Quavazo(pool)), NullLogger<DailyAchievementGrain>.Instance, Stub<IMessageService>.Create());
        // The action has surrounding spaces and mixed case, yet the bucket looked up below is the
        // review-submission kind, so the grain must trim the action and ignore its case.
        var review = new AchievementEventRequest { SourceAction = " Review.Submitted ", SourceDedupeKey = "review-1", OccurredAtUtc = DateTime.UtcNow };

        await grain.ApplyAchievementEventAsync(review);
        // The same dedupe key is sent twice, and the progress of 1 below shows only the first call
        // counted.
        var snapshot = await grain.ApplyAchievementEventAsync(review);

        var bucket = snapshot.Achievements.Single(item => item.CanonicalKey == DailyAchievementKinds.ReviewSubmission);
        Assert.Equal(1, bucket.Progress);
        Assert.Equal([1], bucket.ClaimedThresholds);
        // The pool's public balance equals the bucket's earned reward, so the reward went through
        // the factory into the pool, and no grant is left pending.
        Assert.Equal(bucket.TotalRewardEarned, pool.State.PublicBalance);
        Assert.True(pool.State.PublicBalance > 0);
        Assert.Empty(daily.State.PendingRewardGrants);
        Assert.Equal(bucket.CanonicalKey, snapshot.LatestUnlock!.AchievementType);
    }

    [Fact]
    public async Task A_daily_event_with_an_unknown_action_or_no_dedupe_key_changes_nothing()
    {
        var daily = new MemoryState<DailyAchievementState>(new DailyAchievementState());
        var grain = new DailyAchievementGrain(daily, Stub<IGrainFactory>.Create(), NullLogger<DailyAchievementGrain>.Instance, Stub<IMessageService>.Create());

        // One event has an action the grain does not know; the other has a whitespace-only dedupe
        // key.
        var unknown = await grain.ApplyAchievementEventAsync(new AchievementEventRequest { SourceAction = "no.such.action", SourceDedupeKey = "k" });
        var keyless = await grain.ApplyAchievementEventAsync(new AchievementEventRequest { SourceAction = "review.submitted", SourceDedupeKey = " " });

        Assert.Equal(0, unknown.TotalProgress);
        Assert.Equal(0, keyless.TotalProgress);
        // Neither rejected event is recorded as a processed key.
        Assert.Empty(daily.State.ProcessedSourceKeys);
    }

    [Fact]
    public async Task A_global_first_experience_unlocks_once_and_pays_its_reward_and_user_points()
    {
        var pool = new MemoryState<QuavazoState>(new QuavazoState());
        var points = new MemoryState<UserPointsState>(new UserPointsState());
        var global = new MemoryState<GlobalAchievementState>(new GlobalAchievementState());
        // Both the pool and the user-points grain are registered, because unlocking pays the pool
        // and credits user points.
        var grains = Stub<IGrainFactory>.Create(Quavazo(pool), new UserPointsGrain(points));
        var grain = new GlobalAchievementGrain(NullLogger<GlobalAchievementGrain>.Instance, Stub<IMessageService>.Create(), grains, global);
        var opened = new AchievementEventRequest { SourceAction = "git-tab.opened", SourceDedupeKey = "tab-1", OccurredAtUtc = DateTime.UtcNow };

        await grain.ApplyAchievementEventAsync(opened);
        // This second open has a different dedupe key, but the lifetime count stays at 1, so the
        // first-experience track unlocks only once whatever the key.
        await grain.ApplyAchievementEventAsync(new AchievementEventRequest { SourceAction = "git-tab.opened", SourceDedupeKey = "tab-2", OccurredAtUtc = DateTime.UtcNow });

        var track = global.State.Tracks["global.first.git-tab"];
        Assert.Equal(1, track.LifetimeCount);
        Assert.Equal([1], track.UnlockedMilestones);
        Assert.Equal(track.TotalRewardEarned, pool.State.PublicBalance);
        Assert.Empty(global.State.PendingRewardGrants);
        // A new grain over the same points state reads the balance, which must equal the catalog's
        // points for this rule and key.
        var balance = (await new UserPointsGrain(points).GetSnapshotAsync()).Balance;
        Assert.Equal(UserPointsRuleCatalog.Resolve("global-achievement", "global.first.git-tab")!.Points, balance);
    }

    [Fact]
    public async Task A_token_total_retried_after_its_achievement_call_failed_is_counted_once()
    {
        var counter = new MemoryState<GlobalCounterState>(new GlobalCounterState());
        var grains = Stub<IGrainFactory>.Create();
        var grain = new GlobalCounterGrain(NullLogger<GlobalCounterGrain>.Instance, counter, grains);
        // The dedupe key identifies the mutation across the failed call and its retry.
        var tokens = new GlobalCounterMutation { Metric = "tokenTotal", Delta = 5, DedupeKey = "turn-1", OccurredAtUtc = DateTime.UtcNow };

        // No achievement grain is handed out yet, so the first call throws; the retry reaches one.
        await Assert.ThrowsAnyAsync<Exception>(() => grain.IncrementAsync(tokens));
        ((Stub<IGrainFactory>)(object)grains).Grains[typeof(IGlobalAchievementGrain)] = new GlobalAchievementGrain(NullLogger<GlobalAchievementGrain>.Instance,
            Stub<IMessageService>.Create(), Stub<IGrainFactory>.Create(), new MemoryState<GlobalAchievementState>(new GlobalAchievementState()));
        await grain.IncrementAsync(tokens);

        // A total of 5 rather than 10 shows the delta is applied once across the failed call and
        // its retry.
        Assert.Equal(5, counter.State.TokenTotal);
    }

    [Fact]
    public async Task Viewer_presence_mints_a_reached_milestone_once_and_a_hidden_tab_earns_nothing()
    {
        var now = DateTime.UtcNow;
        // Truncates now to the start of its minute; for example, 12:34:56.789 becomes 12:34:00.
        var minute = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
        var state = new QuavazoState();
        // The ledger is for today, its last heartbeat was 30 s ago and the previous minute is
        // already counted, so the current minute is the next one to count.
        state.AutoGrowthLedgersByUserId["viewer"] = new QuavazoAutoGrowthLedger
        {
            TodayKeyUtc = now.ToString("yyyy-MM-dd"),
            LastHeartbeatAtUtc = now.AddSeconds(-30),
            LastCountedMinuteBucketUtc = minute.AddMinutes(-1)
        };
        var pool = new MemoryState<QuavazoState>(state);
        // Milestones at 1 and 2 minutes would pay 100 and 200, but the daily cap is 70.
        var growth = new QuavazoAutoGrowthOptions { DailyCap = 70, MilestoneMinutes = [1, 2], MilestoneRewardAmounts = [100, 200] };
        var grain = Quavazo(pool, growth);

        // A report with a hidden tab adds nothing to the pool.
        await grain.ReportPresenceAsync(new QuavazoPresenceReportRequest { UserId = "viewer", VisibilityState = "hidden", ReportedAtUtc = now });
        Assert.Equal(0, pool.State.PublicBalance);

        await grain.ReportPresenceAsync(new QuavazoPresenceReportRequest { UserId = "viewer", VisibilityState = "visible", ReportedAtUtc = now });
        // A second visible report in the same minute must not mint the milestone again.
        await grain.ReportPresenceAsync(new QuavazoPresenceReportRequest { UserId = "viewer", VisibilityState = "visible", ReportedAtUtc = now });

        // The one-minute milestone pays 100, cut to the daily cap of 70, and only once.
        Assert.Equal(70, pool.State.PublicBalance);
        // Once the cap is reached, the viewer's auto-growth status reads "capped".
        Assert.Equal("capped", (await grain.GetSnapshotForUserAsync("viewer")).ViewerAutoGrowth.Status);
    }

    [Fact]
    public void An_adventure_probe_carries_the_entry_cost_and_its_run_reveals_nothing_before_the_steps()
    {
        // The configured entry cost is 0, yet the probe below costs 1.
        var engine = new AdventurePluginExecutionEngine(Options.Create(new QuavazoGameDriverConfiguration { AdventureEntryCostPower = 0 }));
        var hero = new AdventureHeroContext { HeroId = "hero-1", HeroName = "Alpha", TotalExperience = 40, NextLevelExperience = 100 };
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        // The same instant is passed for both times, and the assert shows the expiry lands one
        // second after it.
        var probe = engine.CreateProbe(hero, "probe-1", at, at);
        Assert.Equal(1, probe.CostPowerM);
        Assert.Equal(at.AddSeconds(1), probe.ExpiresAtUtc);

        // The run is built from the probe with every step still hidden, while its score total and
        // final outcome are already computed.
        var run = engine.CreateRun(hero, probe, "run-1", at);
        Assert.Equal("probe-1", run.ProbeId);
        Assert.Equal("running", run.Status);
        Assert.All(run.Steps, step => Assert.False(step.IsRevealed));
        Assert.Equal(run.Steps.Sum(step => step.ScoreDelta), run.ScoreTotal);
        Assert.Equal(hero.TotalExperience + run.FinalOutcome!.XpDelta, run.FinalOutcome.TotalExperienceAfter);
        // The hero's name is passed to the run's text arguments.
        Assert.Equal("Alpha", run.TextArgs["heroName"]);
    }

    [Fact]
    public void A_game_round_hits_only_active_heroes_and_supplements_one_uncovered_hero_when_allowed()
    {
        var roundId = "round-7";
        var active = new[] { "hero-a", "hero-b", "hero-c" };
        // One listed hero is not in the active set and must not be hit.
        var plan = GameDriverGrain.PlanRoundTargets(roundId, active, ["hero-a", "hero-b", "hero-c", "hero-gone"], canUsePublicSupplement: true);

        Assert.DoesNotContain("hero-gone", plan.IndividualHitHeroIds);
        // Uncovered heroes are exactly the active heroes that got no individual hit.
        Assert.Equal(active.Except(plan.IndividualHitHeroIds), plan.UncoveredHeroIds);
        // The supplement target is checked only when some hero is uncovered.
        if (plan.UncoveredHeroIds.Count > 0)
        {
            Assert.Contains(plan.PublicSupplementTargetHeroId, plan.UncoveredHeroIds);
        }

        // With the same round id, dropping the inactive hero gives the same hits, so the plan
        // depends on the round id and the active heroes.
        Assert.Equal(plan.IndividualHitHeroIds, GameDriverGrain.PlanRoundTargets(roundId, active, active, true).IndividualHitHeroIds);
        // When public supplement is not allowed, no supplement target is chosen.
        Assert.Null(GameDriverGrain.PlanRoundTargets(roundId, active, [], canUsePublicSupplement: false).PublicSupplementTargetHeroId);
        // A whitespace-only round id yields no individual hits.
        Assert.Empty(GameDriverGrain.PlanIndividualHitHeroIds(" ", active));
    }

    [Fact]
    public async Task Hero_progression_counts_an_execution_once_and_applies_an_adventure_loss_uncapped()
    {
        // Starts from state marked as backfilled at the calculator's current progression version.
        var state = new MemoryState<HeroProgressionState>(new HeroProgressionState
        {
            IsBackfillCompleted = true,
            ProgressionVersion = HeroProgressionCalculator.ProgressionVersion
        });
        var grain = new HeroProgressionGrain(NullLogger<HeroProgressionGrain>.Instance, Stub<IHeroProgressionPersistenceService>.Create(), state);
        // The experience is negative, and the mixed-case hero id is stored under its lower-case
        // form below.
        var loss = new HeroProgressionEvent { HeroId = "Hero-1", ExecutionMessageId = "run-1", GrantedExperience = -7, CompletedAtUtc = DateTime.UtcNow };

        await grain.ReportExecutionAsync(loss);
        await grain.ReportExecutionAsync(loss);
        // An event with a blank hero id is not recorded.
        await grain.ReportExecutionAsync(new HeroProgressionEvent { HeroId = " ", ExecutionMessageId = "run-2", GrantedExperience = -3 });

        // The -7 is applied once and not clamped, even though the event was reported twice.
        Assert.Equal(-7, state.State.PendingByHeroId["hero-1"].ExperienceDelta);
        Assert.Equal(1, state.State.PendingEventCount);
        Assert.False(state.State.ProcessedExecutionIds.ContainsKey("run-2"));
    }

    /// <summary>
    /// Records the probes passed to StartSettledRunAsync. Its other members throw, so the test
    /// fails if the driver calls them.
    /// </summary>
    private sealed class HeroPlay : IHeroGamePlayGrain
    {
        public List<AdventureProbePayloadDto> Started { get; } = [];
        public Task<AdventureRunSnapshotDto?> StartRunAsync(AdventureProbePayloadDto probe, DateTime acknowledgedAtUtc) => throw new NotSupportedException();
        public Task<AdventureRunSnapshotDto?> StartSettledRunAsync(AdventureProbePayloadDto probe, DateTime occurredAtUtc)
        {
            Started.Add(probe);
            return Task.FromResult<AdventureRunSnapshotDto?>(new AdventureRunSnapshotDto { ProbeId = probe.ProbeId });
        }
        public Task<AdventureRunSnapshotDto?> GetCurrentRunAsync() => throw new NotSupportedException();
        public Task AdvanceRunAsync(DateTime nowUtc) => throw new NotSupportedException();
    }

    [Fact]
    public async Task The_first_valid_probe_ack_charges_the_pool_once_and_starts_the_drawn_heros_run()
    {
        var engine = new AdventurePluginExecutionEngine();
        var now = DateTime.UtcNow;
        // The probe id has the form round, hero marker, hero id, matching the drawn hero below.
        var probe = engine.CreateProbe(new AdventureHeroContext { HeroId = "hero-a", HeroName = "Alpha" }, "round-1:hero:hero-a", now, now.AddSeconds(30));
        // An open round whose one successful draw belongs to hero-a.
        var driverState = new MemoryState<GameDriverState>(new GameDriverState
        {
            ActiveRound = new GameDriverProbeRoundSnapshot
            {
                RoundId = "round-1",
                CreatedAtUtc = now,
                ExpiresAtUtc = now.AddSeconds(30),
                SuccessfulDraws = [new GameDriverRoundDispatchProbe { HeroId = "hero-a", Probe = probe }]
            }
        });
        // The pool holds the entry cost plus 5, so exactly one charge leaves 5.
        var pool = new MemoryState<QuavazoState>(new QuavazoState { PublicBalance = engine.AdventureEntryCostPower + 5 });
        var heroPlay = new HeroPlay();
        var driver = new GameDriverGrain(
            NullLogger<GameDriverGrain>.Instance,
            Options.Create(new QuavazoGameDriverConfiguration()),
            Stub<IMessageService>.Create(),
            engine,
            null!,
            Stub<IGrainFactory>.Create(Quavazo(pool), heroPlay),
            driverState);

        // An ack naming a hero that was not drawn charges nothing.
        await driver.AcknowledgeProbeAsync(new QuavazoGameProbeAckRequest { ProbeId = probe.ProbeId, HeroId = "hero-b", AcknowledgedAtUtc = now });
        Assert.Equal(engine.AdventureEntryCostPower + 5, pool.State.PublicBalance);

        // An upper-case hero id matches the drawn hero-a, so hero ids are compared without regard
        // to case.
        var ack = new QuavazoGameProbeAckRequest { ProbeId = probe.ProbeId, HeroId = "HERO-A", AcknowledgedAtUtc = now };
        await driver.AcknowledgeProbeAsync(ack);
        // Acking twice charges once and starts one run.
        await driver.AcknowledgeProbeAsync(ack);

        Assert.Equal(5, pool.State.PublicBalance);
        Assert.Equal(probe.ProbeId, Assert.Single(heroPlay.Started).ProbeId);
        // The acknowledged round is closed and moved to the last completed round with its
        // dispatched heroes.
        Assert.Null(driverState.State.ActiveRound);
        Assert.Equal(["hero-a"], driverState.State.LastCompletedRound!.DispatchedHeroIds);
    }

    /// <summary>
    /// Records each session it is asked to release and returns that session's next due time from
    /// the callback, which may also throw.
    /// </summary>
    private sealed class Sessions(Func<string, DateTime?> release) : IScheduledMessageSessionGateway
    {
        public List<string> Released { get; } = [];
        public Task<DateTime?> ReleaseDueAsync(string sessionId)
        {
            Released.Add(sessionId);
            return Task.FromResult(release(sessionId));
        }
    }

    /// <summary>
    /// Pins the current time, so due checks compare against one known instant.
    /// </summary>
    private sealed class FixedClock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    [Fact]
    public async Task The_message_dispatcher_releases_only_due_sessions_and_keeps_a_failed_one_for_the_next_tick()
    {
        var now = new DateTime(2026, 1, 2, 3, 0, 0, DateTimeKind.Utc);
        // "broken" throws, "again" reports another due time an hour later, and every other session
        // reports none.
        var sessions = new Sessions(sessionId => sessionId == "broken" ? throw new InvalidOperationException() : sessionId == "again" ? now.AddHours(1) : null);
        var state = new MemoryState<ScheduledMessageDispatcherState>(new ScheduledMessageDispatcherState());
        var dispatcher = new ScheduledMessageDispatcherGrain(sessions, new FixedClock(now), new ScheduledMessageDispatcherOptions(), NullLogger<ScheduledMessageDispatcherGrain>.Instance, state);

        await dispatcher.RegisterAsync("once", now.AddMinutes(-1));
        // A second registration of "once" with a later time does not hide its earlier due time,
        // since "once" is still released.
        await dispatcher.RegisterAsync("once", now.AddMinutes(5));
        // A session due exactly now counts as due.
        await dispatcher.RegisterAsync("again", now);
        await dispatcher.RegisterAsync("broken", now.AddMinutes(-2));
        // A session due in the future is not released.
        await dispatcher.RegisterAsync("later", now.AddMinutes(1));
        await dispatcher.EvaluateDueAsync();

        // The release order is not part of the contract, so the ids are sorted before comparing.
        Assert.Equal(["again", "broken", "once"], sessions.Released.Order());
        // A session whose release returns no further time is removed; "again" takes its new due
        // time, and "broken" keeps its original one for the next tick.
        Assert.Null(await dispatcher.GetEarliestDueAsync("once"));
        Assert.Equal(now.AddHours(1), await dispatcher.GetEarliestDueAsync("again"));
        Assert.Equal(now.AddMinutes(-2), await dispatcher.GetEarliestDueAsync("broken"));
        Assert.Equal(["again", "broken", "later"], state.State.EarliestDueBySessionId.Keys.Order());
    }

    [Fact]
    public async Task A_secondary_profession_upsert_replaces_the_same_id_in_any_casing_and_needs_a_primary_profession()
    {
        var state = new MemoryState<SecondaryProfessionCatalogState>(new SecondaryProfessionCatalogState());
        var grain = new SecondaryProfessionCatalogGrain(NullLogger<SecondaryProfessionCatalogGrain>.Instance, state);

        // The first upsert stores the entry under its primary profession.
        await grain.UpsertAsync(new SecondaryProfessionCatalogEntryState { Id = "writer", PrimaryProfessionId = "MINING", Name = "Writer" });
        // The same id with spaces and different case replaces the entry instead of adding a second
        // one.
        var snapshot = await grain.UpsertAsync(new SecondaryProfessionCatalogEntryState { Id = " Writer ", PrimaryProfessionId = "MINING", Name = "Writer 2" });

        var entry = Assert.Single(snapshot.EntriesByPrimaryProfessionId["MINING"]);
        // The stored id is the trimmed id from the latest upsert.
        Assert.Equal("Writer", entry.Id);
        Assert.Equal("Writer 2", entry.Name);
        // SupportsImage was not given and reads false.
        Assert.False(entry.SupportsImage);
        // Each upsert raises the version by one, so two upserts give 2.
        Assert.Equal(2, snapshot.Version);
        // A blank primary profession is rejected with an ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => grain.UpsertAsync(new SecondaryProfessionCatalogEntryState { Id = "x", PrimaryProfessionId = " " }));
    }
}
