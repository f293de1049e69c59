/*
 * Covers provider retries at three levels. First, it maps executor responses to session messages.
 * Next, it checks that the retry coordinator stops at its retry limit, with its waits replaced by
 * completed tasks. Last, it runs an end-to-end host test in which a wrapper executable fails the
 * first prompt with a rate-limit result and then hands over to the executable of the same name on
 * PATH. That test then checks that the retry notice appears before the answer both in the SignalR
 * pushes and in the stored history.
 */
using System.Collections.Concurrent;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using PostMessageRequest = CalsaBex.HttpApi.GrpcContracts.Session.V1.PostMessageRequest;

namespace CalsaBex.Tests;

/// <summary>A provider retry's notice is stored and pushed before the answer of the retried turn.</summary>
[Collection(HostCollection.Name)]
public class RetryNoticeTests(HostFixture host)
{
    [Fact]
    public void A_completion_that_carries_the_turns_text_ends_in_a_result_holding_it_and_a_status_is_a_notice()
    {
        // A completion that carries the turn's text becomes a Result message holding exactly one
        // ResultContentBlock with that text.
        var completion = SessionGrain.MapExecutorResponseToSessionMessage(
            new ExecutorResponse { Type = ExecutorResponseType.Completion, Content = "the whole answer", CompletionTokens = 3 }, SessionId.New());
        // A status response, such as a retry notice, becomes an Assistant message.
        var status = SessionGrain.MapExecutorResponseToSessionMessage(
            new ExecutorResponse { Type = ExecutorResponseType.Status, Content = "Retrying... 1/5" }, SessionId.New());

        Assert.Equal(MessageType.Result, completion!.Type);
        Assert.Equal("the whole answer", Assert.IsType<ResultContentBlock>(Assert.Single(completion.ContentBlocks)).Result);
        Assert.Equal(MessageType.Assistant, status!.Type);
    }

    [Fact]
    public async Task A_provider_that_answers_and_then_fails_on_every_attempt_is_retried_no_more_than_max_retries_times()
    {
        var attempts = 0;
        // Each attempt counts itself, yields some output and then yields a failure, so every
        // attempt fails after partial output.
        async IAsyncEnumerable<string> Attempt(string prompt)
        {
            attempts++;
            yield return "partial answer";
            await Task.Yield();
            yield return "rate limited";
        }
        var kinds = new List<ProviderErrorAutoRetryCoordinator.ProviderErrorAutoRetryEventKind>();
        // The delay override completes at once, so the retry intervals take no time; disposing it
        // at the end of the using block removes the override.
        using (ProviderErrorAutoRetryCoordinator.PushDelayOverride((_, _) => Task.CompletedTask))
        {
            // The test name calls the 2 the retry limit: one first attempt plus two retries gives
            // the three attempts asserted below.
            await foreach (var retryEvent in ProviderErrorAutoRetryCoordinator.ExecuteWithEventsAsync(
                "answer", ProviderErrorAutoRetryExecutionSnapshot.Normalize(true, "ClaudeCodeCli", 2, [1, 1], 1), Attempt,
                message => new(IsTerminalMessage: false, IsRetryableTerminalFailure: message == "rate limited", MarksOriginalPromptAccepted: true),
                _ => true, CancellationToken.None))
            {
                kinds.Add(retryEvent.Kind);
                // Stops a runaway retry loop, so the test fails instead of hanging.
                if (attempts > 10) break;
            }
        }

        // The first attempt and two retries run; the third failure ends the run as exhausted.
        Assert.Equal(3, attempts);
        // The event before the last one must be Exhausted.
        Assert.Equal(ProviderErrorAutoRetryCoordinator.ProviderErrorAutoRetryEventKind.Exhausted, kinds[^2]);
    }

    [Fact]
    public async Task A_claude_turn_retried_after_a_rate_limit_stores_and_pushes_its_retry_notice_before_the_answer()
    {
        // A claude that fails its first prompt with a rate-limit result, then hands over to the stand-in on PATH.
        var claude = Path.Combine(Directory.CreateDirectory(Path.Combine(host.Home, "rate-limited-claude")).FullName, "claude");
        // When the arguments contain -p and no marker file exists, the script creates the marker,
        // reads one input line, prints an error result and exits 1. Every later call runs the
        // executable of the same name found on PATH, so only the first prompt fails.
        File.WriteAllText(claude, """
            #!/bin/sh
            case " $* " in *" -p "*) if [ ! -e "$0.failed" ]; then
              touch "$0.failed"; read -r line
              echo '{"type":"result","subtype":"error_during_execution","is_error":true,"result":"API Error: 429 rate limit exceeded"}'
              exit 1
            fi;; esac
            exec claude "$@"
            """);
        // The script needs the execute bit to run as the provider command.
        File.SetUnixFileMode(claude, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Claude's retries wait 1 s instead of 30 s, as the frontend config's retry settings say; restored afterwards.
        var config = host.Services.GetRequiredService<IFrontendConfigStore>();
        // If no settings snapshot exists yet, the update starts from default general settings.
        var general = (await config.GetAsync()).Snapshot?.GeneralSettings ?? new FrontendConfigGeneralSettingsDto();
        // One retry with a 1 s interval for this CLI key; these values appear in the notice text
        // checked below.
        general.ProviderErrorAutoRetry.CliOverrides["ClaudeCodeCli"] = new FrontendConfigProviderErrorAutoRetryPolicyDto { MaxRetries = 1, Intervals = [1] };
        await config.UpdateAsync(new UpdateFrontendConfigRequestDto { GeneralSettings = general });
        try
        {
            // Opens a chat whose provider command is the wrapper script.
            var (_, _, sessionId) = await host.OpenClaudeChatAsync("retry29", claude);
            var pushed = new ConcurrentQueue<(string Method, IDictionary<object, object> Message)>();
            await using var hub = await host.ConnectHubAsync(pushed, "ReceiveMessage");
            // The hub subscribes before the message is posted, so the streamed notice and answer
            // are captured.
            await hub.InvokeAsync<object>(CommandTypes.SUBSCRIBE_TO_SESSION, sessionId, "retry", "live-only", DateTime.UtcNow);

            await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
                new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "answered on retry", Mode = "Edit" } });
            // Waits for the completed push before reading the queue, so every streaming push of
            // the turn has arrived.
            await HostFixture.ReceivedAsync(pushed, "ReceiveMessage", message => Equals(message["type"], SignalRDtoType.MessageCompleted));
            // Each pushed block comes as [its ContentBlockType number, its members]; the history comes newest first.
            var texts = pushed.Select(item => item.Message).Where(message => Equals(message["type"], SignalRDtoType.MessageStreaming))
                .SelectMany(message => ((object[])message["messages"]).Cast<IDictionary<object, object>>())
                .SelectMany(message => ((object[])message["contentBlocks"]).Cast<object[]>())
                .Select(block => ((IDictionary<object, object>)block[1]).TryGetValue("text", out var text) ? text as string : null).ToList();
            // The history is reversed to oldest first, so index order matches the order of the
            // turn.
            var history = (await host.CallAsync<GetSessionMessagesResponse>("tallatia.session.v1.SessionMessagingService/GetSessionMessages",
                new GetSessionMessagesRequest { SessionId = sessionId })).Result.Messages.Reverse().Select(message => (message.Type, Json: message.ToString())).ToList();

            // The retry count 1/1 and the 1s wait come from the override set above.
            const string notice = "Retrying... 1/1 (rate limited; next attempt in 1s).";
            // The notice must appear, and before the last pushed copy of the answer.
            Assert.InRange(texts.IndexOf(notice), 0, texts.LastIndexOf("answered on retry") - 1);
            // The same order must hold in stored history: the notice's Assistant message comes
            // before the one holding the answer.
            Assert.InRange(history.FindIndex(message => message.Type == "Assistant" && message.Json.Contains(notice)), 0,
                history.FindIndex(message => message.Type == "Assistant" && message.Json.Contains("\"answered on retry\"")) - 1);
            // The turn ends with a successful Result, so the retry recovered.
            Assert.Equal("Result", history[^1].Type);
            Assert.Contains("\"subtype\": \"success\"", history[^1].Json);
        }
        finally
        {
            // Removes the override and saves it even when an assert failed, so later tests on the
            // shared host see the settings without it.
            general.ProviderErrorAutoRetry.CliOverrides.Remove("ClaudeCodeCli");
            await config.UpdateAsync(new UpdateFrontendConfigRequestDto { GeneralSettings = general });
        }
    }
}
