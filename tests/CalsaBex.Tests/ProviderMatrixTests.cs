/*
 * Runs one chat turn per agent CLI family on the started host. OpenChatAsync creates an enabled
 * hero, with an optional executable path, then a fresh git folder and project, and opens a chat
 * session bound to that hero. ReplyAsync polls the session's messages until a Result block
 * appears. The prompts carry directives such as "[usage ...]", "read: " and "ask: ", which the
 * tests expect the CLIs on PATH to act on. Each test checks the stored assistant text and result
 * blocks against those directives.
 */
using System.Text.Json;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>
/// A chat turn for each agent CLI family, from the hero to the stored reply, over gRPC-Web on the
/// started host with the stand-in CLIs on PATH.
/// </summary>
[Collection(HostCollection.Name)]
public class ProviderMatrixTests(HostFixture host)
{
    private async Task<(string SessionId, string Folder)> OpenChatAsync(string executorType, string cli, string model, string? executablePath = null)
    {
        if (executorType == "KimiCli")
        {
            // Kimi heroes only take a model that the settings already hold.
            await host.CallAsync<CreateHeroModelResponse>("tallatia.hero.v1.HeroSettingsService/CreateHeroModel", new CreateHeroModelRequest
            {
                Body = new CreateHeroModelDto { Id = model, AgentCliId = cli, Name = model, Family = model, Summary = model, SourceLabel = "tests", DefaultParameters = { ["model"] = model } },
            });
        }

        // The hero name includes the executor type and model, so each theory row creates its own
        // hero.
        var body = new CreateHeroDto { Name = "Matrix " + executorType + " " + model, ExecutorType = executorType, CliEquipmentId = cli, ModelEquipmentId = model, Model = model, IsEnabled = true };
        if (executablePath is not null)
        {
            // provider.executablePath points the hero at a specific binary, which the missing-CLI
            // test uses.
            body.Configuration = new HeroConfigurationDto { AdditionalSettings = { ["provider.executablePath"] = executablePath } };
        }

        var hero = (await host.CallAsync<CreateHeroResponse>("tallatia.hero.v1.HeroService/CreateHero", new CreateHeroRequest { Body = body })).Result;
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "matrix", cli + "-" + Guid.NewGuid().ToString("N")[..6])).FullName;
        // Each chat gets its own freshly initialised repository under the host's home.
        System.Diagnostics.Process.Start("git", ["-C", folder, "init", "-q"])!.WaitForExit();
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = Path.GetFileName(folder), Path = folder } })).Result;
        var chat = (await host.CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession",
            new OpenChatSessionRequest { Body = new CreateChatSessionRequest { Title = "chat", ProjectId = project.Id, HeroId = hero.Id } })).Result;
        return (chat.SessionId, folder);
    }

    /// <summary>Waits for the turn's result and returns the assistant text and the result blocks.</summary>
    private async Task<(string Text, List<JsonElement> Results)> ReplyAsync(string sessionId, Func<IReadOnlyList<MessageResponseDto>, bool>? done = null)
    {
        // The delay comes before each read, giving up to 150 reads over about 30 seconds before
        // the TimeoutException.
        for (var attempt = 0; attempt < 150; attempt++)
        {
            await Task.Delay(200);
            var messages = (await host.CallAsync<GetSessionMessagesResponse>("tallatia.session.v1.SessionMessagingService/GetSessionMessages",
                new GetSessionMessagesRequest { SessionId = sessionId })).Result.Messages;
            // Takes messages of one type, newest first, and turns each into JSON through ToString.
            // Their contentBlocks arrays are flattened into one list; a message without
            // contentBlocks adds nothing.
            List<JsonElement> Blocks(string type) => messages.Where(message => message.Type == type).Reverse()
                .SelectMany(message => JsonDocument.Parse(message.ToString()).RootElement.TryGetProperty("contentBlocks", out var blocks) ? blocks.EnumerateArray() : [])
                .ToList();
            var results = Blocks("Result");
            // The optional predicate lets a caller keep waiting after a result arrives, for
            // example until a ToolResult message exists.
            if (results.Count > 0 && (done is null || done(messages)))
            {
                // Assistant blocks are joined newest message first. A block without text adds
                // null, which Concat treats as empty.
                return (string.Concat(Blocks("Assistant").Select(block => block.TryGetProperty("text", out var part) ? part.GetString() : null)), results);
            }
        }

        throw new TimeoutException($"Session {sessionId} got no result.");
    }

    [Theory]
    [InlineData("ClaudeCodeCli", "claude-code", "claude-sonnet-4", true)]
    [InlineData("CodexCli", "codex", "gpt-5", true)]
    [InlineData("GitHubCopilot", "github-copilot", "gpt-5", true)]
    [InlineData("OpenCodeCli", "opencode", "m1", true)]
    [InlineData("GeminiCli", "gemini", "gemini-2.5-pro", true)]
    [InlineData("KimiCli", "kimi", "kimi-matrix", true)]
    [InlineData("KiroCli", "kiro", "m1", false)]
    [InlineData("QoderCli", "qoder", "auto", false)]
    [InlineData("JunieCli", "junie", "m1", true)]
    [InlineData("HermesCli", "hermes", "m1", true)]
    [InlineData("DeepAgentsCli", "deepagents", "m1", true)]
    [InlineData("CodebuddyCli", "codebuddy", "m1", true)]
    [InlineData("PiCli", "pi", "m1", true)]
    [InlineData("OmpCli", "omp", "m1", true)]
    [InlineData("DshCli", "dsh", "m1", true)]
    public async Task A_posted_message_comes_back_as_the_cli_answer_with_its_token_counts(string executorType, string cli, string model, bool reportsUsage)
    {
        var (sessionId, _) = await OpenChatAsync(executorType, cli, model);
        // The usage directive asks for 7 input and 3 output tokens, which the assertion then
        // expects back.
        var prompt = $"hello from {cli} [usage input=7 output=3]";

        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = prompt, Mode = "Edit" } });
        var (text, results) = await ReplyAsync(sessionId);

        Assert.Equal(prompt, text);
        // Exactly one result block may carry usage. Its value is itself a JSON string, so it is
        // parsed a second time.
        var usage = JsonDocument.Parse(results.Single(block => block.TryGetProperty("usage", out _)).GetProperty("usage").GetString()!).RootElement;
        // Kiro and Qoder report no token counts (their providers end the turn with empty usage).
        Assert.Equal(reportsUsage ? (7, 3) : (0, 0), (usage.GetProperty("input_tokens").GetInt32(), usage.GetProperty("output_tokens").GetInt32()));
    }

    [Theory]
    [InlineData("HermesCli", "hermes")]
    [InlineData("GeminiCli", "gemini")]
    public async Task An_acp_agent_reads_a_file_through_the_client_after_asking_permission(string executorType, string cli)
    {
        var (sessionId, folder) = await OpenChatAsync(executorType, cli, "m-read");
        var file = Path.Combine(folder, "notes.txt");
        File.WriteAllText(file, "notes of " + cli);

        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "read: " + file, Mode = "Edit" } });
        // Waiting for a ToolResult ensures the file read has happened. The expected text is the
        // prompt, a newline, then the file's contents.
        var (text, _) = await ReplyAsync(sessionId, messages => messages.Any(message => message.Type == "ToolResult"));

        Assert.Equal($"read: {file}\nnotes of {cli}", text);
    }

    [Fact]
    public async Task A_question_claude_asks_is_put_to_the_user_and_the_answer_finishes_the_turn()
    {
        var (sessionId, _) = await OpenChatAsync("ClaudeCodeCli", "claude-code", "claude-opus-4");
        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "ask: Which branch?", Mode = "Edit" } });

        MessageResponseDto? asked = null;
        // Up to 100 polls 200 ms apart. The question shows up as a message whose JSON contains
        // "pending".
        for (var attempt = 0; attempt < 100 && asked is null; attempt++)
        {
            await Task.Delay(200);
            asked = (await host.CallAsync<GetSessionMessagesResponse>("tallatia.session.v1.SessionMessagingService/GetSessionMessages",
                new GetSessionMessagesRequest { SessionId = sessionId })).Result.Messages.FirstOrDefault(message => message.ToString().Contains("\"pending\""));
        }
        // The first content block's toolId is sent back as the question id.
        var questionId = JsonDocument.Parse(asked!.ToString()).RootElement.GetProperty("contentBlocks")[0].GetProperty("toolId").GetString();
        var answered = await host.CallAsync<AnswerSessionQuestionResponse>("tallatia.session.v1.SessionMessagingService/AnswerSessionQuestion", new AnswerSessionQuestionRequest
        {
            SessionId = sessionId, MessageId = asked.Id, QuestionId = questionId, Answers = { new MessageUserQuestionAnswerDto { Question = "Which branch?", Values = { "main" } } },
        });
        var (text, _) = await ReplyAsync(sessionId);

        Assert.Equal("delivered", answered.Result.Outcome);
        // The answer "main" ends the final reply text.
        Assert.EndsWith("main", text);
    }

    [Fact]
    public async Task A_hero_whose_cli_cannot_be_started_ends_the_turn_with_an_error_result_naming_it()
    {
        // Nothing creates this folder, so the hero's executable path points at a file that does
        // not exist.
        var missing = Path.Combine(host.Home, "missing-tools", "codex");
        var (sessionId, _) = await OpenChatAsync("CodexCli", "codex", "gpt-5-missing", missing);

        await host.CallAsync<PostSessionMessageResponse>("tallatia.session.v1.SessionMessagingService/PostSessionMessage",
            new PostSessionMessageRequest { SessionId = sessionId, Body = new PostMessageRequest { Content = "anyone there?", Mode = "Edit" } });
        var (text, results) = await ReplyAsync(sessionId);

        // The turn yields no assistant text and exactly one error result, whose text includes the
        // missing path.
        Assert.Empty(text);
        var result = Assert.Single(results);
        Assert.True(result.GetProperty("isError").GetBoolean());
        Assert.Contains(missing, result.GetProperty("result").GetString());
    }
}
