using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Options;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Storage;
using CalsaBex.SignalR;
using CalsaBex.SignalR.Hubs;
using CalsaBex.Web;
using CalsaBex.Web.Controllers;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.GrpcServices.Config;
using Wire = CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.HttpApi;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using Orleans.Storage;
using Volo.Abp.Modularity;
using Xunit;
using static CalsaBex.Tests.OmniRouteTests;

namespace CalsaBex.Tests;

public sealed class RegistrationGapsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("registration-gaps").FullName;

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_root, recursive: true);
    }

    private IStandardPhraseConfigurationAppService StandardPhrases()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(_root, "data") })
            .Build();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton<ISystemManagedVaultService>(new SystemManagedVaultService(configuration, new VaultRegistryStore(configuration, TimeProvider.System)));
        // The application module registers both by ABP's conventions.
        services.AddType<StandardPhraseConfigurationStore>();
        services.AddType<StandardPhraseConfigurationAppService>();
        return services.BuildServiceProvider().GetRequiredService<IStandardPhraseConfigurationAppService>();
    }

    private sealed class CallContext : Grpc.Core.ServerCallContext
    {
        protected override string MethodCore => "test";
        protected override string HostCore => "localhost";
        protected override string PeerCore => "test";
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Grpc.Core.Metadata RequestHeadersCore { get; } = [];
        protected override CancellationToken CancellationTokenCore => CancellationToken.None;
        protected override Grpc.Core.Metadata ResponseTrailersCore { get; } = [];
        protected override Grpc.Core.Status StatusCore { get; set; }
        protected override Grpc.Core.WriteOptions? WriteOptionsCore { get; set; }
        protected override Grpc.Core.AuthContext AuthContextCore => new(null, []);
        protected override Grpc.Core.ContextPropagationToken CreatePropagationTokenCore(Grpc.Core.ContextPropagationOptions? options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Grpc.Core.Metadata responseHeaders) => Task.CompletedTask;
    }

    private static StandardPhraseConfigurationDto OneGroup(params string[] phraseIds) => new()
    {
        CustomGroups =
        [
            new StandardPhraseCustomGroupDto
            {
                Id = " review ", Name = "Review", Enabled = true,
                Phrases = phraseIds.Select(id => new StandardPhraseEntryDto { Id = id, DisplayText = "LGTM", SubmittedText = "Looks good to me." }).ToList(),
            },
        ],
    };

    [Fact]
    public async Task Standard_phrases_are_saved_through_the_grpc_service_and_read_back_normalized()
    {
        var service = new StandardPhraseGrpcService(StandardPhrases(), new GrpcMessageMapper(
            new ServiceCollection().AddPCodeHttpApiControllers().Services.BuildServiceProvider().GetRequiredService<IOptions<JsonOptions>>()));
        var body = new Wire.StandardPhraseConfiguration();
        body.CustomGroups.Add(new Wire.StandardPhraseCustomGroupDto
        {
            Id = " review ", Name = "Review", Enabled = true,
            Phrases = { new Wire.StandardPhraseEntryDto { Id = "lgtm", DisplayText = "LGTM", SubmittedText = "Looks good to me." } },
        });

        await service.UpdateStandardPhrases(new Wire.UpdateStandardPhrasesRequest { Body = body }, new CallContext());

        var read = (await service.GetStandardPhrases(new Wire.GetStandardPhrasesRequest(), new CallContext())).Result;
        var group = Assert.Single(read.CustomGroups);
        Assert.Equal("review", group.Id);
        Assert.Equal("Looks good to me.", Assert.Single(group.Phrases).SubmittedText);
        Assert.Equal("custom", Assert.Single(read.Categories).Id);
        Assert.Equal(5, read.PathSources.Count);
    }

    [Fact]
    public async Task Standard_phrases_with_a_repeated_phrase_id_answer_400_with_the_field_and_keep_the_saved_file()
    {
        var controller = new StandardPhraseConfigurationController(StandardPhrases(), NullLogger<StandardPhraseConfigurationController>.Instance);
        await controller.Update(OneGroup("lgtm"), CancellationToken.None);

        var refused = Assert.IsType<BadRequestObjectResult>((await controller.Update(OneGroup("a", "A"), CancellationToken.None)).Result);

        var error = Assert.Single(((StandardPhraseValidationErrorResponseDto)refused.Value!).Errors);
        Assert.Equal("customGroups[0].phrases[1].id", error.Field);
        var read = (StandardPhraseConfigurationDto)((OkObjectResult)(await controller.Get(CancellationToken.None)).Result!).Value!;
        Assert.Equal("lgtm", Assert.Single(Assert.Single(read.CustomGroups).Phrases).Id);
    }

    [Fact]
    public async Task Session_question_answers_outside_a_hub_reach_the_session_grain_through_the_signalr_module_registration()
    {
        var session = new Session(SessionId.New(), ProjectId.New(), SessionCode.From(1), "t", SessionType.Chat);
        var answered = new List<(Guid MessageId, string QuestionId, List<ExecutorUserQuestionAnswer> Answers)>();
        var grain = Fake<ISessionGrain>.Create(("AnswerQuestionAsync", args =>
        {
            answered.Add(((Guid)args[0]!, (string)args[1]!, (List<ExecutorUserQuestionAnswer>)args[2]!));
            return Task.FromResult(new SessionQuestionAnswerResult { Outcome = "accepted", State = "answered" });
        }));
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton(Fake<IGrainFactory>.Create(("GetGrain", args => (string)args[0]! == session.Id.Value ? grain : throw new KeyNotFoundException())));
        services.AddSingleton(Fake<ISessionRepository>.Create(("FindAsync", args => Task.FromResult(args[0] is SessionId id && id == session.Id ? session : null))));
        services.AddSingleton(Fake<IHistoricalMessageFilter>.Create());
        new PCodeSignalRModule().ConfigureServices(new ServiceConfigurationContext(services));
        var subscriptions = services.BuildServiceProvider().GetRequiredService<ISubscriptionDomainService>();
        var messageId = Guid.NewGuid();

        var result = await subscriptions.AnswerSessionQuestionAsync(new AnswerSessionQuestionRequest
        {
            SessionId = session.Id, MessageId = messageId, QuestionId = "q1", RequestId = "r1",
            Answers = [new MessageUserQuestionAnswerDto { Question = "Proceed?", Values = ["yes"] }],
        });

        Assert.Equal(("r1", "accepted"), (result.RequestId, result.Outcome));
        var call = Assert.Single(answered);
        Assert.Equal((messageId, "q1", "yes"), (call.MessageId, call.QuestionId, Assert.Single(Assert.Single(call.Answers).Values)));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => subscriptions.AnswerSessionQuestionAsync(new AnswerSessionQuestionRequest
        {
            SessionId = SessionId.New(), MessageId = messageId, QuestionId = "q1", Answers = [],
        }));
    }

    [Fact]
    public async Task Grain_state_reset_finds_the_default_sqlite_storage_resets_known_grains_and_reports_the_others()
    {
        var reset = new List<GrainId>();
        var resettable = Fake<IResettableGrain>.Create(("ResetStateAsync", _ => Task.CompletedTask));
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton(Fake<IGrainFactory>.Create(("GetGrain", args => { reset.Add((GrainId)args[0]!); return resettable; })));
        // As the Orleans module registers them in the silo.
        services.AddTransient<ISystemResetTarget, GrainStateResetTarget>();
        services.AddSqliteGrainStorage("Default", options =>
        {
            options.ShardRootPath = Path.Combine(_root, "grains");
            options.ShardCount = 2;
        });
        var provider = services.BuildServiceProvider();
        var storage = (SqliteGrainStorage)provider.GetRequiredKeyedService<IGrainStorage>("Default");
        await storage.InitializeDatabaseAsync();
        var session = GrainId.Create("session", "s-1");
        await storage.WriteStateAsync("session", session, new GrainState<string>("state"));
        await storage.WriteStateAsync("scratch-pad", GrainId.Create("scratch", "x"), new GrainState<string>("state"));

        var outcome = await provider.GetRequiredService<ISystemResetTarget>().ResetAsync(CancellationToken.None);

        Assert.Equal(session, Assert.Single(reset));
        Assert.Equal((SystemResetTargetStatus.Skipped, 1), (outcome.Status, outcome.Count));
        Assert.Contains("scratch-pad", outcome.Message);
    }

    [Fact]
    public void Web_module_binds_the_workspace_section_and_lets_the_environment_root_win()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Workspace:WorkspaceRoot"] = "/configured",
                ["Workspace:AutoCreateDirectory"] = "false",
                ["PCODE_WORKSPACE_ROOT"] = _root,
            })
            .Build());

        new PCodeWebModule().ConfigureServices(new ServiceConfigurationContext(services));

        var options = services.BuildServiceProvider().GetRequiredService<IOptions<WorkspaceOptions>>().Value;
        Assert.Equal((_root, false), (options.WorkspaceRoot, options.AutoCreateDirectory));
    }
}
