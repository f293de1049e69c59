/*
 * Tests that drive grains and static resolvers directly, without a host. They cover the quavazo
 * ledger, round settlement and hero-bound spending on in-memory state. They also cover DLC access
 * resolution from a catalogue snapshot and an optional program option, user-point batch grants and
 * waiter expiry in the resource lock machine. The MemoryState here marks the record as existing
 * and counts writes, using the count as etag.
 */
using CalsaBex.Application;
using CalsaBex.Application.Options;
using CalsaBex.Dlc;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Grains.ResourceLock;
using CalsaBex.Orleans.State;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans.Runtime;
using Xunit;

namespace CalsaBex.Tests;

public sealed class GameGrainTests
{
    /// <summary>
    /// Each write sets RecordExists and bumps Writes, which also becomes the etag; clearing only
    /// resets RecordExists.
    /// </summary>
    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag { get; private set; }
        public bool RecordExists { get; private set; }
        public int Writes { get; private set; }
        public Task ClearStateAsync() { RecordExists = false; return Task.CompletedTask; }
        public Task WriteStateAsync() { RecordExists = true; Etag = (++Writes).ToString(); return Task.CompletedTask; }
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task Quavazo_ledger_counts_an_execution_once_and_reclaims_invalid_hero_bindings()
    {
        // The state object is kept so the test can read hero balances directly.
        var state = new MemoryState<QuavazoState>(new QuavazoState());
        var grain = new QuavazoGrain(
            state,
            null!,
            Options.Create(new QuavazoAllocationOptions { HeroBoundPublicPoolRatio = 0.25 }),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance,
            GameJobsTests.Stub<CalsaBex.SignalR.IMessageService>.Create());
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        // The same execution id is sent twice and must be counted only once.
        await grain.AddFromExecutionAsync("exec-1", "hero-a", 1_000, at);
        await grain.AddFromExecutionAsync("exec-1", "hero-a", 1_000, at);
        var snapshot = await grain.GetSnapshotAsync();
        // With a 0.25 hero ratio, 1 000 splits into 250 bound to hero-a and 750 public; the
        // accumulated total is 1 000.
        Assert.Equal(750, snapshot.PublicBalance);
        Assert.Equal(1_000, snapshot.AccumulatedTotalBalance);
        Assert.Equal(250, state.State.HeroBalances["hero-a"]);

        // hero-a is listed as valid, so nothing changes.
        var kept = await grain.ReconcileHeroBindingsAsync(new QuavazoHeroBindingReconciliationRequest { ValidHeroIds = ["hero-a"] });
        Assert.False(kept.WasChanged);

        // No valid ids are given, so hero-a's 250 is reclaimed into the public pool: 750 + 250 = 1
        // 000.
        var result = await grain.ReconcileHeroBindingsAsync(new QuavazoHeroBindingReconciliationRequest { OccurredAtUtc = at });
        Assert.True(result.WasChanged);
        Assert.Equal(250, result.ReclaimedBalance);
        Assert.Equal(["hero-a"], result.ReclaimedHeroIds);
        Assert.Equal(1_000, result.Snapshot.PublicBalance);
        Assert.Empty(state.State.HeroBalances);
    }

    [Fact]
    public async Task Quavazo_settles_a_round_with_what_the_pool_covers_and_charges_a_hero_once_per_probe()
    {
        // The public pool starts at 25 and hero-a at 10.
        var state = new MemoryState<QuavazoState>(new QuavazoState { PublicBalance = 25 });
        state.State.HeroBalances["hero-a"] = 10;
        var grain = new QuavazoGrain(
            state,
            null!,
            Options.Create(new QuavazoAllocationOptions()),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance,
            GameJobsTests.Stub<CalsaBex.SignalR.IMessageService>.Create());
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        // The round asks for 4 draws at 10 each, 40 in all. The pool of 25 covers only 2 draws
        // (20), which leaves 5.
        var request = new QuavazoRoundSettlementRequest { RoundId = "round-1", OccurredAtUtc = at, RequestedDrawCount = 4, ConsumedPowerPerDrawM = 10 };

        var settled = await grain.TryApplyRoundSettlementAsync(request);
        Assert.True(settled.WasApplied);
        Assert.Equal(2, settled.AppliedDrawCount);
        Assert.Equal(5, settled.Snapshot!.PublicBalance);
        // Replaying the same round id returns the earlier draw count without charging again.
        var resumed = await grain.TryApplyRoundSettlementAsync(request);
        Assert.True(resumed.WasAlreadyProcessed);
        Assert.Equal(2, resumed.AppliedDrawCount);
        Assert.Equal(5, state.State.PublicBalance);

        // Asking for 11 exceeds hero-a's 10 and is refused, so probe-1 is not taken. The next call
        // for 6 applies and leaves 4, and the repeat reports already processed.
        Assert.False((await grain.TryConsumeHeroBoundPowerAsync("hero-a", "probe-1", 11, at)).WasApplied);
        Assert.True((await grain.TryConsumeHeroBoundPowerAsync("hero-a", "probe-1", 6, at)).WasApplied);
        Assert.True((await grain.TryConsumeHeroBoundPowerAsync("hero-a", "probe-1", 6, at)).WasAlreadyProcessed);
        Assert.Equal(4, state.State.HeroBalances["hero-a"]);
    }

    [Fact]
    public void Dlc_access_follows_the_host_verdict_under_either_id_spelling_and_a_program_option_only_turns_it_off()
    {
        // Builds one catalogue entry for "pcode.turbo-engine", with a verified grant only when it
        // is enabled.
        static DlcCatalogEntry Entry(bool enabled, DlcLoadStatus status, DlcLifecycleState lifecycle) => new()
        {
            CandidateName = "turbo",
            DirectoryPath = "/dlc/turbo",
            Descriptor = new DlcDescriptor { DlcId = "pcode.turbo-engine", DisplayName = "Turbo" },
            IsEnabled = enabled,
            // The host enables a package only after its grant verified.
            VerifiedGrant = enabled
                ? new VerifiedDlcGrant { Descriptor = new DlcDescriptor { DlcId = "pcode.turbo-engine" }, Envelope = new DlcGrantEnvelope(), VerifiedAtUtc = DateTime.UtcNow }
                : null,
            Status = status,
            LifecycleState = lifecycle
        };
        var now = DateTimeOffset.UtcNow;
        var enabled = new DlcCatalogSnapshot([Entry(true, DlcLoadStatus.Enabled, DlcLifecycleState.Enabled)]);

        // Looked up under the "calsabex." prefix, the id still matches the "pcode." entry and
        // reports the catalogue's id.
        var active = DlcAccessStateGrain.ResolveSnapshot(enabled, "calsabex.turbo-engine", null, now);
        Assert.True(active.IsActive);
        Assert.Equal("pcode.turbo-engine", active.MatchedDlcId);

        // The program option only switches access off: the host verdict stays active and the
        // override is flagged.
        var switchedOff = DlcAccessStateGrain.ResolveSnapshot(enabled, "pcode.turbo-engine", new DlcProgramOptionSnapshot { IsDisabled = true }, now);
        Assert.False(switchedOff.IsActive);
        Assert.True(switchedOff.HostIsActive);
        Assert.True(switchedOff.DisableOverrideApplied);

        // An installed package whose grant was rejected is inactive, and its status is the enum
        // name as text.
        var rejected = new DlcCatalogSnapshot([Entry(false, DlcLoadStatus.GrantRejected, DlcLifecycleState.Rejected)]);
        var refused = DlcAccessStateGrain.ResolveSnapshot(rejected, "pcode.turbo-engine", new DlcProgramOptionSnapshot(), now);
        Assert.False(refused.IsActive);
        Assert.True(refused.IsInstalled);
        Assert.Equal("GrantRejected", refused.Status);

        // With an empty catalogue, nothing is installed or matched and no failure reason is set.
        var missing = DlcAccessStateGrain.ResolveSnapshot(DlcCatalogSnapshot.Empty, "pcode.turbo-engine", null, now);
        Assert.False(missing.IsInstalled || missing.IsActive);
        Assert.Null(missing.MatchedDlcId);
        Assert.Null(missing.HostFailureReason);
    }

    [Fact]
    public async Task User_points_credit_a_configured_milestone_once_and_ignore_unknown_sources()
    {
        var grain = new UserPointsGrain(new MemoryState<UserPointsState>(new UserPointsState()));
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        // A known kind maps to a grant, while an unknown kind maps to null.
        var milestone = UserPointsGrantMapper.MapGlobalMilestone("user-1", "Create", 5, "proposal-9", at)!;
        Assert.Null(UserPointsGrantMapper.MapGlobalMilestone("user-1", "no-such-kind", 5, "proposal-9", at));

        // The batch holds the same milestone twice plus a grant from an unknown source. The repeat
        // counts as a duplicate, the unknown source as neither, so the balance is just the
        // milestone amount.
        var result = await grain.ApplyBatchAsync(new UserPointsBatchRequest
        {
            UserId = "user-1",
            Grants =
            [
                milestone,
                milestone,
                new UserPointsGrantRequest { IdempotencyKey = "x", Amount = 50, SourceCategory = "elsewhere", SourceKind = "create" }
            ]
        });

        Assert.Equal(1, result.AppliedGrantCount);
        Assert.Equal(1, result.DuplicateGrantCount);
        Assert.Equal(milestone.Amount, result.Balance);
    }

    [Fact]
    public void A_resource_lock_waiter_that_stops_checking_in_expires_from_the_queue()
    {
        var context = new ResourceLockMachineContext("lock-1", new ResourceLockState());
        var options = new ResourceLockOptions();
        var start = new DateTime(2026, 1, 2, 3, 0, 0, DateTimeKind.Utc);

        // owner-a gets the free lock at once, and owner-b queues at position 1.
        Assert.Equal(ResourceLockOwnerStatus.Holding, ResourceLockMachine.Acquire(context, start, options, new ResourceLockAcquireRequest { OwnerId = "owner-a" }).Result.Status);
        var queued = ResourceLockMachine.Acquire(context, start, options, new ResourceLockAcquireRequest { OwnerId = "owner-b" }).Result;
        Assert.Equal(ResourceLockOwnerStatus.Queued, queued.Status);
        Assert.Equal(1, queued.Position);

        // owner-b has not checked in since start, and this moment is one second past the waiter
        // time to live.
        var later = start + options.WaiterTtl + TimeSpan.FromSeconds(1);
        // The tick expires the silent waiter but leaves the holder holding.
        ResourceLockMachine.Tick(context, later, options);
        var expired = ResourceLockMachine.GetStatus(context, later, options, "owner-b").Result;
        Assert.Equal(ResourceLockOwnerStatus.Expired, expired.Status);
        Assert.Equal(ResourceLockOutcomeReason.WaiterExpired, expired.LossReason);
        Assert.Equal(ResourceLockOwnerStatus.Holding, ResourceLockMachine.GetStatus(context, later, options, "owner-a").Result.Status);
    }
}
