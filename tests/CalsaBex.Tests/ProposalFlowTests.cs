/*
 * Drives proposal sessions through the host's gRPC services and polls until each stage's status
 * appears. CreateProjectWithStageHeroAsync makes a git folder and project and creates one enabled
 * hero. It saves that hero on the fallback emergency team first, then on the generate, execute and
 * archive stage rosters. OpenProposalAsync opens a Proposal session whose complaint is the Bundle
 * JSON, with automatic generation off, so each test starts generation itself. WaitForStatusAsync
 * and WaitForReplyAsync poll every 200 ms for about 30 seconds. Detail decodes the status details
 * carried in a failed call's message, so tests can check the server's error text.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ProjectGrpc = CalsaBex.HttpApi.GrpcContracts.Project.V1;
using SessionGrpc = CalsaBex.HttpApi.GrpcContracts.Session.V1;

namespace CalsaBex.Tests;

/// <summary>A proposal session moved through its stages over gRPC-Web, as the front end moves it, with the claude stand-in as every stage's agent.</summary>
[Collection(HostCollection.Name)]
public class ProposalFlowTests(HostFixture host)
{
    /// <summary>
    /// The optimizedProposalName value, "add-greeting", is what the first test reads back as
    /// ProposalName once the session reaches Drafting. It also matches the changes folder named in
    /// that test's title.
    /// </summary>
    private const string Bundle = """{"optimizedTitle": "Greeting", "optimizedProposalName": "add-greeting", "optimizedDescription": "Greet the user by name.", "optimizedProposalMarkdown": "## Why\nUsers are not greeted."}""";

    [Fact]
    public async Task A_proposal_runs_from_optimization_through_generation_review_and_execution_to_its_archive()
    {
        var (folder, projectId) = await CreateProjectWithStageHeroAsync("flow");
        // The title carries the file the generate stage's agent writes; the complaint carries the bundle the optimization check reads.
        var sessionId = await OpenProposalAsync(projectId, @"write: openspec/changes/add-greeting/proposal.md: ## Why\nUsers are not greeted.");

        // With automatic generation off, the session stops in Drafting after optimization,
        // carrying the name from the bundle.
        Assert.Equal("add-greeting", (await WaitForStatusAsync(sessionId, "Drafting")).ProposalName);
        await CallAsync<SessionGrpc.GenerateProposalResponse>("GenerateProposal", new SessionGrpc.GenerateProposalRequest { SessionId = sessionId, Body = new() { ProposalContentLanguage = "en-US" } });
        var reviewed = await WaitForStatusAsync(sessionId, "Reviewing");
        // Exactly one listed file must be proposal.md; its RelativePath is then used to fetch the
        // content.
        var listed = Assert.Single(reviewed.OpenSpecFiles.Files, file => file.FileName == "proposal.md");
        var proposal = (await host.CallAsync<SessionGrpc.GetSessionOpenSpecFileResponse>("tallatia.session.v1.SessionWorkspaceService/GetSessionOpenSpecFile",
            new SessionGrpc.GetSessionOpenSpecFileRequest { SessionId = sessionId, RelativePath = listed.RelativePath })).Result;
        // The title holds a literal backslash-n, because it is a verbatim string. The expected
        // content has a real line break there plus a trailing newline.
        Assert.Equal((true, "## Why\nUsers are not greeted.\n"), (listed.Exists, proposal.Content));
        // Each stage call waits for the previous stage's end status, since the stage calls start
        // only from their own stages.
        await CallAsync<SessionGrpc.ExecuteProposalResponse>("ExecuteProposal", new SessionGrpc.ExecuteProposalRequest { SessionId = sessionId, Body = new() });
        await WaitForStatusAsync(sessionId, "ExecutionCompleted");
        await CallAsync<SessionGrpc.ArchiveSessionResponse>("ArchiveSession", new SessionGrpc.ArchiveSessionRequest { SessionId = sessionId, Body = new() });
        await WaitForStatusAsync(sessionId, "Archived");
    }

    [Fact]
    public async Task Stage_calls_start_only_from_their_stages_an_annotation_keeps_the_review_and_an_executed_proposal_completes()
    {
        var (_, projectId) = await CreateProjectWithStageHeroAsync("review");
        // The title "Greeting" carries no write instruction, unlike the first test's title.
        var sessionId = await OpenProposalAsync(projectId, "Greeting");
        await WaitForStatusAsync(sessionId, "Drafting");

        // Executing from Drafting is refused. The error detail is checked at the end for "Current
        // state: Drafting".
        var early = await Assert.ThrowsAsync<GrpcCallException>(() => CallAsync<SessionGrpc.ExecuteProposalResponse>("ExecuteProposal",
            new SessionGrpc.ExecuteProposalRequest { SessionId = sessionId, Body = new() }));
        // Here optimization is called explicitly, with the Bundle as the description, and the
        // session moves to ProposalOptimized.
        await CallAsync<SessionGrpc.OptimizeSessionProposalResponse>("OptimizeSessionProposal",
            new SessionGrpc.OptimizeSessionProposalRequest { SessionId = sessionId, Body = new() { Description = Bundle } });
        await WaitForStatusAsync(sessionId, "ProposalOptimized");
        await CallAsync<SessionGrpc.GenerateProposalResponse>("GenerateProposal", new SessionGrpc.GenerateProposalRequest { SessionId = sessionId, Body = new() { ProposalContentLanguage = "en-US" } });
        // The agent writes no proposal.md here; the generation still ends in review.
        await WaitForStatusAsync(sessionId, "Reviewing");
        // A message in review is an annotation; the agent revises the proposal and the session stays in review.
        using (var scope = host.Services.CreateScope())
        {
            // The message is posted through the app service in a fresh DI scope rather than over
            // gRPC. The scope is disposed once the post returns.
            await scope.ServiceProvider.GetRequiredService<ISessionMessagingAppService>().PostMessage(Guid.Parse(sessionId), new PostMessageRequest { Content = "Name the user." });
        }
        // The reply is matched by an assistant text block that contains the annotation's text.
        await WaitForReplyAsync(sessionId, "Name the user.");
        await WaitForStatusAsync(sessionId, "Reviewing");
        // Optimizing from Reviewing is refused with the code checked at the end.
        var reoptimize = await Assert.ThrowsAsync<GrpcCallException>(() => CallAsync<SessionGrpc.OptimizeSessionProposalResponse>("OptimizeSessionProposal",
            new SessionGrpc.OptimizeSessionProposalRequest { SessionId = sessionId, Body = new() { Description = Bundle } }));

        await CallAsync<SessionGrpc.ExecuteProposalResponse>("ExecuteProposal", new SessionGrpc.ExecuteProposalRequest { SessionId = sessionId, Body = new() });
        await WaitForStatusAsync(sessionId, "ExecutionCompleted");
        // Completing from ExecutionCompleted gives the status "Completed".
        var completed = (await CallAsync<SessionGrpc.CompleteSessionResponse>("CompleteSession", new SessionGrpc.CompleteSessionRequest { SessionId = sessionId })).Result;

        Assert.Equal("Completed", completed.Status);
        Assert.Contains("Current state: Drafting", Detail(early));
        Assert.Contains("PROPOSAL_OPTIMIZE_UNSUPPORTED_STATE", Detail(reoptimize));
    }

    /// <summary>
    /// Up to 150 tries 200 ms apart, about 30 seconds, before the test fails.
    /// </summary>
    private async Task WaitForReplyAsync(string sessionId, string text)
    {
        for (var attempt = 0; attempt < 150; attempt++)
        {
            using var scope = host.Services.CreateScope();
            // Only the messages this single call returns are searched; there is no paging beyond
            // it.
            var list = await scope.ServiceProvider.GetRequiredService<ISessionMessagingAppService>().GetMessages(Guid.Parse(sessionId), 1, 50, null!, "asc");
            if (list.Messages.Any(message => message.Type == MessageType.Assistant && message.ContentBlocks.OfType<TextContentBlock>().Any(block => block.Text.Contains(text))))
            {
                return;
            }
            await Task.Delay(200);
        }
        Assert.Fail($"No reply carried '{text}'.");
    }

    /// <summary>
    /// Pulls the base64 value after grpc-status-details-bin= out of the exception message.
    /// </summary>
    private static string Detail(GrpcCallException exception)
    {
        var value = System.Text.RegularExpressions.Regex.Match(exception.Message, "grpc-status-details-bin=([A-Za-z0-9+/]+)").Groups[1].Value;
        // The value arrives without padding, so '=' is added up to a multiple of four. For
        // example, a length of 10 gives (10 + 3) / 4 * 4 = 12, so two '=' are added. The bytes are
        // decoded as UTF-8 as a whole, which keeps readable strings inside the details findable by
        // Contains.
        return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value.PadRight((value.Length + 3) / 4 * 4, '=')));
    }

    /// <summary>
    /// The user text, with its quotes, '&lt;' and '&amp;', must appear in the prompts exactly as
    /// written, not escaped.
    /// </summary>
    [Fact]
    public async Task The_optimization_and_annotation_prompts_carry_the_user_text_as_written_and_optimization_asks_for_the_bundle_fields()
    {
        var prompts = host.Services.GetRequiredService<IPromptProvider>();
        var prompt = await prompts.GetProposalOptimizationBundlePromptAsync("Greeting", """{"a": "x < y & z"}""", "en-US");
        var annotation = await prompts.GetSessionAnnotationProcessingPromptAsync("s1", "add-greeting", """Say "hello" & <wave>""", "en-US");

        Assert.Contains("""{"a": "x < y & z"}""", prompt);
        Assert.Contains("""Say "hello" & <wave>""", annotation);
        Assert.Contains("optimizedProposalName", prompt);
        Assert.Contains("optimizedDescription", prompt);
    }

    [Fact]
    public async Task Smart_scope_keeps_the_candidate_the_agent_chose_as_editable()
    {
        var (folder, projectId) = await CreateProjectWithStageHeroAsync("scoped");
        // The JSON in the request names two picks, but only "web" is offered as a candidate. The
        // result keeps "web" with its reason and counts "gone" as the one dropped pick.
        var suggested = (await host.CallAsync<SessionGrpc.SuggestScopeSelectionResponse>("tallatia.session.v1.SessionScopeService/SuggestScopeSelection", new SessionGrpc.SuggestScopeSelectionRequest
        {
            RequestText = """Greet the user. {"editable": [{"kind": "repository", "id": "web", "reason": "start page"}, {"kind": "repository", "id": "gone"}], "summary": "the web app"}""",
            ProjectId = projectId,
            Candidates = { new SessionGrpc.ScopeCandidateDto { Kind = "repository", Id = "web", Name = "web", Path = folder, CanEdit = true } }
        })).Result;

        Assert.Equal(("web", "start page"), (Assert.Single(suggested.Editable).Id, suggested.Editable[0].Reason));
        Assert.Equal(("the web app", 1), (suggested.Summary, suggested.DroppedCount));
    }

    private async Task<(string Folder, string ProjectId)> CreateProjectWithStageHeroAsync(string name)
    {
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", name)).FullName;
        using (var git = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("git", "init -q -b main") { WorkingDirectory = folder })!)
        {
            await git.WaitForExitAsync();
        }
        var project = await host.CallAsync<ProjectGrpc.CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new ProjectGrpc.CreateProjectRequest { Body = new ProjectGrpc.CreateProjectDto { Name = name, Path = folder } });
        // A random six-character suffix keeps hero names apart across tests on the shared host.
        var hero = await host.WithAsync(heroes => heroes.CreateAsync(new CreateHeroDto
        {
            Name = "Stage " + Guid.NewGuid().ToString("N")[..6],
            ExecutorType = AIProviderType.ClaudeCodeCli,
            CliEquipmentId = "claude-code",
            ModelEquipmentId = "claude-sonnet-4",
            Model = "claude-sonnet-4",
            IsEnabled = true
        }));
        var stages = new[] { ProposalStageExecutorKey.Generate, ProposalStageExecutorKey.Execute, ProposalStageExecutorKey.Archive };
        // Prepend puts the fallback emergency team first, because stage rosters take heroes only
        // after it has one.
        foreach (var scriptKey in stages.Select(HeroScenarioCatalog.GetStageScriptKey).Prepend(HeroScenarioCatalog.FallbackEmergencyTeam))
        {
            await host.WithAsync(heroes => heroes.SaveScenarioRosterAsync(scriptKey, new SaveHeroScenarioRosterDto { HeroIds = [hero.Id.ToString()] }));
        }
        return (folder, project.Result.Id);
    }

    private async Task<string> OpenProposalAsync(string projectId, string title)
    {
        var opened = await host.CallAsync<SessionGrpc.OpenSessionResponse>("tallatia.session.v1.SessionsService/OpenSession", new SessionGrpc.OpenSessionRequest
        {
            Body = new SessionGrpc.CreateSessionRequest
            {
                Title = title,
                ChiefComplaint = Bundle,
                Type = "Proposal",
                ProjectId = projectId,
                ProposalContentLanguage = "en-US",
                AutoGenerateProposal = false
            }
        });
        return opened.Result.SessionId;
    }

    /// <summary>
    /// Prefixes the proposal service path, so tests pass only the method name.
    /// </summary>
    private Task<T> CallAsync<T>(string method, Google.Protobuf.IMessage request) where T : Google.Protobuf.IMessage<T>, new()
        => host.CallAsync<T>("tallatia.session.v1.SessionProposalService/" + method, request);

    /// <summary>
    /// Keeps each distinct status seen, in order, for the failure message, for example "Init &gt;
    /// Drafting".
    /// </summary>
    private async Task<SessionGrpc.SessionResponseDto> WaitForStatusAsync(string sessionId, string status)
    {
        var seen = new List<string>();
        for (var attempt = 0; ; attempt++)
        {
            var session = (await host.CallAsync<SessionGrpc.GetSessionResponse>("tallatia.session.v1.SessionsService/GetSession",
                new SessionGrpc.GetSessionRequest { SessionId = sessionId })).Result;
            // A status is recorded only when it differs from the last one, so repeated polls
            // collapse into one entry.
            if (seen.LastOrDefault() != session.Status)
            {
                seen.Add(session.Status);
            }
            // It stops on a match or on attempt 150, which is 151 reads and about 30 seconds of
            // delays. The last read asserts, so a timeout fails with the statuses seen.
            if (session.Status == status || attempt == 150)
            {
                Assert.True(session.Status == status, $"waited for {status}, saw {string.Join(" > ", seen)}");
                return session;
            }
            await Task.Delay(200);
        }
    }
}
