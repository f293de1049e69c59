/*
 * Integration tests that run against the shared host of the HostCollection fixture. They resolve
 * application services from a fresh DI scope per call and reach the web side through the fixture's
 * HTTP client. Heroes created here stay in the shared host, so names get a random suffix and
 * assertions look only at the heroes each test made. The proposal test is asynchronous end to end:
 * it posts a message, then polls the message list until an assistant reply appears. The last test
 * needs no host and calls the stage executor resolver directly.
 */
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>The 021 leftovers: batch avatars from the shipped pack, a proposal reply, the app-side stage resolver.</summary>
[Collection(HostCollection.Name)]
public class AppLeftoversTests(HostFixture host)
{
    /// <summary>
    /// Each call gets its own scope, and the using disposes it, with every scoped service it
    /// created, once the awaited call finishes. Results must therefore be plain data, not live
    /// scoped objects.
    /// </summary>
    private async Task<T> WithAsync<T, TService>(Func<TService, Task<T>> call) where TService : notnull
    {
        using var scope = host.Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>
    /// The first six hex digits of a new Guid keep names unique across tests that share one host.
    /// </summary>
    private Task<HeroDto> CreateHeroAsync(string name) => host.WithAsync(heroes => heroes.CreateAsync(new CreateHeroDto
    {
        Name = name + " " + Guid.NewGuid().ToString("N")[..6],
        ExecutorType = AIProviderType.ClaudeCodeCli,
        CliEquipmentId = "claude-code",
        ModelEquipmentId = "claude-sonnet-4",
        Model = "claude-sonnet-4",
        IsEnabled = true
    }));

    /// <summary>
    /// A seed hero is created first so its ModelEquipmentId gives the batch a model the host
    /// accepts. Every batch makes three heroes.
    /// </summary>
    private async Task<List<HeroDto>> BatchCreateAsync(BatchCreateHeroAvatarStrategy strategy, string? seriesKey = null)
    {
        var seed = await CreateHeroAsync("Seed");
        return await host.WithAsync(heroes => heroes.BatchCreateAsync(new BatchCreateHeroDto
        {
            Count = 3,
            AgentCliId = "claude-code",
            ModelId = seed.ModelEquipmentId,
            AvatarStrategy = strategy,
            AvatarSeriesKey = seriesKey
        }));
    }

    [Fact]
    public async Task A_fixed_series_batch_takes_its_avatars_from_the_shipped_claude_series()
    {
        // With the fixed "claude" series all three heroes get the default avatar id. The HTTP
        // fetch then checks that the shipped pack's asset is served as AVIF.
        var created = await BatchCreateAsync(BatchCreateHeroAvatarStrategy.FixedSeries, "claude");

        Assert.All(created, hero => Assert.Equal(HeroAvatarCatalogRegistry.DefaultAvatarId, hero.Icon));
        using var asset = await host.Http.GetAsync("hero-avatar-plugins/series-claude/assets/claude-01/64.avif");
        Assert.Equal("image/avif", asset.Content.Headers.ContentType?.MediaType);
    }

    [Fact]
    public async Task A_random_batch_larger_than_the_catalog_reuses_its_avatars_for_every_hero()
    {
        // Selectable ids are read before the batch is created. The assertion that there are fewer
        // than three is what forces the random strategy to reuse avatars.
        var selectable = (await host.Services.GetRequiredService<IHeroAvatarCatalogService>().GetSnapshotAsync())
            .Entries.Where(entry => entry.IsSelectable).Select(entry => entry.Id).ToList();

        var created = await BatchCreateAsync(BatchCreateHeroAvatarStrategy.Random);

        Assert.True(selectable.Count < created.Count);
        Assert.All(created, hero => Assert.Contains(hero.Icon, selectable));
    }

    [Fact]
    public async Task A_plain_message_of_a_new_proposal_session_is_answered_by_the_generate_stage_hero()
    {
        // A fresh temporary directory gives the project a real, unique path, and its folder name
        // becomes the project name.
        var repository = Directory.CreateTempSubdirectory("proposal").FullName;
        var project = await WithAsync<ProjectDto, IProjectAppService>(projects =>
            projects.CreateAsync(new CreateProjectDto { Name = Path.GetFileName(repository), Path = repository }));
        var hero = await CreateHeroAsync("Proposer");
        // The same single hero goes on both the fallback emergency roster and the Generate stage
        // roster, so the reply can only come from this hero whichever roster is used.
        await host.WithAsync(heroes => heroes.SaveScenarioRosterAsync(
            HeroScenarioCatalog.FallbackEmergencyTeam, new SaveHeroScenarioRosterDto { HeroIds = [hero.Id.ToString()] }));
        await host.WithAsync(heroes => heroes.SaveScenarioRosterAsync(
            HeroScenarioCatalog.GetStageScriptKey(ProposalStageExecutorKey.Generate), new SaveHeroScenarioRosterDto { HeroIds = [hero.Id.ToString()] }));
        var session = await WithAsync<SessionResponseDto, ISessionCrudAppService>(sessions => sessions.CreateSession(
            new CreateSessionRequest { Title = "Login", Type = "Proposal", ProjectId = project.Id }, null!));
        var sessionId = Guid.Parse(session.SessionId.Value);

        await WithAsync<PostMessageResponseDto, ISessionMessagingAppService>(messaging =>
            messaging.PostMessage(sessionId, new PostMessageRequest { Content = "echo this text", Mode = MessageMode.Edit }));

        // Polls up to 151 times, 200 ms apart, in ascending order. If the last attempt still has
        // no assistant message, the test fails on the null reply.
        for (var attempt = 0; ; attempt++)
        {
            var list = await WithAsync<MessageListResponseDto, ISessionMessagingAppService>(messaging =>
                messaging.GetMessages(sessionId, 1, 50, null!, "asc"));
            var reply = list.Messages.FirstOrDefault(message => message.Type == MessageType.Assistant);
            if (reply is not null || attempt == 150)
            {
                // The reply must be one text block that echoes the posted text, attributed to the
                // rostered hero.
                Assert.Equal("echo this text", Assert.IsType<TextContentBlock>(Assert.Single(reply!.ContentBlocks)).Text);
                Assert.Equal(hero.Id.ToString(), reply.HeroSnapshot?.HeroId);
                break;
            }

            await Task.Delay(200);
        }
    }

    [Fact]
    public void The_proposal_executor_follows_the_stage_of_the_model_statuses_and_a_waiting_session_its_origin()
    {
        // The map keys "Generate" and "execute" differ in case, and the assertions need both to be
        // found.
        SessionResponseDto Proposal(SessionStatus status, SessionStatus? previous = null) => new()
        {
            Type = SessionType.Proposal,
            Status = status,
            PreviousStatus = previous,
            StageExecutorMap = new()
            {
                ["Generate"] = new StageExecutorInfoDto { ProviderType = AIProviderType.ClaudeCodeCli },
                ["execute"] = new StageExecutorInfoDto { ProviderType = AIProviderType.CodexCli },
            },
        };

        // Drafting resolves to the Generate entry (Claude) and ExecutionCompleted to the execute
        // entry (Codex). A waiting session follows its previous status, Reviewing leading to
        // Claude. Without a previous status it falls to Codex, and Deleted yields no executor.
        Assert.Equal(AIProviderType.ClaudeCodeCli, SessionStageExecutorResolver.ResolveScheduledSendExecutorType(Proposal(SessionStatus.Drafting)));
        Assert.Equal(AIProviderType.CodexCli, SessionStageExecutorResolver.ResolveScheduledSendExecutorType(Proposal(SessionStatus.ExecutionCompleted)));
        Assert.Equal(AIProviderType.ClaudeCodeCli, SessionStageExecutorResolver.ResolveScheduledSendExecutorType(
            Proposal(SessionStatus.WaitingForReply, SessionStatus.Reviewing)));
        Assert.Equal(AIProviderType.CodexCli, SessionStageExecutorResolver.ResolveScheduledSendExecutorType(Proposal(SessionStatus.WaitingForReply)));
        Assert.Null(SessionStageExecutorResolver.ResolveScheduledSendExecutorType(Proposal(SessionStatus.Deleted)));
    }
}
