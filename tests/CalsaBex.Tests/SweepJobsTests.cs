/*
 * Builds the classes the host joins by hand and checks each one: the gRPC message mapper, the
 * Claude Code CLI provider run against a stub executable, and the session background image
 * services. The mapper tests turn REST DTOs into gRPC responses and read the wire fields back. The
 * provider test runs twice, and the second run resumes the session the first run reported. The
 * background test lists images for a user who has none, using a fresh temporary data directory.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.HttpApi;
using CalsaBex.Models;
using CalsaBex.Web.GrpcServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;
using Claude = CalsaBex.ClaudeHelper.Types;
using Config = CalsaBex.HttpApi.GrpcContracts.Config.V1;
using Platform = CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using Project = CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Session = CalsaBex.HttpApi.GrpcContracts.Session.V1;

namespace CalsaBex.Tests;

/// <summary>Jobs of the started host that the runtime sweep found broken, through the classes the host joins.</summary>
public class SweepJobsTests
{
    /// <summary>The gRPC mapper with the REST options as the host registers them.</summary>
    private static GrpcMessageMapper HostMapper()
    {
        // AddPCodeHttpApiControllers registers the REST JsonOptions, so the mapper serializes with
        // the same settings as the host.
        var services = new ServiceCollection();
        services.AddPCodeHttpApiControllers();
        return new GrpcMessageMapper(services.BuildServiceProvider().GetRequiredService<IOptions<JsonOptions>>());
    }

    /// <summary>
    /// Each call makes a new temporary folder and points DataDir at its "data" subfolder, so no
    /// test shares files with another.
    /// </summary>
    private static IConfiguration DataDir() => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(Directory.CreateTempSubdirectory("sweep").FullName, "data") })
        .Build();

    [Fact]
    public void Opened_chat_session_goes_out_with_its_type_and_status_by_name()
    {
        // The DTO carries enum values, and the gRPC response fields are strings.
        var session = HostMapper().ToResponse<Session.OpenChatSessionResponse>(new SessionResponseDto
        {
            SessionId = SessionId.New(Guid.NewGuid()),
            ProjectId = ProjectId.From(Guid.NewGuid()),
            Title = "chat",
            Type = SessionType.Chat,
            Status = SessionStatus.Init,
            ChatExecutorType = AIProviderType.ClaudeCodeCli
        }).Result;

        // Enums must arrive as their member names, not as numbers.
        Assert.Equal(("Chat", "Init", "ClaudeCodeCli"), (session.Type, session.Status, session.ChatExecutorType));
    }

    [Fact]
    public void Settings_and_lists_reach_the_wire_with_their_nested_entries()
    {
        var mapper = HostMapper();

        // Each DTO below nests a list or an object one or two levels deep, and each assertion
        // reads the deepest value back from the gRPC response.
        var vault = mapper.ToResponse<Project.ListVaultsResponse>(new VaultListResponseDto { Items = [new VaultItemDto { Id = "v", Scope = "project" }] }).Result;
        var git = mapper.ToResponse<Project.GetGitConfigResponse>(new GitConfigDocumentDto
        {
            Profiles = new GitConfigProfilesDto { Items = [new GitConfigProfileDto { Id = "work", Email = "a@b.c" }] },
            AiCommit = new GitConfigAiCommitDto { DefaultCoAuthoredBy = new GitConfigCoAuthoredByDto { Mode = "hero" } }
        }).Result;
        var planning = mapper.ToResponse<Config.GetPlanningDirectionDefaultsResponse>(new ProposalPlanningDirectionDefaultsDto
        {
            AgentClis = [new ProposalPlanningDirectionAgentCliDefaultsDto { AgentCli = "ClaudeCodeCli", EnabledDirections = ["flowchart"] }]
        }).Result;
        var voices = mapper.ToResponse<Platform.GetVoiceReminderCatalogResponse>(new VoiceReminderCatalogDto
        {
            Plugins = [new VoiceReminderPluginPackageDto { PluginId = "bell", VoiceCount = 2 }]
        }).Result;
        var aggregation = mapper.ToResponse<Platform.GetAggregatedDataResponse>(new DataAggregationResponseDto
        {
            Metadata = new AggregationMetadataDto { Timestamp = DateTime.UtcNow, TotalProjects = 1, TotalRepositories = 3 }
        }).Result;

        Assert.Equal("project", Assert.Single(vault.Items).Scope);
        Assert.Equal("a@b.c", Assert.Single(git.Profiles.Items).Email);
        Assert.Equal("hero", git.AiCommit.DefaultCoAuthoredBy.Mode);
        // Two Single calls prove there is exactly one agent CLI entry with exactly one enabled
        // direction.
        Assert.Equal("flowchart", Assert.Single(Assert.Single(planning.AgentClis).EnabledDirections));
        Assert.Equal(2, Assert.Single(voices.Plugins).VoiceCount);
        // Only the counts are compared; the timestamp has to map without error but is not checked.
        Assert.Equal((1, 3), (aggregation.Metadata.TotalProjects, aggregation.Metadata.TotalRepositories));
    }

    [Fact]
    public async Task Claude_code_grain_run_streams_the_reply_with_message_ids_and_resumes_its_session()
    {
        await using var provider = new CalsaBex.ClaudeHelper.AI.Providers.ClaudeCodeCliProvider(
            NullLogger<CalsaBex.ClaudeHelper.AI.Providers.ClaudeCodeCliProvider>.Instance,
            Options.Create(new CalsaBex.ClaudeHelper.AI.Configuration.ProviderConfiguration { Type = AIProviderType.ClaudeCodeCli, ExecutablePath = ClaudeTests.Stub("claude") }),
            new TallaTia.Libs.Providers.ClaudeCode.ClaudeCodeProvider());
        // Each run gets a new session id and its own temporary working directory, and it collects
        // every streamed message in arrival order.
        async Task<List<Claude.IMessage>> Run(string prompt, string? resume)
        {
            var messages = new List<Claude.IMessage>();
            var context = new CalsaBex.ClaudeHelper.AI.ClaudeProviderContext
            {
                CessionId = CessionId.New(), WorkingDirectory = Directory.CreateTempSubdirectory().FullName, ResumeCessionId = resume
            };
            await foreach (var message in provider.ExecuteClaudeStreamAsync(prompt, context))
            {
                // Every streamed item is expected to carry a message, so the null-forgiving
                // operator is used.
                messages.Add(message.Message!);
            }

            return messages;
        }

        // The first run starts a new session. Its system message yields the session id, which the
        // second run passes as the resume id.
        var first = await Run("hello claude", null);
        var started = first.OfType<Claude.SystemMessage>().Single().SessionId;
        var second = await Run("again", started);

        var reply = first.OfType<Claude.AssistantMessage>().Single();
        // The assistant reply must carry a parseable GUID as its message id, and its raw JSON must
        // contain the prompt.
        Assert.True(Guid.TryParse(reply.Uuid, out _));
        Assert.Contains("hello claude", reply.RawJson);
        Assert.False(first.OfType<Claude.ResultMessage>().Single().IsError);
        // Resuming keeps the session: the second run's system message reports the same id the
        // first run started.
        Assert.Equal(started, second.OfType<Claude.SystemMessage>().Single().SessionId);
    }

    [Fact]
    public async Task Background_images_of_a_user_with_none_list_empty_with_the_per_user_limit()
    {
        // Both services get a real data directory and loggers, but null for their second
        // dependency.
        var domain = new SessionBackgroundImageDomainService(DataDir(), null!, NullLogger<SessionBackgroundImageDomainService>.Instance);
        var service = new SessionBackgroundImageAppService(domain, null!, NullLogger<SessionBackgroundImageAppService>.Instance);

        var list = await service.ListAsync("user-1");

        Assert.Empty(list.Images);
        // MaxCount must come from the domain service's per-user limit even when no images exist.
        Assert.Equal(domain.MaxImagesPerUser, list.MaxCount);
    }
}
