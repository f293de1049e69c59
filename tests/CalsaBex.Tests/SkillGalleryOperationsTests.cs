using System.IO.Compression;
using System.Reflection;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi;
using CalsaBex.Orleans;
using CalsaBex.Orleans.State;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.GrpcServices.Community;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans.Runtime;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Skills.ClawHub;
using TallaTia.Libs.Skills.Discovery;
using Xunit;
using StreamInstallSkillRequest = CalsaBex.HttpApi.GrpcContracts.Community.V1.StreamInstallSkillRequest;
using StreamInstallSkillResponse = CalsaBex.HttpApi.GrpcContracts.Community.V1.StreamInstallSkillResponse;

namespace CalsaBex.Tests;

public sealed class SkillGalleryOperationsTests
{
    private const string GalleryAnswer = """
        {"skills":[
          {"slug":"pdf-helper","name":"PDF helper","description":"Fills PDF forms","source":"info.sh","id":"acme/tools/pdf-helper","installs":42},
          {"slug":"web-design","name":"","source":"skills.ro","id":"vercel-labs/agent-skills/web-design","installs":7},
          {"slug":"elsewhere","source":"other.src","id":"someone/else/elsewhere"}]}
        """;

    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Uri> _asked = [];

    private sealed class MemoryState<T>(T state) : IPersistentState<T>
    {
        public T State { get; set; } = state;
        public string? Etag => null;
        public bool RecordExists { get; private set; }
        public Task ClearStateAsync() { RecordExists = false; return Task.CompletedTask; }
        public Task WriteStateAsync() { RecordExists = true; return Task.CompletedTask; }
        public Task ReadStateAsync() => Task.CompletedTask;
    }

    /// <summary>Every GetGrain call answers with the one trusted provider grain.</summary>
    public class GrainFactoryFake : DispatchProxy
    {
        public object Grain { get; set; } = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => Grain;
    }

    /// <summary>Only the frontend config folder, where the skill bases are stored, is served.</summary>
    public class VaultsFake : DispatchProxy
    {
        public string Root { get; set; } = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Root, "frontend-config")).FullName;
            return targetMethod!.Name == nameof(ISystemManagedVaultService.GetFrontendConfigDirectoryPhysicalPath)
                ? folder
                : Task.FromResult(new FrontendConfigDirectoryInfo(folder, Path.Combine(folder, "config.yaml")));
        }
    }

    private sealed class Environment(IReadOnlyDictionary<string, string> variables) : IRuntimeEnvironmentResolver
    {
        public Task<IReadOnlyDictionary<string, string>> ResolveAsync(CancellationToken cancellationToken = default) => Task.FromResult(variables);
    }

    private sealed class Gallery(Func<HttpRequestMessage, string?> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(answer(request) is { } text
                ? new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(text, System.Text.Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable));
    }

    private sealed class Writer : Grpc.Core.IServerStreamWriter<StreamInstallSkillResponse>
    {
        public List<StreamInstallSkillResponse> Written { get; } = [];
        public Grpc.Core.WriteOptions? WriteOptions { get; set; }
        public Task WriteAsync(StreamInstallSkillResponse message) { Written.Add(message); return Task.CompletedTask; }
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

    private static string HostClis()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            if (Directory.Exists(Path.Combine(directory.FullName, "stubs", "host-clis")))
            {
                return Path.Combine(directory.FullName, "stubs", "host-clis");
            }
        }

        throw new DirectoryNotFoundException("stubs/host-clis not found above the test output.");
    }

    private string GlobalSkills => Path.Combine(_root, ".agents", "skills");

    private UserSkillBaseService _skillBases = null!;

    /// <summary>
    /// The operations service as the host joins it, with the skills CLI found on the given PATH (the stand-in's
    /// folder by default) and the user's home in the test folder.
    /// </summary>
    private SkillGalleryOperationsAppService Create(Func<HttpRequestMessage, string?>? gallery = null, string? path = null)
    {
        var environment = new Environment(new Dictionary<string, string>
        {
            ["PATH"] = path ?? HostClis() + ":" + System.Environment.GetEnvironmentVariable("PATH"),
            ["HOME"] = _root,
            ["SKILLS_REPOSITORY_URL"] = new Uri(Path.Combine(_root, "repos")).AbsoluteUri
        });
        var resolver = new CliExecutableResolver();
        var commandRunner = new ManagedSkillsCommandRunner(new SkillInstallCommandRunner(), resolver);
        var metadataStore = new LocalSkillManagedInstallMetadataStore();
        var adapter = new LocalSkillCommandAdapter(
            new SkillFolderScanner(),
            metadataStore,
            commandRunner,
            environment,
            Options.Create(new LocalSkillCommandAdapterOptions
            {
                GlobalSkillDirectories = new Dictionary<string, string> { ["agents"] = GlobalSkills }
            }));
        var normalizer = new SkillInstallReferenceNormalizer();
        var vaults = DispatchProxy.Create<ISystemManagedVaultService, VaultsFake>();
        ((VaultsFake)(object)vaults).Root = _root;
        var baseStore = new UserSkillBaseStore(vaults, NullLogger<UserSkillBaseStore>.Instance);
        var scanner = new RecursiveSkillFolderScanner(new SkillFolderScanner());
        var builtIns = new BuiltInSkillCatalog(
            Options.Create(new BuiltInSkillsOptions { PackagedRoot = Directory.CreateDirectory(Path.Combine(_root, "built-in")).FullName }),
            new HostingEnvironment { ContentRootPath = _root },
            NullLogger<BuiltInSkillCatalog>.Instance);
        _skillBases = new UserSkillBaseService(baseStore, scanner, builtIns, NullLogger<UserSkillBaseService>.Instance);
        var installService = new SkillInstallService(
            normalizer, environment, commandRunner, adapter, metadataStore,
            Options.Create(new SkillInstallServiceOptions()), NullLogger<SkillInstallService>.Instance, resolver,
            new SkillBaseInstaller(baseStore, scanner, builtIns, commandRunner, new SkillBaseLockStore(),
                Options.Create(new SkillInstallServiceOptions()), NullLogger<SkillBaseInstaller>.Instance));
        var grains = DispatchProxy.Create<IGrainFactory, GrainFactoryFake>();
        ((GrainFactoryFake)(object)grains).Grain = new TrustedSkillProviderGrain(
            NullLogger<TrustedSkillProviderGrain>.Instance,
            new MemoryState<TrustedSkillProviderState>(new TrustedSkillProviderState()));
        var client = new ClawHubClient(new HttpClient(new Gallery(request =>
        {
            _asked.Add(request.RequestUri!);
            return (gallery ?? (_ => GalleryAnswer))(request);
        })) { BaseAddress = new Uri("http://gallery.test/") });
        return new SkillGalleryOperationsAppService(null!, installService, adapter, normalizer, client, grains, Options.Create(new SkillGalleryOptions()));
    }

    private void Publish(string repository, string slug)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, "repos", repository)).FullName;
        using var zip = ZipFile.Open(Path.Combine(folder, slug + ".zip"), ZipArchiveMode.Create);
        using var writer = new StreamWriter(zip.CreateEntry("SKILL.md").Open());
        writer.Write($"---\nname: {slug}\ndescription: does work\n---\nbody");
    }

    [Fact]
    public async Task Gallery_lists_the_seed_searches_with_their_trusted_provider_and_a_query_searches_every_source()
    {
        var service = Create();

        var gallery = await service.GetSkillGalleryAsync(null);

        Assert.Equal("http://gallery.test/api/v1/skills/search?q=&source=info.sh&source=skills.ro", Assert.Single(_asked).AbsoluteUri);
        Assert.Equal(["acme/tools/pdf-helper", "vercel-labs/agent-skills/web-design"], gallery.Items.Select(item => item.Id));
        Assert.Equal(["PDF helper", "web-design"], gallery.Items.Select(item => item.Name));
        Assert.False(gallery.Items[0].IsTrustedSource);
        Assert.Equal(("vercel", "ownerPrefix", "vercel-labs/"),
            (gallery.Items[1].TrustedProvider!.ProviderId, gallery.Items[1].TrustedProvider!.MatchedRuleType, gallery.Items[1].TrustedProvider!.MatchedRuleValue));
        Assert.Equal("skills-found", gallery.RepositoryDiscovery.Outcome);

        var searched = await service.GetSkillGalleryAsync(" pdf ");

        Assert.Equal("http://gallery.test/api/v1/skills/search?q=pdf", _asked[^1].AbsoluteUri);
        Assert.Equal(3, searched.Items.Count);
        Assert.Equal("pdf", searched.RepositoryDiscovery.RequestedQuery);
    }

    [Fact]
    public async Task Unreachable_gallery_is_reported_in_the_discovery_and_an_empty_answer_finds_no_skills()
    {
        var down = await Create(_ => null).GetSkillGalleryAsync("pdf");
        var empty = await Create(_ => """{"skills":[]}""").GetSkillGalleryAsync("pdf");

        Assert.Empty(down.Items);
        Assert.Equal(("failed", "gallery-unavailable"), (down.RepositoryDiscovery.Outcome, down.RepositoryDiscovery.ErrorCode));
        Assert.Equal("no-skills-found", empty.RepositoryDiscovery.Outcome);
    }

    [Fact]
    public async Task Detail_names_the_cli_reference_the_gallery_description_and_the_repository_of_the_id()
    {
        var service = Create();

        var detail = await service.GetSkillGalleryDetailAsync(" acme/tools/pdf-helper ", "INFO.SH");
        var foreign = await service.GetSkillGalleryInstallContextAsync("someone/else/elsewhere", "other.src");
        var mismatched = await service.GetSkillGalleryInstallContextAsync("a", "info.sh");

        Assert.Equal(("pdf-helper", "info.sh", "acme/tools@pdf-helper", "skills add acme/tools@pdf-helper -g -y"),
            (detail.SkillSlug, detail.Source, detail.InstallReference, detail.InstallCommandPreview));
        Assert.True(detail.IsInstallable);
        Assert.Equal(("Fills PDF forms", "tools", "acme/tools"), (detail.Description, detail.RepositoryName, detail.RepositoryFullName));
        Assert.False(foreign.IsInstallable);
        Assert.Null(foreign.InstallReference);
        Assert.Equal("This skill comes from a catalogue that cannot be installed from here.", foreign.InstallHint);
        Assert.False(mismatched.IsInstallable);
    }

    [Fact]
    public async Task Streamed_install_runs_the_skills_cli_into_the_global_folder_and_uninstall_removes_it()
    {
        Publish("acme/tools", "pdf-helper");
        var service = Create();

        var events = new List<InstallSkillStreamEventDto>();
        await foreach (var streamEvent in service.StreamInstallSkillAsync(new InstallSkillRequestDto { Id = "acme/tools/pdf-helper", Source = "info.sh", SkillSlug = "pdf-helper" }))
        {
            events.Add(streamEvent);
        }

        Assert.Equal("started", events[0].EventType);
        Assert.Contains(events, streamEvent => streamEvent.EventType == "progress" && streamEvent.LatestLine!.StartsWith("Installed pdf-helper"));
        Assert.Equal(("completed", HeroAgentCliInstallStatus.Succeeded, "global"), (events[^1].EventType, events[^1].Status, events[^1].InstallTarget));
        var installed = Path.Combine(GlobalSkills, "pdf-helper");
        Assert.True(File.Exists(Path.Combine(installed, "SKILL.md")));
        Assert.Equal("acme/tools@pdf-helper", new LocalSkillManagedInstallMetadataStore().TryRead(installed)!.NormalizedSkillKey);

        var removed = await service.UninstallLocalSkillAsync(new UninstallLocalSkillRequestDto { SkillName = " pdf-helper " });
        var again = await service.UninstallLocalSkillAsync(new UninstallLocalSkillRequestDto { SkillName = "pdf-helper" });

        Assert.Equal(("pdf-helper", HeroAgentCliInstallStatus.Succeeded), (removed.SkillName, removed.Status));
        Assert.False(Directory.Exists(installed));
        Assert.Equal(HeroAgentCliInstallStatus.Failed, again.Status);
        Assert.Contains("No installed skill named pdf-helper", again.DiagnosticMessage);
    }

    [Fact]
    public async Task Install_refuses_an_unknown_target_a_foreign_source_and_a_missing_skills_cli_and_a_failed_fetch_fails()
    {
        var request = new InstallSkillRequestDto { Id = "acme/tools/pdf-helper", Source = "info.sh", SkillSlug = "pdf-helper" };

        var target = await Create().InstallSkillAsync(new InstallSkillRequestDto { Id = request.Id, Source = request.Source, SkillSlug = request.SkillSlug, InstallTarget = "project" });
        var foreign = await Create().InstallSkillAsync(new InstallSkillRequestDto { Id = request.Id, Source = "other.src", SkillSlug = request.SkillSlug });
        var missing = await Create(path: _root).InstallSkillAsync(request);
        var unpublished = await Create().InstallSkillAsync(request);

        Assert.Equal((HeroAgentCliInstallStatus.Unsupported, "project"), (target.Status, target.InstallTarget));
        Assert.Equal(HeroAgentCliInstallStatus.Unsupported, foreign.Status);
        Assert.Equal(HeroAgentCliInstallStatus.PrerequisiteMissing, missing.Status);
        Assert.Equal(HeroAgentCliInstallStatus.Failed, unpublished.Status);
        Assert.Contains("Could not fetch", unpublished.DiagnosticMessage);
        Assert.False(Directory.Exists(GlobalSkills));
    }

    [Fact]
    public async Task Install_into_a_skills_base_copies_the_fetched_skill_records_it_in_the_lock_and_keeps_the_first_copy()
    {
        Publish("acme/tools", "pdf-helper");
        var service = Create();
        var skillBase = Directory.CreateDirectory(Path.Combine(_root, "base")).FullName;
        var added = await _skillBases.AddAsync(new AddUserSkillBaseRequestDto { Path = skillBase });
        var request = new InstallSkillRequestDto { Id = "acme/tools/pdf-helper", Source = "info.sh", SkillSlug = "pdf-helper", InstallTarget = " Skills-Base ", SkillBaseId = added.Base!.Id };

        var first = await service.InstallSkillAsync(request);
        var second = await service.InstallSkillAsync(request);
        var unknown = await service.InstallSkillAsync(new InstallSkillRequestDto { Id = request.Id, Source = request.Source, SkillSlug = request.SkillSlug, InstallTarget = "skills-base", SkillBaseId = "nope" });

        Assert.Equal((HeroAgentCliInstallStatus.Succeeded, "skills-base", added.Base.Id), (first.Status, first.InstallTarget, first.SkillBaseId));
        Assert.True(File.Exists(Path.Combine(skillBase, "pdf-helper", "SKILL.md")));
        Assert.Contains("pdf-helper", (await new SkillBaseLockStore().ReadAsync(skillBase)).Keys);
        Assert.Equal(HeroAgentCliInstallStatus.AlreadyInstalled, second.Status);
        Assert.Equal(HeroAgentCliInstallStatus.Failed, unknown.Status);
        Assert.False(Directory.Exists(GlobalSkills));
    }

    [Fact]
    public async Task Trusted_providers_answer_with_the_whole_list_after_upsert_delete_and_reset()
    {
        var service = Create();

        var presets = await service.GetTrustedSkillProvidersAsync();
        var added = await service.UpsertTrustedSkillProviderAsync(new UpsertTrustedSkillProviderRequestDto
        {
            ProviderId = "acme",
            DisplayName = "Acme",
            SortOrder = 1,
            MatchRules = [new TrustedSkillProviderMatchRuleDto { MatchType = "OwnerPrefix", Value = "acme/" }, new TrustedSkillProviderMatchRuleDto { Value = "acme/x" }]
        });
        var context = await service.GetSkillGalleryInstallContextAsync("acme/tools/pdf-helper", "info.sh");
        var deleted = await service.DeleteTrustedSkillProviderAsync(new DeleteTrustedSkillProviderRequestDto { ProviderId = "ACME" });
        var reset = await service.ResetTrustedSkillProvidersAsync();

        Assert.Equal("vercel", presets.Items[0].ProviderId);
        Assert.Equal(["vercel/", "vercel-labs/"], presets.Items[0].SourceExamples);
        var acme = added.Items[0];
        Assert.Equal(("acme", "Acme", false, 2), (acme.ProviderId, acme.BadgeLabel, acme.IsPreset, acme.RuleCount));
        Assert.Equal(["exact", "ownerPrefix"], acme.MatchRules.Select(rule => rule.MatchType));
        Assert.Equal(presets.Version + 1, added.Version);
        Assert.Equal("acme", context.TrustedProvider!.ProviderId);
        Assert.DoesNotContain(deleted.Items, item => item.ProviderId == "acme");
        Assert.Equal(presets.Items.Select(item => item.ProviderId), reset.Items.Select(item => item.ProviderId));
        Assert.True(reset.Version > deleted.Version);
        await Assert.ThrowsAsync<ArgumentException>(() => service.UpsertTrustedSkillProviderAsync(new UpsertTrustedSkillProviderRequestDto
        {
            ProviderId = "x",
            DisplayName = "X",
            MatchRules = [new TrustedSkillProviderMatchRuleDto { MatchType = "regex", Value = "x" }]
        }));
    }

    [Fact]
    public async Task Grpc_install_stream_sends_each_event_with_its_status_name()
    {
        var service = new SkillInstallStreamGrpcService(Create(), new GrpcMessageMapper(
            new ServiceCollection().AddPCodeHttpApiControllers().Services.BuildServiceProvider().GetRequiredService<IOptions<JsonOptions>>()));
        var writer = new Writer();

        await service.StreamInstallSkill(
            new StreamInstallSkillRequest { Id = "acme/tools/pdf-helper", Source = "other.src", SkillSlug = "pdf-helper", InstallTarget = "global" },
            writer,
            new CallContext());

        var completed = Assert.Single(writer.Written).Result;
        Assert.Equal(("completed", "Unsupported", "global"), (completed.EventType, completed.Status, completed.InstallTarget));
    }
}
