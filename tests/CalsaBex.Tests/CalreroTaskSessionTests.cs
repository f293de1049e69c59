/*
 * Tests how task sessions are created, both through the app service and through the creation
 * service beneath it, with every grain, repository and helper replaced by call-recording proxies.
 * Fake answers each call by method name and records it. Wire builds the creation service around a
 * grain factory that hands out the manager, session and scenario fakes, and returns the manager
 * and session fakes so a test can reconfigure them before the call or inspect them after it. Each
 * test then reads the session's metadata JSON and the recorded session-grain calls to check
 * dispatch, gating, error codes and preset prompt rendering. The last test starts and recovers a
 * manual description optimization on a store backed by a faked repository.
 */
using System.Reflection;
using System.Text.Json;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Orleans;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

public class CalreroTaskSessionTests
{
    /// <summary>
    /// Answers a call by the handler named for the method; other calls that return a task finish
    /// with the default value.
    /// </summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Handlers are keyed by method name only, so overloads share one handler; the handler
        /// receives the MethodInfo so it can tell them apart, as the GetGrain handler in Wire does
        /// by return type.
        /// </summary>
        public Dictionary<string, Func<MethodInfo, object?[], object?>> On { get; } = [];
        /// <summary>
        /// Every invocation is recorded in call order, including calls a handler answers; a null
        /// argument array is stored as an empty one so tests can index Args safely.
        /// </summary>
        public List<(string Method, object?[] Args)> Calls { get; } = [];

        /// <summary>
        /// DispatchProxy.Create returns one object that is both T and Fake, so the cast through
        /// object exposes the Fake side for setting handlers while the caller gets the typed proxy.
        /// </summary>
        public static T Of<T>(out Fake fake) where T : class
        {
            var proxy = Create<T, Fake>();
            fake = (Fake)(object)proxy;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            // The call is recorded before its handler runs, so a call whose handler throws or
            // returns a faulted task still shows up in Calls.
            Calls.Add((targetMethod!.Name, args ?? []));
            if (On.TryGetValue(targetMethod.Name, out var handler))
            {
                return handler(targetMethod, args ?? []);
            }

            // Without a handler, a method returning Task completes at once and one returning
            // Task<T> completes with T's default value; any other return type gets null.
            var returnType = targetMethod.ReturnType;
            if (returnType == typeof(Task))
            {
                return Task.CompletedTask;
            }

            // Task.FromResult<T> is built by reflection because T is known only at run time; for
            // example, an unhandled call returning Task<CalreroTaskContextResult> completes with
            // null.
            return returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
                ? typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(returnType.GetGenericArguments()[0]).Invoke(null, [null])
                : null;
        }
    }

    /// <summary>
    /// App is the app-service front that maps failures to coded exceptions, Service is the creation
    /// service it calls, and Manager and Session are the fakes tests reconfigure or inspect.
    /// </summary>
    private sealed record Wiring(SessionCalreroTaskAppService App, CalreroTaskSessionCreationService Service, Fake Manager, Fake Session);

    /// <summary>
    /// The requests and the manager's prepared context share this id, so the context always
    /// resolves to the project the request names.
    /// </summary>
    private static readonly Guid OwnerProjectId = Guid.NewGuid();

    private static Wiring Wire(PresetTaskDefinition? preset = null)
    {
        // One session id per wiring, returned by every CreateSessionAsync answer, so tests can
        // match the queued command's SessionId against the returned session.
        var sessionId = SessionId.New();
        var manager = Fake.Of<ISessionManagerGrain>(out var managerFake);
        // The prepared context names project Alpha at /repos/alpha; the tests expect the rendered
        // prompt "Work on Alpha" and the gate's working directory "/repos/alpha" to come from it.
        managerFake.On[nameof(ISessionManagerGrain.PrepareCalreroTaskContextAsync)] = (_, _) => Task.FromResult(new CalreroTaskContextResult
        {
            ProjectId = ProjectId.New(OwnerProjectId),
            ProjectName = "Alpha",
            ProjectPath = "/repos/alpha",
            WorkingDirectory = "/repos/alpha",
        });
        // The created session echoes the project, title and metadata of the SessionCreateCommand
        // it is given, so the metadata the tests assert is exactly what the service built.
        managerFake.On[nameof(ISessionManagerGrain.CreateSessionAsync)] = (_, args) => Task.FromResult(new SessionCreationResult
        {
            SessionId = sessionId,
            ProjectId = ((SessionCreateCommand)args[0]!).ProjectId,
            ProjectName = "Alpha",
            ProjectPath = "/repos/alpha",
            Title = ((SessionCreateCommand)args[0]!).Title,
            Type = SessionType.Chat,
            Status = SessionStatus.Active,
            Code = 1,
            IsActive = true,
            Metadata = ((SessionCreateCommand)args[0]!).Metadata,
        });
        var session = Fake.Of<ISessionGrain>(out var sessionFake);
        var scenarios = Fake.Of<IHeroScenarioConfigurationGrain>(out var scenariosFake);
        // The scenario roster holds a single enabled hero, "hero-1"; the first test expects that
        // hero to be bound and the selection source to read "scenario-captain".
        scenariosFake.On[nameof(IHeroScenarioConfigurationGrain.GetScenarioAsync)] = (_, _) => Task.FromResult(new HeroScenarioRosterDto
        {
            Members = [new HeroScenarioMemberDto { HeroId = "hero-1", Name = "Ada", ExecutorType = AIProviderType.ClaudeCodeCli, IsEnabled = true }],
        });
        var grains = Fake.Of<IGrainFactory>(out var grainsFake);
        // GetGrain is chosen by its generic return type; asking for any other grain type throws
        // NotSupportedException naming that type, so an unexpected grain lookup fails the test.
        grainsFake.On[nameof(IGrainFactory.GetGrain)] = (method, _) =>
            method.ReturnType == typeof(ISessionManagerGrain) ? manager
            : method.ReturnType == typeof(ISessionGrain) ? session
            : method.ReturnType == typeof(IHeroScenarioConfigurationGrain) ? scenarios
            : throw new NotSupportedException(method.ReturnType.Name);
        var prompts = Fake.Of<IPromptProvider>(out var promptsFake);
        // The prompt ignores the requested prompt id and formats the projectName entry from the
        // parameter dictionary passed as the second argument.
        promptsFake.On[nameof(IPromptProvider.GetPromptByIdAsync)] = (_, args) =>
            Task.FromResult($"Work on {((Dictionary<string, object>)args[1]!)["projectName"]}");
        var images = Fake.Of<IImagesDomainService>(out var imagesFake);
        // Image normalization yields an empty list, so no image references reach the session.
        imagesFake.On[nameof(IImagesDomainService.NormalizeImageReferencesForSessionAsync)] = (_, _) => Task.FromResult(new List<SessionMessageImageRefDto>());
        // The same monoSpecs fake is given both to the service and to the
        // SelectAllRepositoryResolver built below.
        var monoSpecs = Fake.Of<IMonoSpecsService>(out _);
        var heroes = Fake.Of<IHeroRepository>(out _);

        var service = new CalreroTaskSessionCreationService(
            Fake.Of<IGitService>(out _),
            grains,
            Fake.Of<IHeroAppService>(out _),
            heroes,
            images,
            NullLogger<CalreroTaskSessionCreationService>.Instance,
            Fake.Of<IMessageService>(out _),
            monoSpecs,
            Catalog(preset),
            Requirements(),
            Fake.Of<IProjectRepository>(out _),
            prompts,
            Fake.Of<IRootServiceProvider>(out _),
            new SelectAllRepositoryResolver(monoSpecs, NullLogger<SelectAllRepositoryResolver>.Instance),
            Fake.Of<ISessionAppService>(out _),
            Fake.Of<ISessionRepository>(out _),
            Fake.Of<IVaultLookup>(out _),
            Fake.Of<IDefaultGitProfileResolver>(out _));
        // The app service gets an empty service provider, so it can resolve nothing beyond what
        // the creation service already holds.
        return new Wiring(new SessionCalreroTaskAppService(service, new ServiceCollection().BuildServiceProvider()), service, managerFake, sessionFake);
    }

    private static IPresetTaskCatalogProvider Catalog(PresetTaskDefinition? preset)
    {
        var catalog = Fake.Of<IPresetTaskCatalogProvider>(out var fake);
        fake.On[nameof(IPresetTaskCatalogProvider.GetSnapshotAsync)] = (_, _) =>
            Task.FromResult(new PresetTaskCatalogSnapshot("", "", preset is null ? [] : [preset], [], null));
        return catalog;
    }

    private static IPresetTaskRequirementCheckService Requirements()
    {
        var service = Fake.Of<IPresetTaskRequirementCheckService>(out var fake);
        fake.On[nameof(IPresetTaskRequirementCheckService.CheckAsync)] = (_, args) =>
            Task.FromResult(new PresetTaskRequirementCheckResult(((PresetTaskDefinition)args[0]!).Id, true, []));
        return service;
    }

    /// <summary>
    /// Baseline valid request; tests take a fresh one each time and change single fields to trigger
    /// a specific outcome.
    /// </summary>
    private static CreateCalreroTaskSessionRequest Request() => new() { Title = "Tidy up", ProjectId = OwnerProjectId, PromptId = "tidy.en-US" };

    /// <summary>
    /// Session metadata is a JSON string, parsed here so tests can walk its properties.
    /// </summary>
    private static JsonElement Metadata(SessionResponseDto session) => JsonDocument.Parse(session.Metadata!).RootElement;

    [Fact]
    public async Task A_calrero_task_session_is_created_for_the_scenario_hero_and_its_rendered_prompt_queued()
    {
        var wiring = Wire();

        var session = await wiring.App.CreateCalreroTask(Request());

        var metadata = Metadata(session);
        Assert.Equal("tidy.en-US", metadata.GetProperty("promptId").GetString());
        Assert.Equal("queued", metadata.GetProperty("autoTaskDispatch").GetProperty("status").GetString());
        Assert.Equal("hero-1", metadata.GetProperty("chatBinding").GetProperty("heroId").GetString());
        Assert.Equal("scenario-captain", metadata.GetProperty("calreroTaskSelectionSource").GetString());
        // Exactly one initial-message call must reach the session grain; its first argument is the
        // command carrying the rendered content, hero and session id.
        var queued = (CalreroTaskInitialMessageCommand)Assert.Single(wiring.Session.Calls, call => call.Method == nameof(ISessionGrain.SendCalreroTaskInitialMessageAsync)).Args[0]!;
        Assert.Equal(("Work on Alpha", "hero-1", session.SessionId), (queued.Content, queued.HeroId, queued.SessionId));
    }

    [Fact]
    public async Task A_failed_first_dispatch_still_returns_the_session_with_its_dispatch_marked_failed()
    {
        var wiring = Wire();
        // A faulted task from the session grain makes the first dispatch fail; the session must
        // still be returned, with status "failed" and the exception message as its error.
        wiring.Session.On[nameof(ISessionGrain.SendCalreroTaskInitialMessageAsync)] = (_, _) => Task.FromException(new InvalidOperationException("agent down"));

        var dispatch = Metadata(await wiring.App.CreateCalreroTask(Request())).GetProperty("autoTaskDispatch");

        Assert.Equal(("failed", "agent down"), (dispatch.GetProperty("status").GetString(), dispatch.GetProperty("error").GetString()));
    }

    [Fact]
    public async Task A_declining_gate_archives_the_new_session_and_sends_no_prompt()
    {
        var wiring = Wire();
        CalreroTaskPreDispatchContext? seen = null;

        // The gate runs after the session exists and before the prompt is sent; returning false
        // declines dispatch, and the result is still expected to report success.
        var result = await wiring.Service.CreateAsync(Request(), preDispatchGate: context =>
        {
            seen = context;
            return Task.FromResult(false);
        });

        Assert.True(result.Succeeded);
        // The gate context carries the session id value, the prepared working directory, and the
        // project id formatted "D", meaning hyphenated with no braces.
        Assert.Equal((result.Session!.SessionId.Value, "/repos/alpha", OwnerProjectId.ToString("D")), (seen!.SessionId, seen.WorkingDirectory, seen.ProjectId));
        Assert.Contains(wiring.Session.Calls, call => call.Method == nameof(ISessionGrain.ArchiveChatAsync));
        Assert.DoesNotContain(wiring.Session.Calls, call => call.Method == nameof(ISessionGrain.SendCalreroTaskInitialMessageAsync));
    }

    [Fact]
    public async Task A_missing_project_answers_404_and_request_errors_400_before_any_session_exists()
    {
        var wiring = Wire();
        // A not-found business code from the manager is expected to be re-raised by the app
        // service with the 404 code.
        wiring.Manager.On[nameof(ISessionManagerGrain.PrepareCalreroTaskContextAsync)] = (_, _) =>
            Task.FromException<CalreroTaskContextResult>(new BusinessException("PCode.Project.NotFound"));

        var missing = await Assert.ThrowsAsync<BusinessException>(() => wiring.App.CreateCalreroTask(Request()));

        Assert.Equal("PCode.Grpc.Http404", missing.Code);
        var legacyResearch = Request();
        legacyResearch.PromptId = "research-investigation.en-US";
        var badMode = Request();
        badMode.HeroSelectionMode = "loudest";
        // Three requests that must each fail with the 400 code: one with no Title, one naming a
        // research prompt id, and one with an unknown hero selection mode.
        foreach (var request in new[] { new CreateCalreroTaskSessionRequest { ProjectId = OwnerProjectId, PromptId = "tidy.en-US" }, legacyResearch, badMode })
        {
            Assert.Equal("PCode.Grpc.Http400", (await Assert.ThrowsAsync<BusinessException>(() => wiring.App.CreateCalreroTask(request))).Code);
        }

        // None of the failed requests may get as far as creating a session.
        Assert.DoesNotContain(wiring.Manager.Calls, call => call.Method == nameof(ISessionManagerGrain.CreateSessionAsync));
    }

    [Fact]
    public async Task A_preset_task_renders_the_prompt_of_its_locale_with_its_inputs_and_refuses_inputs_it_does_not_define()
    {
        // A temporary plugin root holding only a zh-CN prompt file, so rendering succeeds only if
        // the requested locale resolves to zh-CN.
        var pluginRoot = Directory.CreateTempSubdirectory("calrero-preset-").FullName;
        Directory.CreateDirectory(Path.Combine(pluginRoot, "prompts"));
        File.WriteAllText(Path.Combine(pluginRoot, "prompts", "zh-CN.md"), "{{presetTaskTitle}}: {{goal}} @ {{projectName}}");
        var preset = new PresetTaskDefinition
        {
            Id = "tidy",
            Title = "Tidy",
            ScriptKey = "prompt.tidy",
            PluginRootPath = pluginRoot,
            PromptPackage = new PresetTaskPromptPackageDefinition { DefaultLocale = "en-US", SupportedLocales = ["en-US", "zh-CN"] },
            InputBindings = [new PresetTaskInputBindingDefinition { Input = "goal", PromptParameter = "goal", Required = true }],
        };
        var wiring = Wire(preset);
        var request = Request();
        (request.PromptId, request.PresetTaskId, request.PresetTaskLocale) = (null, "tidy", "zh");
        request.PresetTaskInput = JsonDocument.Parse("{\"inputs\":{\"goal\":\"less noise\"}}").RootElement;

        var session = await wiring.App.CreateCalreroTask(request);

        Assert.Equal("task-preset.tidy.zh-CN", Metadata(session).GetProperty("promptId").GetString());
        var queued = (CalreroTaskInitialMessageCommand)wiring.Session.Calls.Single(call => call.Method == nameof(ISessionGrain.SendCalreroTaskInitialMessageAsync)).Args[0]!;
        // The template "{{presetTaskTitle}}: {{goal}} @ {{projectName}}" fills to "Tidy: less
        // noise @ Alpha" from the preset title, the "goal" input and the project name.
        Assert.Equal("Tidy: less noise @ Alpha", queued.Content);
        // "mood" has no input binding in the preset, so the whole request is refused with a
        // message naming both the input and the preset.
        request.PresetTaskInput = JsonDocument.Parse("{\"inputs\":{\"goal\":\"x\",\"mood\":\"y\"}}").RootElement;
        var refused = await Assert.ThrowsAsync<BusinessException>(() => wiring.App.CreateCalreroTask(request));
        Assert.Equal("Preset task input 'mood' is not defined by preset 'tidy'.", refused.Message);
        Directory.Delete(pluginRoot, recursive: true);
    }

    [Fact]
    public async Task Recovering_a_manual_description_optimization_restores_the_status_only_while_the_session_is_still_optimizing()
    {
        var session = new CalsaBex.DomainServices.Session(SessionId.New(), ProjectId.New(), SessionCode.From(1), "t", SessionType.Proposal);
        var sessions = Fake.Of<ISessionRepository>(out var fake);
        // All three repository methods return the same session instance, so status changes the
        // store makes are visible on that object.
        fake.On["GetAsync"] = fake.On["FindAsync"] = fake.On["UpdateAsync"] = (_, _) => Task.FromResult(session);
        var store = new SessionGrainDbService(sessions, Fake.Of<ISessionStateRecordRepository>(out _), Fake.Of<IProjectRepository>(out _),
            Fake.Of<IHeroRepository>(out _), Fake.Of<IStructuredMessageDomainService>(out _), Fake.Of<IMessageService>(out _), NullLogger<SessionGrainDbService>.Instance);

        // Start hands back the status the session had before and leaves it in Optimizing.
        var previous = await store.StartManualDescriptionOptimizationAsync(session.Id);
        var optimizing = session.Status;
        // Recovery restores the given status and returns the session only while it is still
        // Optimizing; after the first recovery it is not, so the second call returns null and
        // Archived is never applied.
        var recovered = await store.RecoverManualDescriptionOptimizationAsync(session.Id, previous);
        var movedOn = await store.RecoverManualDescriptionOptimizationAsync(session.Id, SessionStatus.Archived);

        Assert.Equal((SessionStatus.Optimizing, session, previous), (optimizing, recovered, session.Status));
        Assert.Null(movedOn);
    }
}
