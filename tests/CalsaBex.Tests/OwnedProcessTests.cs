/*
 * Checks that agent CLI processes are written to the ownership state file while they run, and are
 * removed once they end or are ended by start-up cleanup. One test drives a real chat turn through
 * the started host and then runs the start-up initializer. The other drives the tracker directly
 * against a private state file.
 */
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.Configuration;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;
using PostMessageRequest = CalsaBex.HttpApi.GrpcContracts.Session.V1.PostMessageRequest;

namespace CalsaBex.Tests;

/// <summary>The agent CLI processes the host starts are recorded, so the start-up cleanup ends the ones left over.</summary>
[Collection(HostCollection.Name)]
public class OwnedProcessTests(HostFixture host)
{
    [Fact]
    public async Task A_claude_turn_waiting_on_a_question_is_recorded_and_the_start_up_cleanup_ends_it()
    {
        var (_, folder, sessionId) = await host.OpenClaudeChatAsync("owned");
        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "ask: Which colour?", Mode = "Edit" } });

        var stateFile = host.Services.GetRequiredService<IOptions<CliProcessOwnershipOptions>>().Value.StateFilePath!;
        CliOwnedProcessRecord? record = null;
        // The record appears after the turn has started, so the file is polled up to 300 times at
        // 100 ms, about 30 seconds. The record is matched by the chat's working folder.
        for (var attempt = 0; attempt < 300 && record is null; attempt++)
        {
            await Task.Delay(100);
            record = (await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None)).FirstOrDefault(owned => owned.WorkingDirectory == folder);
        }
        Assert.NotNull(record);
        using var agent = CliOwnedProcessStateFile.TryGetLiveProcess(record);
        Assert.Equal("claude", record.ExecutablePath);
        Assert.NotNull(agent);

        // What a host started after a crash runs first.
        Assert.True(await host.Services.GetRequiredService<CliProcessOwnershipStartupInitializer>().InitializeAsync(CancellationToken.None) >= 1);

        Assert.True(agent.HasExited);
        Assert.DoesNotContain(record, await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None));
    }

    [Fact]
    public async Task The_record_is_dropped_when_the_process_ends_and_nothing_is_recorded_with_persistence_off()
    {
        var stateFile = Path.Combine(Path.GetTempPath(), $"owned-{Guid.NewGuid():N}", "owned-processes.json");
        // Builds a fresh tracker on each call with persistence on or off, tracks the given
        // process, and returns what the state file then holds.
        async Task<List<CliOwnedProcessRecord>> TrackAsync(bool persistenceEnabled, System.Diagnostics.Process process)
        {
            await new CliOwnedProcessTracker(Options.Create(new CliProcessOwnershipOptions { PersistenceEnabled = persistenceEnabled, StateFilePath = stateFile }))
                .TrackAsync(process, "sleep", null);
            return await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None);
        }

        using (var ignored = System.Diagnostics.Process.Start("sleep", "5"))
        {
            // With persistence off nothing is written, so the read gives an empty list. The
            // five-second sleep is then killed so it does not outlive the test.
            Assert.Empty(await TrackAsync(false, ignored));
            ignored.Kill();
        }
        using var sleeper = System.Diagnostics.Process.Start("sleep", "1");
        // With persistence on, the one-second sleep is the file's only record, stored under its
        // own pid.
        Assert.Equal(sleeper.Id, Assert.Single(await TrackAsync(true, sleeper)).Pid);

        await sleeper.WaitForExitAsync();
        // The record is removed only after the process exits, so the file is polled for up to 50 ×
        // 100 ms before the final check.
        for (var attempt = 0; attempt < 50 && (await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None)).Count > 0; attempt++)
        {
            await Task.Delay(100);
        }
        Assert.Empty(await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None));
        Directory.Delete(Path.GetDirectoryName(stateFile)!, recursive: true);
    }
}
