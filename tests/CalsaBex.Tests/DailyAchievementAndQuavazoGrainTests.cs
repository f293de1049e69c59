/*
 * Tests for the daily-achievement and quavazo grains. Two tests go through the in-process host,
 * using gRPC calls, the grain factory and the report archive reader. The others build the grains
 * directly with an in-memory persistent state, a stub grain factory and a DispatchProxy that
 * records every IMessageService call, so pushes can be counted and their arguments read by
 * position. Together they cover dedupe of repeated events and rewards, archiving at day rollover,
 * the audience of each push, delayed recording of a snapshot whose history write failed, and the
 * project context of a completed badge.
 */
using System.Reflection;
using CalsaBex.Application;
using CalsaBex.Application.Options;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using Xunit;

namespace CalsaBex.Tests;

[Collection(HostCollection.Name)]
public class DailyAchievementAndQuavazoGrainTests(HostFixture host)
{
    private const string Achievements = "tallatia.hero.v1.HeroAchievementsService/";

    /// <summary>
    /// Keeps state only in this object: reads, writes and clears do nothing, and RecordExists is
    /// always true, so a grain starts from whatever state is passed in.
    /// </summary>
    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag => null;
        public bool RecordExists => true;
        public Task ClearStateAsync() => Task.CompletedTask;
        public Task WriteStateAsync() => Task.CompletedTask;
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    /// <summary>Records every message the grain pushes to clients.</summary>
    public class Pushes : DispatchProxy
    {
        /// <summary>
        /// Each entry is the argument array of one call, in call order; the method itself is not
        /// kept.
        /// </summary>
        public List<object?[]> Calls { get; } = [];

        /// <summary>
        /// Every call on the proxied interface is recorded and answered with a completed Task,
        /// whatever the method.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            Calls.Add(args!);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads the balance over gRPC. The balance is host-wide, so the tests compare before and after
    /// instead of absolute values.
    /// </summary>
    private async Task<long> PointsAsync() =>
        (await host.CallAsync<GetUserPointsResponse>(Achievements + "GetUserPoints", new GetUserPointsRequest())).Result.Balance;

    [Fact]
    public async Task An_ingested_product_event_earns_the_daily_activity_and_completed_step_points_once()
    {
        // Resetting the daily grain clears today's progress but not the points balance, hence the
        // difference check below.
        await host.Services.GetRequiredService<IGrainFactory>().GetDailyAchievementGrain().ResetStateAsync();
        var before = await PointsAsync();
        // The same request, with the same dedupe key, is sent twice; the second send must add no
        // points.
        var ingest = new IngestAchievementEventRequest
        {
            Body = new AchievementEventRequestDto
            {
                SourceAction = AchievementEventActions.StandardWordingUsed,
                SourceDedupeKey = "wording-" + Guid.NewGuid().ToString("N"),
                OccurredAtUtc = Timestamp.FromDateTime(DateTime.UtcNow)
            }
        };

        await host.CallAsync<IngestAchievementEventResponse>(Achievements + "IngestAchievementEvent", ingest);
        await host.CallAsync<IngestAchievementEventResponse>(Achievements + "IngestAchievementEvent", ingest);

        // The expected gain is the daily-activity rule for this action plus the daily-completion
        // rule for the standard wording calibration kind. The null-forgiving operators assume both
        // rules resolve.
        var expected = UserPointsRuleCatalog.Resolve("daily-activity", AchievementEventActions.StandardWordingUsed)!.Points
            + UserPointsRuleCatalog.Resolve("daily-completion", DailyAchievementKinds.StandardWordingCalibration)!.Points;
        Assert.Equal(expected, await PointsAsync() - before);
    }

    [Fact]
    public async Task A_new_day_archives_the_ended_days_report_that_the_battle_report_reads()
    {
        var grain = host.Services.GetRequiredService<IGrainFactory>().GetDailyAchievementGrain();
        await grain.ResetStateAsync();
        var today = DateTime.UtcNow;
        await grain.ApplyAchievementEventAsync(new AchievementEventRequest
        {
            SourceAction = AchievementEventActions.StandardWordingUsed,
            SourceDedupeKey = "archive-" + Guid.NewGuid().ToString("N"),
            OccurredAtUtc = today
        });
        // Five concurrent sessions are reported, which the archived report later shows as the
        // MultiHero unlock with progress 5.
        await grain.UpdateConcurrencyAsync(new DailyAchievementConcurrencyUpdateRequest { CurrentConcurrentSessions = 5, OccurredAtUtc = today });

        // Running the check at the next day's midnight makes the grain roll over and archive the
        // day that just ended.
        await grain.RunCycleRefreshCheckAsync(today.Date.AddDays(1));
        var report = await host.Services.GetRequiredService<IAchievementReportArchiveReader>().GetAsync(DateOnly.FromDateTime(today));
        // Reset before asserting, so a failing assertion does not leave today's state behind for
        // other tests on the shared host.
        await grain.ResetStateAsync();

        Assert.True(report.HasArchiveData);
        Assert.Equal(1, report.CompletedCount);
        // Every catalogue entry except the one completed stays a pending hint.
        Assert.Equal(DailyAchievementCatalog.All.Count - 1, report.PendingHints.Count);
        Assert.Equal(DailyAchievementKinds.MultiHero, report.LatestUnlocked!.CanonicalKey);
        Assert.Equal(5, report.LatestUnlocked.ProgressAfter);
        var wording = report.PendingHints.Single(hint => hint.CanonicalKey == DailyAchievementKinds.StandardWordingCalibration);
        Assert.Equal(1, wording.Progress);
        // Remaining is target minus progress, e.g. a target of 3 with progress 1 leaves 2.
        Assert.Equal(wording.Target - 1, wording.RemainingCount);
        Assert.DoesNotContain(report.PendingHints, hint => hint.CanonicalKey == DailyAchievementKinds.MultiHero);
    }

    [Fact]
    public async Task A_daily_change_is_pushed_to_clients_and_a_replayed_event_pushes_nothing()
    {
        // The proxy is typed as IMessageService; casting it through object to Pushes reaches the
        // recorded calls.
        var messages = DispatchProxy.Create<IMessageService, Pushes>();
        var grain = new DailyAchievementGrain(
            new MemoryState<DailyAchievementState>(new DailyAchievementState()),
            GameJobsTests.Stub<IGrainFactory>.Create(),
            NullLogger<DailyAchievementGrain>.Instance,
            messages);
        var review = new AchievementEventRequest { SourceAction = "review.submitted", SourceDedupeKey = "review-1", OccurredAtUtc = DateTime.UtcNow };

        await grain.ApplyAchievementEventAsync(review);
        await grain.ApplyAchievementEventAsync(review);

        // Only one push is expected: the repeated dedupe key changes nothing, so the second apply
        // pushes nothing. The first argument is the daily snapshot.
        var pushed = Assert.Single(((Pushes)(object)messages).Calls);
        var snapshot = Assert.IsType<DailyAchievementSnapshot>(pushed[0]);
        Assert.Equal(1, snapshot.Achievements.Single(item => item.CanonicalKey == DailyAchievementKinds.ReviewSubmission).Progress);
    }

    [Fact]
    public async Task A_quavazo_reward_is_pushed_to_everyone_and_a_heartbeat_that_mints_nothing_only_to_its_viewer()
    {
        var messages = DispatchProxy.Create<IMessageService, Pushes>();
        var grain = new QuavazoGrain(
            new MemoryState<QuavazoState>(new QuavazoState()),
            GameJobsTests.Stub<IGrainFactory>.Create(),
            Options.Create(new QuavazoAllocationOptions()),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance,
            messages);
        var calls = ((Pushes)(object)messages).Calls;

        // The same RewardId is granted twice, so only the first grant mints the 40.
        await grain.GrantRewardAsync(new QuavazoRewardGrantRequest { RewardId = "reward-1", Amount = 40, OccurredAtUtc = DateTime.UtcNow });
        await grain.GrantRewardAsync(new QuavazoRewardGrantRequest { RewardId = "reward-1", Amount = 40, OccurredAtUtc = DateTime.UtcNow });
        await grain.ReportPresenceAsync(new QuavazoPresenceReportRequest { UserId = "viewer", ReportedAtUtc = DateTime.UtcNow });

        // One push comes from the reward and one from the heartbeat; the duplicate reward adds
        // none.
        Assert.Equal(2, calls.Count);
        Assert.Equal(40, ((QuavazoSnapshot)calls[0][0]!).PublicBalance);
        // The reward push carries null and true after the snapshot. The heartbeat push instead
        // carries the viewer id and false, and its snapshot includes that viewer's auto-growth.
        Assert.Equal([null, true], calls[0][1..]);
        Assert.Equal("viewer", calls[1][1]);
        Assert.Equal(false, calls[1][2]);
        Assert.NotNull(((QuavazoSnapshot)calls[1][0]!).ViewerAutoGrowth);
    }

    /// <summary>
    /// Throws on the first call for "reward-a" after noting a -1 marker; every later call records
    /// the snapshot's public balance with its source.
    /// </summary>
    private sealed class FlakyStatistics : IQuavazoStatisticsGrain
    {
        public List<(long Balance, string Source)> Recorded { get; } = [];

        public Task RecordSnapshotAsync(QuavazoSnapshot snapshot, DateTime occurredAtUtc, string source)
        {
            if (Recorded.Count == 0 && source == "reward-a")
            {
                Recorded.Add((-1, source));
                throw new InvalidOperationException("history unavailable");
            }

            Recorded.Add((snapshot.PublicBalance, source));
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task A_quavazo_snapshot_that_failed_to_reach_the_history_is_recorded_before_the_next_one()
    {
        var statistics = new FlakyStatistics();
        var grain = new QuavazoGrain(
            new MemoryState<QuavazoState>(new QuavazoState()),
            GameJobsTests.Stub<IGrainFactory>.Create(statistics),
            Options.Create(new QuavazoAllocationOptions()),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance,
            DispatchProxy.Create<IMessageService, Pushes>());

        // Trace: grant a fails to record (marker -1). Grant b first records a's pending snapshot
        // at 10, then its own at 15 (10 + 5). Grant c records 16.
        await grain.GrantRewardAsync(new QuavazoRewardGrantRequest { RewardId = "a", Amount = 10, SourceCategory = "reward-a", OccurredAtUtc = DateTime.UtcNow });
        await grain.GrantRewardAsync(new QuavazoRewardGrantRequest { RewardId = "b", Amount = 5, SourceCategory = "reward-b", OccurredAtUtc = DateTime.UtcNow });
        await grain.GrantRewardAsync(new QuavazoRewardGrantRequest { RewardId = "c", Amount = 1, SourceCategory = "reward-c", OccurredAtUtc = DateTime.UtcNow });

        Assert.Equal([(-1, "reward-a"), (10, "reward-a"), (15, "reward-b"), (16, "reward-c")], statistics.Recorded);
    }

    [Fact]
    public async Task A_monospec_detection_reported_for_a_project_completes_the_daily_badge_in_that_projects_context()
    {
        var grain = new DailyAchievementGrain(
            new MemoryState<DailyAchievementState>(new DailyAchievementState()),
            GameJobsTests.Stub<IGrainFactory>.Create(),
            NullLogger<DailyAchievementGrain>.Instance,
            DispatchProxy.Create<IMessageService, Pushes>());

        // The event carries project p-1, and the badge it completes keeps "p-1" as its completion
        // context.
        var snapshot = await grain.ApplyAchievementEventAsync(new AchievementEventRequest
        {
            SourceAction = AchievementEventActions.MonoSpecDetected,
            SourceDedupeKey = "monospec.detected:project-create:p-1",
            ProjectId = "p-1",
            OccurredAtUtc = DateTime.UtcNow
        });

        var badge = snapshot.Achievements.Single(item => item.CanonicalKey == DailyAchievementKinds.MonoSpecDetected);
        Assert.True(badge.IsCompleted);
        Assert.Equal("p-1", badge.CompletionContext);
    }
}
