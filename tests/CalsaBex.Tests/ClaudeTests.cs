/*
 * Drives the agent CLI providers and the ACP plumbing against scripts found under
 * stubs/agent-clis, then checks the messages, usage, session ids and errors each layer reports.
 * The low-level providers are run directly and their CliMessage streams are collected under a
 * timeout. The higher-level AI providers wrap those and are checked through ExecuteAsync and
 * StreamAsync, with one CessionId reused across turns. Module tests build the helper module's
 * services from in-memory configuration, and prompt tests load the repository's shipped prompt
 * resources. Several prompts end in a bracketed usage tag whose input and output numbers are
 * expected back as token counts.
 */
using System.Text;
using CalsaBex.Models;
using System.Text.Json;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.Messaging;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.ClaudeHelper.Types;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Core.Transport;
using TallaTia.Libs.Providers.ClaudeCode;
using Microsoft.Extensions.DependencyInjection;
using TallaTia.Libs.Providers;
using TallaTia.Libs.Providers.Kiro;
using TallaTia.Libs.Providers.QoderCli;
using TallaTia.Libs.Providers.Dsh;
using TallaTia.Libs.Providers.Pi;
using TallaTia.Libs.Providers.Copilot;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Volo.Abp;
using Volo.Abp.Modularity;
using Xunit;

namespace CalsaBex.Tests;

public class ClaudeTests
{
    /// <summary>
    /// Resolved once, on first use of the class; if the directory is missing, the type's
    /// initialization fails and so does every test here that touches it.
    /// </summary>
    private static readonly string StubDirectory = FindStubDirectory();

    private static string FindStubDirectory() => FindRepositoryPath("stubs", "agent-clis");

    /// <summary>
    /// Walks up from the test output directory and returns the first ancestor that contains the
    /// relative path, for example going from bin/Debug up to the repository root that holds
    /// stubs/agent-clis.
    /// </summary>
    private static string FindRepositoryPath(params string[] parts)
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            // The collection expression puts the ancestor in front of the parts, so Path.Combine
            // gets a single array.
            var candidate = Path.Combine([directory.FullName, .. parts]);
            if (Directory.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new DirectoryNotFoundException($"{Path.Combine(parts)} not found above the test output.");
    }

    internal static string Stub(string name) => Path.Combine(StubDirectory, name);

    private static async Task<List<CliMessage>> CollectAsync(IAsyncEnumerable<CliMessage> messages)
    {
        // A hung stream ends with an OperationCanceledException after 30 seconds instead of
        // blocking the test run.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var collected = new List<CliMessage>();
        await foreach (var message in messages.WithCancellation(timeout.Token))
        {
            collected.Add(message);
        }

        return collected;
    }

    [Fact]
    public async Task Claude_run_streams_assistant_and_result_with_the_requested_usage()
    {
        await using var provider = new ClaudeCodeProvider();
        var messages = await CollectAsync(provider.ExecuteAsync(
            new ClaudeCodeOptions { ExecutablePath = Stub("claude"), Model = "sonnet" },
            "hello claude [usage input=7 output=3]"));

        // The expected order is a system message first, an assistant message second and a result
        // message last; the result's session id must match the one the system message announced.
        var parsed = messages.Select(MessageParser.ParseMessage).ToList();
        var system = Assert.IsType<SystemMessage>(parsed[0]);
        Assert.Equal("sonnet", system.Model);
        var assistant = Assert.IsType<AssistantMessage>(parsed[1]);
        Assert.Equal("hello claude [usage input=7 output=3]", Assert.IsType<TextContent>(assistant.Message!.Content[0]).Text);
        Assert.Equal(7, assistant.Message.Usage!.InputTokens);
        var result = Assert.IsType<ResultMessage>(parsed[^1]);
        Assert.False(result.IsError);
        Assert.Equal(system.SessionId, result.SessionId);
        // Result usage is a raw JSON dictionary, so the output count is compared as text.
        Assert.Equal("3", result.Usage!["output_tokens"].ToString());
    }

    [Fact]
    public async Task Claude_steering_message_is_delivered_and_accepted_within_the_run()
    {
        var steering = new ClaudeRunSteering();
        var outcomes = new List<ClaudeSteerOutcomeEventArgs>();
        steering.OutcomeObserved += (_, args) => outcomes.Add(args);
        // Steering before any run has started is reported as NotRunning and raises no outcome
        // event.
        Assert.Equal(ClaudeSteerResult.NotRunning, await steering.SteerAsync("early", "too soon"));

        await using var provider = new ClaudeCodeProvider();
        var results = new List<string?>();
        await foreach (var message in provider.ExecuteAsync(new ClaudeCodeOptions { ExecutablePath = Stub("claude"), Steering = steering }, "first"))
        {
            if (message.Type == "system")
            {
                // Steering once the system message has arrived must be delivered into the same
                // run; the run then yields two results, "first" and "second", and exactly one
                // Accepted outcome for id s1.
                Assert.Equal(ClaudeSteerResult.Delivered, await steering.SteerAsync("s1", "second"));
            }

            if (MessageParser.ParseMessage(message) is ResultMessage result)
            {
                results.Add(result.Result);
            }
        }

        Assert.Equal(["first", "second"], results);
        var outcome = Assert.Single(outcomes);
        Assert.Equal(("s1", ClaudeSteerOutcome.Accepted), (outcome.SteerId, outcome.Outcome));
    }

    [Fact]
    public async Task Claude_question_goes_to_the_user_input_handler_and_its_answer_back()
    {
        ClaudeUserInputRequest? asked = null;
        await using var provider = new ClaudeCodeProvider();
        var messages = await CollectAsync(provider.ExecuteAsync(
            new ClaudeCodeOptions
            {
                ExecutablePath = Stub("claude"),
                UserInputHandler = (request, _) =>
                {
                    asked = request;
                    return Task.FromResult(new ClaudeUserInputResponse(new Dictionary<string, IReadOnlyList<string>>
                    {
                        [request.Questions[0].Question] = ["blue"],
                    }));
                },
            },
            "ask: Which colour?"));

        Assert.Equal("Which colour?", asked!.Questions.Single().Question);
        Assert.Equal("blue", Assert.IsType<ResultMessage>(MessageParser.ParseMessage(messages[^1])).Result);
    }

    [Fact]
    public async Task Kiro_acp_run_streams_text_and_completes_with_usage()
    {
        await using var provider = new KiroProvider();
        var messages = await CollectAsync(provider.ExecuteAsync(
            new KiroOptions { ExecutablePath = Stub("kiro-cli"), Model = "claude-sonnet-4" },
            "plan the change [usage input=11 output=5]"));

        // The ACP run opens with session.started and closes with terminal.completed for the same
        // session, giving stop reason end_turn and the tagged input count of 11.
        Assert.Equal("session.started", messages[0].Type);
        var sessionId = messages[0].Content.GetProperty("session_id").GetString();
        Assert.Equal("plan the change [usage input=11 output=5]", messages.Last(m => m.Type == "assistant").Content.GetProperty("text").GetString());
        var completed = messages[^1];
        Assert.Equal("terminal.completed", completed.Type);
        Assert.Equal(sessionId, completed.Content.GetProperty("session_id").GetString());
        Assert.Equal("end_turn", completed.Content.GetProperty("stop_reason").GetString());
        Assert.Equal(11, completed.Content.GetProperty("usage").GetProperty("inputTokens").GetInt32());
    }

    [Fact]
    public async Task Kiro_resumes_a_known_session_and_serves_file_reads()
    {
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "line one\nline two");
        try
        {
            await using var provider = new KiroProvider();
            var messages = await CollectAsync(provider.ExecuteAsync(
                new KiroOptions { ExecutablePath = Stub("kiro-cli"), SessionId = "sess_known" },
                $"read: {file}"));

            Assert.Equal(("session.resumed", "sess_known"), (messages[0].Type, messages[0].Content.GetProperty("session_id").GetString()));
            Assert.Contains(messages, m => m.Type == "tool_call_update" && m.Content.GetProperty("status").GetString() == "completed");
            Assert.EndsWith("line one\nline two", messages.Last(m => m.Type == "assistant").Content.GetProperty("text").GetString());
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task Registered_qodercli_provider_runs_a_prompt_through_its_acp_stand_in()
    {
        // The provider is resolved from the library's DI registration rather than constructed by
        // hand, so this also checks that AddTallaTiaLibs registers it.
        await using var services = new ServiceCollection().AddTallaTiaLibs().BuildServiceProvider();
        var provider = services.GetRequiredService<ICliProvider<QoderCliOptions>>();

        var messages = await CollectAsync(provider.ExecuteAsync(new QoderCliOptions { ExecutablePath = Stub("qodercli") }, "review it"));

        Assert.Equal("review it", messages.Last(m => m.Type == "assistant").Content.GetProperty("text").GetString());
        Assert.Equal("terminal.completed", messages[^1].Type);
    }

    [Fact]
    public async Task Acp_tool_that_cannot_start_ends_the_run_with_an_error_message()
    {
        await using var provider = new KiroProvider();
        // A missing executable must not throw; the stream yields exactly one "error" message with
        // non-blank text.
        var messages = await CollectAsync(provider.ExecuteAsync(
            new KiroOptions { ExecutablePath = Path.Combine(StubDirectory, "missing-tool") },
            "hello"));

        var error = Assert.Single(messages);
        Assert.Equal("error", error.Type);
        Assert.False(string.IsNullOrWhiteSpace(error.Content.GetProperty("error").GetString()));
        // PingAsync reports failure for the missing executable and success for the existing one.
        Assert.False((await new KiroProvider(executablePath: Path.Combine(StubDirectory, "missing-tool")).PingAsync()).Success);
        Assert.True((await new KiroProvider(executablePath: Stub("kiro-cli")).PingAsync()).Success);
    }

    [Fact]
    public void Acp_session_updates_read_known_kinds_and_keep_unknown_ones()
    {
        // The sessionUpdate discriminator comes after the other properties, so deserialization
        // must not rely on it being first; "switch_mode" and "in_progress" map to their enum
        // members.
        var toolCall = JsonSerializer.Deserialize<SessionNotification>(
            """{"update":{"title":"Switch","kind":"switch_mode","status":"in_progress","toolCallId":"t1","sessionUpdate":"tool_call"},"sessionId":"s"}""")!;
        var update = Assert.IsType<ToolCallSessionUpdate>(toolCall.Update);
        Assert.Equal((ToolKind.SwitchMode, ToolCallStatus.InProgress), (update.Kind, update.Status));

        // An update kind with no dedicated type is kept as the base SessionUpdate, with its raw
        // kind in UpdateType.
        var plan = JsonSerializer.Deserialize<SessionNotification>("""{"sessionId":"s","update":{"sessionUpdate":"plan","entries":[]}}""")!;
        Assert.Equal(typeof(SessionUpdate), plan.Update.GetType());
        Assert.Equal("plan", plan.Update.UpdateType);

        // Only the first content block is checked; it must become a TextContentBlock, while
        // "max_tokens" maps to StopReason.MaxTokens.
        var prompt = JsonSerializer.Deserialize<PromptResponse>("""{"stopReason":"max_tokens","content":[{"type":"text","text":"a"},{"type":"audio"}]}""")!;
        Assert.Equal(StopReason.MaxTokens, prompt.StopReason);
        Assert.IsType<CalsaBex.ClaudeHelper.AcpImp.TextContentBlock>(prompt.Content[0]);
    }

    [Fact]
    public void Shipped_prompts_load_for_every_scenario_and_render_with_their_parameters()
    {
        var root = FindRepositoryPath("src", "CalsaBex", "ClaudeHelper", "Resources", "Prompts");
        var loader = new FilePromptLoaderV2(
            NullLogger<FilePromptLoaderV2>.Instance,
            NullLoggerFactory.Instance,
            Options.Create(new PromptOptions { RootPath = root }),
            new HostingEnvironment { ContentRootPath = root });

        Assert.True(loader.ValidateAllScenarios().IsValid);
        // No fr-FR prompt is expected to exist, so the loader must fall back to en-US.
        var prompt = loader.GetPrompt(PromptScenario.AutoComposeCommit, "fr-FR")!;
        Assert.Equal("en-US", prompt.Metadata.Locale);
        // Supplying only fileChanges is expected to be incomplete; the fill below also passes
        // projectPath, and both values must appear in the text.
        Assert.False(prompt.ValidateCompleteness(["fileChanges"]).IsValid);
        var text = prompt.FillTemplate(new Dictionary<string, object> { ["fileChanges"] = "M src/a.cs", ["projectPath"] = "/repo" });
        Assert.Contains("/repo", text);
        Assert.Contains("M src/a.cs", text);
    }

    [Fact]
    public async Task Acp_session_manager_opens_an_agent_session_and_streams_the_turn()
    {
        var platform = new PlatformConfigurationOptions
        {
            KiroCli = new KiroCliPlatformConfiguration { ExecutablePath = Stub("kiro-cli"), Arguments = "acp", StartupTimeoutMs = 200 },
        };
        var resolver = new AcpPlatformConfigurationResolver(Options.Create(platform), NullLogger<AcpPlatformConfigurationResolver>.Instance);
        await using var manager = new ACPSessionManager(resolver, Options.Create(new ACPSessionManagerOptions()), NullLoggerFactory.Instance);

        // "kiro-cli" is resolved through the platform configuration given to the resolver, so the
        // stub path and the "acp" arguments come from there.
        var session = await manager.CreateSessionAsync("kiro-cli", Path.GetTempPath());
        var response = await session.SendPromptAsync("hello");

        Assert.Equal(StopReason.EndTurn, response.StopReason);
        // Updates are dispatched apart from the prompt's answer, so they are read until the text
        // has come (a missing one ends the test by the timeout).
        var mapper = new AcpToAIResponseMapper();
        var text = new StringBuilder();
        var completed = false;
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await foreach (var notification in session.ReceiveUpdatesAsync(timeout.Token))
        {
            // The flag is OR-ed so it stays true once any notification marks the prompt complete.
            completed |= mapper.IsPromptComplete(notification);
            if (mapper.TryConvertToStreamingChunk(notification, out var chunk) && chunk!.Type == StreamingChunkType.ContentDelta)
            {
                text.Append(chunk.Content);
            }

            // Stop only when completion has been seen and the streamed deltas add up to the echoed
            // "hello"; otherwise the loop runs until the 20-second timeout cancels it.
            if (completed && text.ToString() == "hello")
            {
                break;
            }
        }

        // The manager tracks the session by id until it is terminated, after which no session
        // remains active.
        Assert.Same(session, manager.GetSession(session.SessionId));
        Assert.True(await manager.TerminateSessionAsync(session.SessionId));
        Assert.Equal(0, manager.ActiveSessionCount);
    }

    [Fact]
    public async Task Claude_provider_streams_the_answer_and_resumes_the_cession_session()
    {
        var cessionId = CessionId.New();
        // The CLI provider wraps a ClaudeCodeProvider and takes the executable path from its
        // ProviderConfiguration.
        await using var provider = new ClaudeCodeCliProvider(
            NullLogger<ClaudeCodeCliProvider>.Instance,
            Options.Create(new ProviderConfiguration { Type = AIProviderType.ClaudeCodeCli, ExecutablePath = Stub("claude") }),
            new ClaudeCodeProvider());

        // Both turns share one CessionId; across the second turn's streamed chunks, exactly one
        // distinct provider session id is expected.
        var first = await provider.ExecuteAsync(new AIRequest { Prompt = "first turn [usage input=4 output=2]", CessionId = cessionId });
        var chunks = new List<AIStreamingChunk>();
        await foreach (var chunk in provider.StreamAsync(new AIRequest { Prompt = "second turn", CessionId = cessionId }))
        {
            chunks.Add(chunk);
        }

        Assert.Equal("first turn [usage input=4 output=2]", first.Content);
        // The usage tag of input 4 and output 2 is expected as prompt and completion tokens.
        Assert.Equal((4, 2), (first.Usage!.PromptTokens, first.Usage.CompletionTokens));
        var sessionIds = chunks.Select(chunk => chunk.ProviderSessionId).Where(id => id is not null).Distinct().ToList();
        Assert.Single(sessionIds);
        Assert.Equal("second turn", chunks.Last(chunk => chunk.IsComplete).Content);
    }

    [Fact]
    public async Task Kiro_provider_turns_the_acp_run_into_content_and_a_completion()
    {
        var provider = new KiroCliProvider(
            NullLogger<KiroCliProvider>.Instance,
            Options.Create(new ProviderConfiguration { Type = AIProviderType.KiroCli, ExecutablePath = Stub("kiro-cli") }),
            Options.Create(new PlatformConfigurationOptions()),
            new KiroProvider());

        var response = await provider.ExecuteAsync(new AIRequest { Prompt = "ship it", CessionId = CessionId.New() });

        // An ACP run that ends normally maps to FinishReason.Stop, with the echoed prompt at the
        // end of the content.
        Assert.Equal(FinishReason.Stop, response.FinishReason);
        Assert.EndsWith("ship it", response.Content);
    }

    [Fact]
    public async Task Hermes_provider_opens_its_acp_session_and_returns_the_merged_answer()
    {
        // The executable path and startup timeout come from the platform configuration, not from
        // the ProviderConfiguration, which sets only the type.
        var provider = new HermesCliProvider(
            NullLogger<HermesCliProvider>.Instance,
            NullLoggerFactory.Instance,
            Options.Create(new ProviderConfiguration { Type = AIProviderType.HermesCli }),
            Options.Create(new PlatformConfigurationOptions
            {
                HermesCli = new HermesPlatformConfiguration { ExecutablePath = Stub("hermes"), StartupTimeoutMs = 200 },
            }));

        var response = await provider.ExecuteAsync(new AIRequest { Prompt = "hermes says hi", CessionId = CessionId.New() });

        Assert.Equal(FinishReason.Stop, response.FinishReason);
        Assert.Equal("hermes says hi", response.Content);
    }

    /// <summary>
    /// Builds the module's registrations on a bare collection with logging, in-memory configuration
    /// and a hosting environment rooted at the test output.
    /// </summary>
    private static ServiceProvider BuildClaudeHelperServices(Dictionary<string, string?> settings)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        services.AddSingleton<IHostEnvironment>(new HostingEnvironment { ContentRootPath = AppContext.BaseDirectory });
        new PCodeClaudeHelperModule().ConfigureServices(new ServiceConfigurationContext(services));
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Module_start_reloads_prompts_and_ends_the_cli_processes_a_previous_host_left()
    {
        var stateFile = Path.Combine(Path.GetTempPath(), $"owned-{Guid.NewGuid():N}.json");
        // A real process recorded in the state file with its id, UTC start time and name; module
        // start is expected to end it within five seconds and leave the state file empty.
        using var orphan = System.Diagnostics.Process.Start("sleep", "60");
        await CliOwnedProcessStateFile.WriteAsync(
            stateFile,
            [new CliOwnedProcessRecord(orphan.Id, orphan.StartTime.ToUniversalTime(), "sleep", null)],
            CancellationToken.None);
        await using var services = BuildClaudeHelperServices(new()
        {
            ["AI:CliProcessOwnership:StateFilePath"] = stateFile,
            ["Prompts:RootPath"] = FindRepositoryPath("src", "CalsaBex", "ClaudeHelper", "Resources", "Prompts"),
        });

        // Module start is called directly on the built provider, with no application host around
        // it.
        await new PCodeClaudeHelperModule().OnApplicationInitializationAsync(new ApplicationInitializationContext(services));

        Assert.True(orphan.WaitForExit(5000));
        Assert.Empty(await CliOwnedProcessStateFile.ReadAsync(stateFile, CancellationToken.None));
        // Prompts are expected to load from the configured Prompts:RootPath during the same start.
        Assert.NotNull(services.GetRequiredService<IPromptLoader>().GetPrompt(PromptScenario.AutoComposeCommit, "en-US"));
        File.Delete(stateFile);
    }

    [Fact]
    public async Task Factory_of_the_module_runs_a_copilot_hero_through_its_acp_stand_in()
    {
        await using var services = BuildClaudeHelperServices(new());
        var factory = services.GetRequiredService<IAIProviderFactory>();

        // The factory is expected to return a CopilotAIProvider for this type; the tagged usage
        // comes back as 9 prompt and 4 completion tokens.
        var provider = await factory.GetProviderAsync(
            AIProviderType.GitHubCopilot,
            new ProviderConfiguration { ExecutablePath = Stub("copilot"), Model = "gpt-5" });
        var response = await provider.ExecuteAsync(new AIRequest { Prompt = "fix the build [usage input=9 output=4]", CessionId = CessionId.New() });

        Assert.IsType<CopilotAIProvider>(provider);
        Assert.Equal("fix the build [usage input=9 output=4]", response.Content);
        Assert.Equal((9, 4), (response.Usage!.PromptTokens, response.Usage.CompletionTokens));
    }

    [Fact]
    public async Task Factory_gives_each_api_key_its_own_provider_instance()
    {
        await using var services = BuildClaudeHelperServices(new());
        var factory = services.GetRequiredService<IAIProviderFactory>();

        // Same type and executable but different API keys must give separate provider instances.
        var first = await factory.GetProviderAsync(AIProviderType.GitHubCopilot, new ProviderConfiguration { ExecutablePath = Stub("copilot"), ApiKey = "key-one" });
        var second = await factory.GetProviderAsync(AIProviderType.GitHubCopilot, new ProviderConfiguration { ExecutablePath = Stub("copilot"), ApiKey = "key-two" });

        Assert.NotSame(first, second);
    }

    [Fact]
    public async Task Acp_transport_reads_the_tool_output_while_the_tool_writes_much_to_stderr()
    {
        // The shell writes 100000 lines to stderr before "{}" on stdout, then cat keeps the
        // process alive; a full stderr pipe would block the child before "{}", so the message
        // arrives only if stderr is drained while stdout is read.
        await using var transport = new StdioAcpTransport("sh", "-c \"yes 'warning: slow disk' | head -n 100000 >&2; echo {}; cat\"", null, TimeSpan.FromMilliseconds(200));
        await transport.ConnectAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        Assert.Equal("{}", await transport.ReceiveMessagesAsync(timeout.Token).FirstAsync(timeout.Token));
    }

    [Fact]
    public async Task Pi_provider_asks_the_user_through_the_handler_and_resumes_its_session()
    {
        await using var provider = new PiCliProvider(
            NullLogger<PiCliProvider>.Instance,
            Options.Create(new ProviderConfiguration { Type = AIProviderType.PiCli, ExecutablePath = Stub("pi") }),
            new PiProvider());
        var cessionId = CessionId.New();

        // The handler answers "main" to the prompt's question, and the expected content is the
        // question line followed by that answer.
        var first = await provider.ExecuteAsync(new AIRequest
        {
            Prompt = "ask: Which branch?",
            CessionId = cessionId,
            UserInputHandler = (question, _) => Task.FromResult<AIUserQuestionResponse?>(new AIUserQuestionResponse(
                new Dictionary<string, IReadOnlyList<string>> { [question.Questions[0].Question] = ["main"] })),
        });
        var sessionIds = new List<string?>();
        await foreach (var chunk in provider.StreamAsync(new AIRequest { Prompt = "again [usage input=5 output=1]", CessionId = cessionId }))
        {
            sessionIds.Add(chunk.ProviderSessionId);
        }

        Assert.Equal("ask: Which branch?\nmain", first.Content);
        Assert.Single(sessionIds.Where(id => id is not null).Distinct());
    }

    [Fact]
    public async Task Copilot_fusion_tier_above_the_host_ceiling_is_refused_and_dsh_image_input_follows_the_agent()
    {
        // Each provider carries its own fusionTier setting under a host ceiling of High.
        CopilotAIProvider Copilot(string tier) => new(
            NullLogger<CopilotAIProvider>.Instance,
            Options.Create(new ProviderConfiguration { Type = AIProviderType.GitHubCopilot, Settings = { ["fusionTier"] = tier } }),
            new CopilotProvider(),
            Options.Create(new CopilotOptions { FusionTier = CopilotFusionTier.High }));
        var request = new AIRequest { Prompt = "x", HeroId = "h1", CessionId = null };

        // "max" is above the ceiling and throws; "standard" and the unrecognised "bogus" both pass
        // without error.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Copilot("max").EnsureFusionRequestCanBeQueuedAsync(request, "send message"));
        await Copilot("standard").EnsureFusionRequestCanBeQueuedAsync(request, "send message");
        await Copilot("bogus").EnsureFusionRequestCanBeQueuedAsync(request, "send message");

        var dsh = new DshProvider();
        var platform = Options.Create(new PlatformConfigurationOptions
        {
            DshCli = new DshCliPlatformConfiguration { ImageBlindModels = ["blind-1"], ImageProbeCacheSeconds = 60 },
        });
        // With the script and model m1, the probe reports image input as Unsupported.
        var resolver = new DshImageInputResolver(dsh.ProbeImageInputAsync, platform, TimeProvider.System);
        Assert.Equal(DshImageInputStatus.Unsupported, (await resolver.ResolveAsync(new DshOptions { ExecutablePath = Stub("dsh"), Model = "m1" })).Status);
        // A fresh resolver so no cached answer applies; a probe that cannot start the tool gives
        // Unknown.
        var missing = await new DshImageInputResolver(dsh.ProbeImageInputAsync, platform, TimeProvider.System)
            .ResolveAsync(new DshOptions { ExecutablePath = Path.Combine(StubDirectory, "missing-tool"), Model = "m1" });
        Assert.Equal(DshImageInputStatus.Unknown, missing.Status);
        // The probe throws if it is ever called, yet "BLIND-1" still resolves to Unsupported,
        // because the blind-model list matches without regard to case and answers before any
        // probe.
        var blind = new DshImageInputResolver((_, _) => throw new InvalidOperationException("not probed"), platform, TimeProvider.System);
        Assert.Equal(DshImageInputStatus.Unsupported, (await blind.ResolveAsync(new DshOptions { ExecutablePath = "dsh", Model = "BLIND-1" })).Status);
    }
}
