/*
 * Runs PiGrain directly, outside a silo, either against the pi CLI script found under the
 * repository's stubs folder or against a path that does not exist. NewGrain builds a service
 * provider through the helper module with a PiCli provider entry and an in-memory persistent
 * state, so the tests can read what the grain stores straight from that state. The runs cover a
 * plain turn and its resumption, an interactive turn with a question, an answer and a steer, a CLI
 * that cannot start, and cancellation in mid-run.
 */
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Orleans.Runtime;
using Volo.Abp.Modularity;
using Xunit;

namespace CalsaBex.Tests;

public sealed class PiGrainTests
{
    /// <summary>
    /// Keeps the state in memory only. Reads, writes and clears complete at once and do nothing,
    /// there is no etag, and a record always exists, so the grain's changes show up directly in
    /// State.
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

    /// <summary>
    /// The grain as the silo builds it, with the provider factory of the helper module configured
    /// for the pi stand-in (or another executable) and a state that already knows its session.
    /// </summary>
    private static (PiGrain Grain, MemoryState<PiInteropState> State) NewGrain(string executable)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        // These keys give one provider entry, PiCli, whose executable path is the one passed in.
        // The helper module's ConfigureServices below registers the IAIProviderFactory that the
        // grain is given.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["AI:Providers:Providers:PiCli:Type"] = "PiCli",
            ["AI:Providers:Providers:PiCli:ExecutablePath"] = executable,
        }).Build());
        services.AddSingleton<IHostEnvironment>(new HostingEnvironment { ContentRootPath = AppContext.BaseDirectory });
        new PCodeClaudeHelperModule().ConfigureServices(new ServiceConfigurationContext(services));
        var provider = services.BuildServiceProvider();
        var state = new MemoryState<PiInteropState>(new PiInteropState
        {
            CessionId = CessionId.New(),
            SessionId = SessionId.New(),
            ProjectId = ProjectId.New(),
            WorkingDirectory = Path.GetTempPath(),
        });
        var grain = new PiGrain(NullLogger<PiGrain>.Instance, provider, provider.GetRequiredService<IAIProviderFactory>(), state);
        return (grain, state);
    }

    private static string PiStub()
    {
        // Walks up from the test output folder until some parent holds stubs/agent-clis/pi, so the
        // script is found however deep the build output lies.
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "stubs", "agent-clis", "pi")))
        {
            directory = directory.Parent;
        }

        return Path.Combine(directory.FullName, "stubs", "agent-clis", "pi");
    }

    [Fact]
    public async Task Pi_run_through_the_grain_streams_the_reply_and_resumes_the_pi_session_on_the_next_run()
    {
        var (grain, state) = NewGrain(PiStub());

        var first = new List<PiResponse>();
        // The bracketed tag in the prompt comes back as part of the text, and it also sets the
        // usage the completion reports: 3 prompt tokens and 2 completion tokens, as checked below.
        await foreach (var response in grain.ExecuteCommandStreamAsync("hello pi [usage input=3 output=2]"))
        {
            first.Add(response);
        }

        // This is captured after the first run. The second run must leave this provider session id
        // unchanged, which is how resuming the pi session is checked here.
        var sessionId = state.State.ProviderSessionId;
        var second = new List<ExecutorStreamEnvelope>();
        // The second run goes through the IExecutorStreamGrain interface, whose envelopes carry
        // the provider name. The other arguments are passed as null or default, and the run still
        // completes.
        await foreach (var envelope in ((IExecutorStreamGrain)grain).ExecuteStreamAsync("again", null!, default, null!, null!, null!))
        {
            second.Add(envelope);
        }

        Assert.Equal("hello pi [usage input=3 output=2]", string.Concat(first.Where(r => r.Type == ExecutorResponseType.Text).Select(r => r.Content)));
        var completion = first.Last();
        Assert.Equal(ExecutorResponseType.Completion, completion.Type);
        Assert.Equal((3, 2), (completion.PromptTokens, completion.CompletionTokens));
        Assert.StartsWith("pi_", sessionId);
        Assert.Equal(sessionId, state.State.ProviderSessionId);
        Assert.All(second, envelope => Assert.Equal("PiCli", envelope.ProviderName));
        Assert.Equal(ExecutorResponseType.Completion, second.Last().ExecutorResponse!.Type);
    }

    [Fact]
    public async Task Interactive_pi_run_puts_the_question_to_the_user_and_takes_the_answer_and_a_steer()
    {
        var (grain, _) = NewGrain(PiStub());
        var settings = new Dictionary<string, string> { ["interactiveUserInput"] = "true" };

        var responses = new List<PiResponse>();
        await foreach (var response in grain.ExecuteCommandStreamAsync("ask: Which branch?", requestSettings: settings))
        {
            responses.Add(response);
            // The steer and the answer are sent while the run waits on its question. The answer
            // clears the pending question, so the repeat answer gets NotPending.
            if (response.Type == ExecutorResponseType.Question)
            {
                Assert.Equal(SteerDeliveryResult.Accepted, await grain.SteerAsync("steer-1", "and rebase"));
                var answer = new ExecutorUserQuestionAnswer { Question = response.UserQuestion!.Questions[0].Question, Values = ["main"] };
                Assert.Equal(UserQuestionDeliveryResult.Delivered, await grain.AnswerUserQuestionAsync(response.UserQuestion.QuestionId, [answer]));
                Assert.Equal(UserQuestionDeliveryResult.NotPending, await grain.AnswerUserQuestionAsync(response.UserQuestion.QuestionId, [answer]));
            }
        }

        // The reply text is the prompt, a newline, and then the answer followed by the steer text,
        // so both reached the CLI with the answer first. Once the stream has ended, a further
        // steer finds no run.
        Assert.Equal("ask: Which branch?\nmain and rebase", string.Concat(responses.Where(r => r.Type == ExecutorResponseType.Text).Select(r => r.Content)));
        Assert.Contains(responses, r => r.Type == ExecutorResponseType.SteerOutcome && r.Steer!.SteerId == "steer-1" && r.Steer.Outcome == SteerOutcome.Consumed);
        Assert.Equal(SteerDeliveryResult.NotRunning, await grain.SteerAsync("steer-2", "too late"));
    }

    [Fact]
    public async Task Pi_run_whose_cli_cannot_start_fails_and_a_cancelled_run_ends_without_a_reply()
    {
        var (missing, _) = NewGrain(Path.Combine(Path.GetTempPath(), "no-such-pi-" + Guid.NewGuid().ToString("N")));
        var failed = new List<PiResponse>();
        // The missing executable fails at start, before any response, so failed stays empty and
        // the exception is kept for the checks at the end.
        var error = await Record.ExceptionAsync(async () =>
        {
            await foreach (var response in missing.ExecuteCommandStreamAsync("hello"))
            {
                failed.Add(response);
            }
        });

        var (grain, _) = NewGrain(PiStub());
        var settings = new Dictionary<string, string> { ["interactiveUserInput"] = "true" };
        var cancelled = new List<PiResponse>();
        var cancellation = await Record.ExceptionAsync(async () =>
        {
            await foreach (var response in grain.ExecuteCommandStreamAsync("ask: Which branch?", requestSettings: settings))
            {
                cancelled.Add(response);
                // Cancelling on the first response ends the enumeration with an
                // OperationCanceledException or a subtype of it, and no text or completion has
                // been collected by then.
                await grain.CancelAsync();
            }
        });

        // The grain hands the start failure on to its caller (the session grain) unchanged.
        Assert.IsType<System.ComponentModel.Win32Exception>(error);
        Assert.Empty(failed);
        Assert.IsAssignableFrom<OperationCanceledException>(cancellation);
        Assert.DoesNotContain(cancelled, r => r.Type is ExecutorResponseType.Text or ExecutorResponseType.Completion);
    }
}
