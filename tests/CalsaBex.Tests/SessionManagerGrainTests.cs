using CalsaBex.Application.Options;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans.Runtime;
using Volo.Abp.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

[Collection(HostCollection.Name)]
public class SessionManagerGrainTests(HostFixture host)
{
    private sealed class SavedState(SessionManagerState state) : IPersistentState<SessionManagerState>
    {
        public SessionManagerState State { get; set; } = state;
        public string? Etag => null;
        public bool RecordExists => true;
        public Task ClearStateAsync() => Task.CompletedTask;
        public Task WriteStateAsync() => Task.CompletedTask;
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task A_manager_activated_on_a_saved_counter_behind_the_stored_sessions_continues_after_them()
    {
        var (projectId, _, _) = await host.OpenClaudeChatAsync("stale-counter");
        var grain = new SessionManagerGrain(
            NullLogger<SessionManagerGrain>.Instance,
            host.Services.GetRequiredService<IRootServiceProvider>(),
            host.Services.GetRequiredService<IGrainFactory>(),
            Options.Create(new SessionConcurrencyOptions()),
            new SavedState(new SessionManagerState { IsInitialized = true, NextSessionCode = 1 }));

        var initialization = await grain.EnsureInitializedAsync(ProjectId.From(Guid.Parse(projectId)));

        Assert.Equal(2, initialization.EffectiveNextSessionCode.Value);
    }
}
