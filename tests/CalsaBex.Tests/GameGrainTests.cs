using CalsaBex.Application.Options;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans.Runtime;
using Xunit;

namespace CalsaBex.Tests;

public sealed class GameGrainTests
{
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
        var state = new MemoryState<QuavazoState>(new QuavazoState());
        var grain = new QuavazoGrain(
            state,
            null!,
            Options.Create(new QuavazoAllocationOptions { HeroBoundPublicPoolRatio = 0.25 }),
            Options.Create(new QuavazoAutoGrowthOptions()),
            NullLogger<QuavazoGrain>.Instance);
        var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        await grain.AddFromExecutionAsync("exec-1", "hero-a", 1_000, at);
        await grain.AddFromExecutionAsync("exec-1", "hero-a", 1_000, at);
        var snapshot = await grain.GetSnapshotAsync();
        Assert.Equal(750, snapshot.PublicBalance);
        Assert.Equal(1_000, snapshot.AccumulatedTotalBalance);
        Assert.Equal(250, state.State.HeroBalances["hero-a"]);

        var kept = await grain.ReconcileHeroBindingsAsync(new QuavazoHeroBindingReconciliationRequest { ValidHeroIds = ["hero-a"] });
        Assert.False(kept.WasChanged);

        var result = await grain.ReconcileHeroBindingsAsync(new QuavazoHeroBindingReconciliationRequest { OccurredAtUtc = at });
        Assert.True(result.WasChanged);
        Assert.Equal(250, result.ReclaimedBalance);
        Assert.Equal(["hero-a"], result.ReclaimedHeroIds);
        Assert.Equal(1_000, result.Snapshot.PublicBalance);
        Assert.Empty(state.State.HeroBalances);
    }
}
