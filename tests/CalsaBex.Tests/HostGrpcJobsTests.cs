/*
 * Runs end-to-end checks against a host started in process and shared through an xUnit collection
 * fixture. Each test calls gRPC methods by their full method path through host.CallAsync and
 * asserts on the typed reply. Refused calls surface as GrpcCallException, whose message carries
 * the grpc-status and grpc-message values. Many tests first seed files into the host's home or
 * catalogue folder, and a few read results back from disk or from services resolved out of
 * host.Services instead of over gRPC. One host and home serve every test, so each test that needs
 * a project creates one through CreateProjectAsync under its own folder name and filters replies
 * by project id.
 */
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.HttpApi.GrpcContracts.Coordination.V1;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using System.Reflection;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.ClaudeHelper.Services;
using System.Security.Cryptography;
using CalsaBex.DomainServices;
using CalsaBex.HttpApi.GrpcContracts.SystemInfo.V1;
using CalsaBex.Web;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CalsaBex.Tests;

/// <summary>One job per mapped gRPC service, called over gRPC-Web on the host started in process.</summary>
[Collection(HostCollection.Name)]
public class HostGrpcJobsTests(HostFixture host)
{
    [Fact]
    public async Task System_info_serves_the_configured_document_subject_themes()
    {
        var info = await host.CallAsync<GetSystemInfoResponse>("tallatia.system_info.v1.SystemInfoService/GetSystemInfo", new GetSystemInfoRequest());

        // The home must offer at least one subject theme, and the default theme id must name one
        // of the listed themes, so a default pointing at a missing theme fails here.
        Assert.NotEmpty(info.DocumentSubjectThemes);
        Assert.Contains(info.DocumentSubjectThemes, theme => theme.Id == info.DefaultDocumentSubjectThemeId);
    }

    [Fact]
    public async Task Server_time_day_bounds_hold_the_current_instant()
    {
        // Two bounds are checked. The server clock must be within one minute of the test clock
        // either way, and the instant must lie inside [DayStartUtc, NextDayStartUtc].
        // Assert.InRange is inclusive at both ends, so an instant exactly on a day boundary still
        // passes.
        var time = (await host.CallAsync<GetServerTimeResponse>("tallatia.platform.v1.TimeService/GetServerTime", new GetServerTimeRequest())).Result;

        var now = time.ServerNowUtc.ToDateTimeOffset();
        Assert.InRange(now, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddMinutes(1));
        Assert.InRange(now, time.DayStartUtc.ToDateTimeOffset(), time.NextDayStartUtc.ToDateTimeOffset());
    }

    [Fact]
    public async Task Version_info_names_the_running_build()
    {
        var info = (await host.CallAsync<GetVersionInfoResponse>("tallatia.platform.v1.VersionInfoService/GetVersionInfo", new GetVersionInfoRequest())).Result;

        // The expected text is the informational version attribute of the assembly holding
        // PCodeWebModule, and the service must report it with a leading "v": a build "X" is
        // reported as "vX".
        var build = typeof(PCodeWebModule).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
        Assert.Equal("v" + build, info.ProductVersion);
    }

    [Fact]
    public async Task Voice_reminder_catalog_without_plugins_is_empty_with_the_hash_of_nothing()
    {
        var catalog = (await host.CallAsync<GetVoiceReminderCatalogResponse>("tallatia.platform.v1.NotificationService/GetVoiceReminderCatalog", new GetVoiceReminderCatalogRequest())).Result;

        Assert.Empty(catalog.Voices);
        // SHA256.HashData of an empty array is the digest of zero bytes. Convert.ToHexStringLower
        // renders it as 64 lowercase hex characters, which must equal the catalog version when
        // there are no voices.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData([])), catalog.CatalogVersion);
    }

    [Fact]
    public async Task Chat_profile_of_a_fresh_home_has_no_custom_nickname_or_avatar()
    {
        var profile = (await host.CallAsync<GetChatProfileResponse>("tallatia.config.v1.ChatProfileService/GetChatProfile", new GetChatProfileRequest())).Result;

        Assert.False(profile.HasCustomNickname);
        Assert.False(profile.HasCustomAvatar);
    }

    [Fact]
    public async Task Magpie_configuration_saved_is_read_back_with_only_a_key_flag()
    {
        // The saved base URL ends in a slash and the one read back does not, so saving trims the
        // trailing slash. For the key, the test checks only the HasApiKey flag.
        await host.CallAsync<SaveMagpieConfigurationResponse>("tallatia.config.v1.MagpieService/SaveMagpieConfiguration",
            new SaveMagpieConfigurationRequest { Body = new SaveMagpieServiceConfigurationDto { BaseUrl = "http://127.0.0.1:9/", ApiKey = "key-1" } });
        var read = (await host.CallAsync<GetMagpieConfigurationResponse>("tallatia.config.v1.MagpieService/GetMagpieConfiguration", new GetMagpieConfigurationRequest())).Result;

        Assert.Equal("http://127.0.0.1:9", read.BaseUrl);
        Assert.True(read.HasApiKey);
    }

    [Fact]
    public async Task Save_catalog_and_database_info_point_into_the_home()
    {
        var catalog = (await host.CallAsync<GetSaveCatalogResponse>("tallatia.config.v1.AppManagementService/GetSaveCatalog", new GetSaveCatalogRequest())).Result;
        var database = (await host.CallAsync<GetDatabaseInfoResponse>("tallatia.config.v1.AppManagementService/GetDatabaseInfo", new GetDatabaseInfoRequest())).Result;

        // Assert.Single relies on a fresh home holding exactly one save, the active one. Its root
        // must be home/saves/<SaveId>, and the database file tallatia.db must sit directly in the
        // active save's config root.
        var save = Assert.Single(catalog.Saves);
        Assert.True(save.IsActive);
        Assert.Equal(Path.Combine(host.Home, "saves", save.SaveId), catalog.ActiveSaveRootPath);
        Assert.Equal(Path.Combine(catalog.ActiveSaveConfigRootPath, "tallatia.db"), database.DatabasePath);
        // SizeBytes must equal the length of the database file on disk at the time of this read.
        Assert.Equal(new FileInfo(database.DatabasePath).Length, database.SizeBytes);
    }

    [Fact]
    public async Task Doubao_connection_test_without_an_app_id_fails_with_the_reason()
    {
        // The voice client config sets sample rate, channels and bits per sample but no AppId. The
        // connection test then answers with Success false and a message naming AppId rather than
        // failing the call.
        var result = (await host.CallAsync<TestDoubaoConnectionResponse>("tallatia.config.v1.DoubaoVoiceService/TestDoubaoConnection",
            new TestDoubaoConnectionRequest { Body = new ClientConfig { SampleRate = 16000, Channels = 1, BitsPerSample = 16 } })).Result;

        Assert.False(result.Success);
        Assert.Contains("AppId", result.Message);
    }

    [Fact]
    public async Task Updated_project_keeps_its_design_document_and_is_a_path_candidate()
    {
        var (project, folder) = await CreateProjectAsync("design");

        // The update keeps the same folder and only changes the name; the design document is saved
        // afterwards under the same project id.
        var updated = (await host.CallAsync<UpdateProjectResponse>("tallatia.project.v1.ProjectService/UpdateProject",
            new UpdateProjectRequest { Id = project.Id, Body = new UpdateProjectDto { Name = "Design Renamed", Path = folder } })).Result;
        await host.CallAsync<SaveProjectDesignDocumentResponse>("tallatia.project.v1.ProjectService/SaveProjectDesignDocument",
            new SaveProjectDesignDocumentRequest { ProjectId = project.Id, Body = new UpdateProjectDesignDocumentRequestDto { Content = "# Design" } });
        var document = (await host.CallAsync<GetProjectDesignDocumentResponse>("tallatia.project.v1.ProjectService/GetProjectDesignDocument",
            new GetProjectDesignDocumentRequest { ProjectId = project.Id })).Result;
        var candidates = (await host.CallAsync<GetPathReferenceCandidatesResponse>("tallatia.project.v1.PathReferenceService/GetPathReferenceCandidates",
            new GetPathReferenceCandidatesRequest())).Result;

        Assert.Equal("Design Renamed", updated.Name);
        // CreationTime must lie between one minute ago and LastModificationTime, so the update
        // leaves a modification time no earlier than the creation time.
        Assert.InRange(updated.CreationTime.ToDateTime(), DateTime.UtcNow.AddMinutes(-1), updated.LastModificationTime.ToDateTime());
        Assert.True(document.Exists);
        // The design document is checked on disk through the returned Path, not through another
        // call.
        Assert.Equal("# Design", File.ReadAllText(document.Path));
        // Candidates come in keyed groups. The "projects" group must hold this project with the
        // new name as display value and its folder as physical path, which shows the rename
        // reaches the path references.
        Assert.Contains(candidates.Groups.Single(group => group.Key == "projects").Candidates,
            candidate => candidate.ProjectId == project.Id && candidate.DisplayValue == "Design Renamed" && candidate.PhysicalPath == folder);
    }

    [Fact]
    public async Task Saved_mono_specs_document_keeps_the_collapse_setting_of_a_repository()
    {
        // The config file is written before the project exists, at the path MonoSpecsPaths gives
        // for the folder CreateProjectAsync creates next. Directory.CreateDirectory on an existing
        // folder does nothing, so the file survives project creation.
        var configPath = MonoSpecsPaths.GetConfigPath(Path.Combine(host.Home, "projects", "monospecs"));
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        // The YAML marks repository api with ui.collapse_to_more set to true.
        File.WriteAllText(configPath, "version: \"2.0\"\nrepositories:\n  - path: api\n    ui:\n      collapse_to_more: true\n");
        var (project, folder) = await CreateProjectAsync("monospecs");

        // The update names repository api again but carries no ui settings for it.
        await host.CallAsync<UpdateMonoSpecsManagementResponse>("tallatia.project.v1.ProjectService/UpdateMonoSpecsManagement", new UpdateMonoSpecsManagementRequest
        {
            ProjectId = project.Id,
            Body = new UpdateMonoSpecsManagementRequestDto { Version = "2.0", RepoDirectory = "repos", Repositories = { new MonoSpecsManagementRepositoryDto { Path = "api" } } },
        });
        // The config is read through IMonoSpecsService from the host's container rather than over
        // gRPC. CollapseToMore still being true shows that saving keeps the ui block of a
        // repository already in the file.
        var config = await host.Services.GetRequiredService<IMonoSpecsService>().GetConfigAsync(folder);

        Assert.True(Assert.Single(config.Repositories!).Ui?.CollapseToMore);
    }

    [Fact]
    public async Task Git_stages_and_commits_the_changes_of_a_project_repository()
    {
        var (project, folder) = await CreateProjectAsync("git");
        // The same status request is sent before and after the commit; ForceRefresh is set on it
        // for both reads.
        var status = new GetGitStatusRequest { ProjectId = project.Id, ForceRefresh = true };

        var before = (await host.CallAsync<GetGitStatusResponse>("tallatia.project.v1.GitService/GetGitStatus", status)).Result;
        await host.CallAsync<StageAllGitFilesResponse>("tallatia.project.v1.GitService/StageAllGitFiles", new StageAllGitFilesRequest { ProjectId = project.Id });
        var commit = (await host.CallAsync<CommitGitResponse>("tallatia.project.v1.GitService/CommitGit",
            new CommitGitRequest { ProjectId = project.Id, Body = new GitCommitRequestDto { Message = "first" } })).Result;
        var after = (await host.CallAsync<GetGitStatusResponse>("tallatia.project.v1.GitService/GetGitStatus", status)).Result;

        // The readme.md written by CreateProjectAsync is untracked, which makes
        // HasUncommittedChanges true before staging. The branch is main because the repository was
        // initialised with -b main.
        Assert.True(before.HasUncommittedChanges);
        Assert.Equal("main", before.Branch);
        Assert.True(commit.Success);
        // The returned hash is compared with git rev-parse HEAD run in the folder, so the commit
        // must land in the project's own repository.
        Assert.Equal(commit.CommitHash, Git(folder, "rev-parse HEAD"));
        Assert.False(after.HasUncommittedChanges);
    }

    [Fact]
    public async Task Open_spec_changes_of_a_project_are_listed_with_their_files()
    {
        var (project, folder) = await CreateProjectAsync("openspec");
        // A change is a folder under openspec/changes. One proposal.md inside gives FileCount 1,
        // and the folder name becomes the change name.
        Directory.CreateDirectory(Path.Combine(folder, "openspec", "changes", "add-login"));
        File.WriteAllText(Path.Combine(folder, "openspec", "changes", "add-login", "proposal.md"), "# Add login");

        var changes = (await host.CallAsync<ListOpenSpecChangesResponse>("tallatia.project.v1.OpenSpecService/ListOpenSpecChanges",
            new ListOpenSpecChangesRequest { ProjectId = project.Id })).Result;

        var change = Assert.Single(changes.Folders);
        Assert.Equal("add-login", change.Name);
        Assert.Equal(1, change.FileCount);
    }

    [Fact]
    public async Task Saved_project_prompt_is_in_the_prompt_library()
    {
        var (project, folder) = await CreateProjectAsync("prompts");

        // Front matter and body are sent separately; the library reads the title back from the
        // "title: Review" front matter line.
        await host.CallAsync<SavePromptResponse>("tallatia.project.v1.ProjectPromptService/SavePrompt", new SavePromptRequest
        {
            ProjectId = project.Id, FileName = "review.md",
            Body = new SaveProjectPromptRequestDto { FrontMatter = "title: Review", Body = "Review the change." },
        });
        var library = (await host.CallAsync<GetPromptLibraryResponse>("tallatia.project.v1.ProjectPromptService/GetPromptLibrary",
            new GetPromptLibraryRequest { ProjectId = project.Id })).Result;

        var prompt = Assert.Single(library.Prompts);
        Assert.Equal(("Review", "Review the change."), (prompt.Title, prompt.Body));
        // RelativePath is relative to the project folder, and the saved file must exist there.
        Assert.True(File.Exists(Path.Combine(folder, prompt.RelativePath)));
    }

    [Fact]
    public async Task Shipped_prompts_are_listed_by_scenario_and_locale()
    {
        var prompts = (await host.CallAsync<ListPromptsResponse>("tallatia.project.v1.PromptsService/ListPrompts", new ListPromptsRequest())).Result;

        // At least one listed prompt must belong to the auto-compose-commit scenario and have an
        // id built as scenario.locale; for example, locale "L" gives "auto-compose-commit.L".
        Assert.Contains(prompts, prompt => prompt.Id == $"{prompt.Scenario}.{prompt.Locale}" && prompt.Scenario == "auto-compose-commit");
    }

    [Fact]
    public async Task Project_without_sagas_lists_none_and_an_unknown_saga_is_not_found()
    {
        var (project, _) = await CreateProjectAsync("sagas");

        // ListSagasResponse is used as is, without a Result wrapper. Asking for saga "s1" in a
        // project with none gives a GrpcCallException whose message contains "Saga identity was
        // not found".
        var sagas = await host.CallAsync<ListSagasResponse>("tallatia.project.v1.SagaOverviewService/ListSagas", new ListSagasRequest { ProjectId = project.Id });
        var missing = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<GetSagaSummaryResponse>(
            "tallatia.project.v1.SagaService/GetSagaSummary", new GetSagaSummaryRequest { ProjectId = project.Id, SagaId = "s1" }));

        Assert.Empty(sagas.Sagas);
        Assert.Contains("Saga identity was not found", missing.Message);
    }

    [Fact]
    public async Task Code_server_language_is_saved_and_an_unknown_one_refused()
    {
        // The valid update sets the language, enables the server and gives the code server's host,
        // port and auth mode.
        await host.CallAsync<UpdateVsCodeServerSettingsResponse>("tallatia.project.v1.VsCodeServerService/UpdateVsCodeServerSettings",
            new UpdateVsCodeServerSettingsRequest { Body = new UpdateVsCodeServerSettingsBody
            {
                Language = "en-US", Enabled = true, CodeServer = new UpdateVsCodeServerImplementationSettings { Host = "127.0.0.1", Port = 39001, AuthMode = "none" },
            } });
        // The second update with language "de" is refused. The read afterwards still shows en-US
        // and port 39001, so the refused request changed nothing stored.
        var refused = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<UpdateVsCodeServerSettingsResponse>(
            "tallatia.project.v1.VsCodeServerService/UpdateVsCodeServerSettings",
            new UpdateVsCodeServerSettingsRequest { Body = new UpdateVsCodeServerSettingsBody { Language = "de", Enabled = true } }));
        var settings = (await host.CallAsync<GetVsCodeServerSettingsResponse>("tallatia.project.v1.VsCodeServerService/GetVsCodeServerSettings",
            new GetVsCodeServerSettingsRequest())).Result.Settings;

        Assert.Equal(("en-US", 39001), (settings.Language, settings.CodeServer.Port));
        Assert.Contains("Unsupported AI language: de", refused.Message);
    }

    [Fact]
    public async Task Calrero_input_is_stored_trimmed_under_the_returned_id()
    {
        // The content is sent with surrounding spaces. The returned Id is a Guid string used to
        // read the record straight from ICalreroInputStore, where the content appears trimmed and
        // the source context unchanged.
        var id = (await host.CallAsync<PersistCalreroInputResponse>("tallatia.project.v1.CalreroInputService/PersistCalreroInput",
            new PersistCalreroInputRequest { Body = new CalreroInputMessageRequestDto { Content = "  note one ", SourceContext = "test" } })).Result.Id;

        var stored = await host.Services.GetRequiredService<ICalreroInputStore>().GetAsync(Guid.Parse(id));
        Assert.Equal(("note one", "test"), (stored.Content, stored.SourceContext));
    }

    [Fact]
    public async Task Version_index_is_computed_from_the_catalogue_releases_newest_first()
    {
        foreach (var version in new[] { "1.2.3", "1.10.0" })
        {
            // Each release is a folder under server/releases/stable in the catalogue, holding an
            // app.zip whose text is its version.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(host.Catalogue, "server", "releases", "stable", version)).FullName, "app.zip"), version);
        }

        var channels = (await host.CallAsync<GetAvailableChannelsResponse>("tallatia.platform.v1.VersionService/GetAvailableChannels", new GetAvailableChannelsRequest())).Result;
        var versions = (await host.CallAsync<GetVersionsForChannelResponse>("tallatia.platform.v1.VersionService/GetVersionsForChannel", new GetVersionsForChannelRequest { Channel = "stable" })).Result;
        var latest = (await host.CallAsync<GetLatestVersionResponse>("tallatia.platform.v1.VersionService/GetLatestVersion", new GetLatestVersionRequest())).Result;

        // Only the stable channel folder exists under server/releases, so the channel list must be
        // exactly that one entry.
        Assert.Equal(["stable"], channels);
        // Versions are ordered by number, not text. As strings, "1.2.3" would sort above "1.10.0"
        // because '2' is greater than '1' at the third character, but 1.10.0 is newer since its
        // minor part is 10 against 2.
        Assert.Equal(["1.10.0", "1.2.3"], versions.Select(version => version.Version));
        // The latest version's single file is reported as a path from the catalogue root with a
        // leading slash.
        Assert.Equal(("1.10.0", "/server/releases/stable/1.10.0/app.zip"), (latest.Version, latest.Files.Single()));
    }

    [Fact]
    public async Task Agent_template_manifest_is_read_from_the_template_index()
    {
        // The manifest is placed under templates/agents in the catalogue. Its version and each
        // type's templateType and count must come through unchanged.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(host.Catalogue, "templates", "agents")).FullName, "manifest.json"),
            """{"version":"7","generatedAt":"2026-01-01T00:00:00Z","types":[{"templateType":"coder","title":"Coder","description":"d","path":"agents/coder/index.json","count":2}]}""");

        var manifest = (await host.CallAsync<GetAgentTemplateManifestResponse>("tallatia.config.v1.TemplatesService/GetAgentTemplateManifest", new GetAgentTemplateManifestRequest())).Result;

        Assert.Equal("7", manifest.Version);
        var type = Assert.Single(manifest.Types_);
        Assert.Equal(("coder", 2), (type.TemplateType, type.Count));
    }

    [Fact]
    public async Task Community_gallery_index_lists_the_published_tasks()
    {
        // The $$$ raw string keeps single braces as literal JSON and treats only {{{...}}} as
        // interpolation. That slot fills sha256 with 64 'a' characters, the length of a SHA-256
        // digest written in hex.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(host.Catalogue, "gallery")).FullName, "index.json"), $$$"""
            {"schemaVersion":1,"generatedAt":"2026-01-01T00:00:00Z","publisher":"p","tasks":[{"taskId":"review","name":{"en":"Review"},
            "summary":{"en":"Reviews code"},"category":"quality","publisher":"p","source":"s","version":"1.0.0","detailUrl":"/tasks/review.json",
            "packageUrl":"/packages/review.zip","integrity":{"algorithm":"sha256","sha256":"{{{new string('a', 64)}}}"}}]}
            """);

        var index = (await host.CallAsync<GetCommunityGalleryIndexResponse>("tallatia.community.v1.CalreroTaskCommunityGalleryService/GetCommunityGalleryIndex",
            new GetCommunityGalleryIndexRequest { Refresh = true })).Result;

        // Refresh is set on the request, the task must be the one just written, and Error is
        // passed as the assertion message so a failure shows the service's reason.
        Assert.True(index.Succeeded, index.Error);
        var task = Assert.Single(index.Tasks);
        Assert.Equal(("review", "Review"), (task.TaskId, task.Name["en"]));
    }

    [Fact]
    public async Task Frontend_theme_updated_is_read_back()
    {
        await host.CallAsync<UpdateFrontendConfigResponse>("tallatia.config.v1.FrontendConfigService/UpdateFrontendConfig",
            new UpdateFrontendConfigRequest { Body = new UpdateFrontendConfigRequestDto { Theme = "dark" } });
        var config = (await host.CallAsync<GetFrontendConfigResponse>("tallatia.config.v1.FrontendConfigService/GetFrontendConfig", new GetFrontendConfigRequest())).Result;

        Assert.Equal("dark", config.Snapshot.Theme);
    }

    [Fact]
    public async Task Lock_queues_a_second_owner_and_hands_over_on_release()
    {
        // Owner a asks first and holds the lock. Owner b asks for the same id and is queued at
        // position 1.
        var first = (await host.CallAsync<AcquireLockResponse>("tallatia.coordination.v1.ResourceLockService/AcquireLock",
            new AcquireLockRequest { LockId = "build/main", OwnerId = "a", LeaseSeconds = 60, Label = "A" })).Result;
        var second = (await host.CallAsync<AcquireLockResponse>("tallatia.coordination.v1.ResourceLockService/AcquireLock",
            new AcquireLockRequest { LockId = "build/main", OwnerId = "b", LeaseSeconds = 60, Label = "B" })).Result;
        // ListLocks filters by the "build/" prefix and must show a as holder with one owner
        // waiting.
        var listed = await host.CallAsync<ListLocksResponse>("tallatia.coordination.v1.ResourceLockService/ListLocks", new ListLocksRequest { Prefix = "build/" });
        // The release names the holder and the epoch it was granted. Afterwards b holds the lock
        // with the epoch raised by one: a first epoch E gives b epoch E + 1.
        var released = await host.CallAsync<ReleaseLockResponse>("tallatia.coordination.v1.ResourceLockService/ReleaseLock",
            new ReleaseLockRequest { LockId = "build/main", OwnerId = "a", Epoch = first.Epoch });
        var handedOver = (await host.CallAsync<GetLockStatusResponse>("tallatia.coordination.v1.ResourceLockService/GetLockStatus",
            new GetLockStatusRequest { LockId = "build/main", OwnerId = "b" })).Result;

        Assert.Equal(("Holding", "Queued", 1), (first.Status, second.Status, second.Position));
        Assert.Equal(("a", 1), (listed.Locks.Single().HolderOwnerId, listed.Locks.Single().QueueLength));
        Assert.True(released.Released);
        Assert.Equal(("Holding", first.Epoch + 1), (handedOver.Status, handedOver.Epoch));
    }

    [Fact]
    public async Task Scheduled_plan_created_for_a_project_is_listed_and_one_without_a_title_refused()
    {
        var (project, _) = await CreateProjectAsync("plans");
        // Plan builds a once-only schedule one day ahead and puts the given key/value pairs into a
        // protobuf Struct payload; ToDictionary throws if a key is repeated.
        ScheduledPlanSaveRequest Plan(params (string Key, string Value)[] payload) => new()
        {
            Type = "proposal", Scope = "team", Name = "Nightly", Enabled = true,
            Schedule = new ScheduledPlanScheduleDto { Mode = "once", RunAt = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow.AddDays(1)) },
            Payload = Value.ForStruct(new Struct { Fields = { payload.ToDictionary(pair => pair.Key, pair => Value.ForString(pair.Value)) } }),
        };

        var created = (await host.CallAsync<CreateScheduledPlanResponse>("tallatia.community.v1.ScheduledPlansService/CreateScheduledPlan",
            new CreateScheduledPlanRequest { Body = Plan(("projectId", project.Id), ("title", "Nightly review")) })).Result;
        // The same plan without a title key is refused with "Scheduled plan is invalid". The list
        // for the project then holds only the created plan, so the refused one was not stored.
        var refused = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<CreateScheduledPlanResponse>(
            "tallatia.community.v1.ScheduledPlansService/CreateScheduledPlan", new CreateScheduledPlanRequest { Body = Plan(("projectId", project.Id)) }));
        var plans = (await host.CallAsync<ListScheduledPlansResponse>("tallatia.community.v1.ScheduledPlansService/ListScheduledPlans",
            new ListScheduledPlansRequest { ProjectId = project.Id })).Result;

        // The created plan's ProjectId must match the projectId passed inside the payload.
        Assert.Equal(project.Id, created.ProjectId);
        Assert.Equal(created.Id, Assert.Single(plans).Id);
        Assert.Contains("Scheduled plan is invalid", refused.Message);
    }

    [Fact]
    public async Task Added_task_source_folder_is_listed_with_the_built_in_ones()
    {
        // A fresh project folder serves as the task source folder; only its path is used here.
        var (_, folder) = await CreateProjectAsync("source");

        var added = (await host.CallAsync<AddCalreroTaskSourceResponse>("tallatia.community.v1.CalreroTaskSourcesService/AddCalreroTaskSource",
            new AddCalreroTaskSourceRequest { Body = new AddCalreroTaskSourceRequestDto { Path = folder, DisplayName = "Mine" } })).Result;
        var sources = (await host.CallAsync<ListCalreroTaskSourcesResponse>("tallatia.community.v1.CalreroTaskSourcesService/ListCalreroTaskSources",
            new ListCalreroTaskSourcesRequest())).Result;

        Assert.True(added.Succeeded);
        // The added source must be listed under its returned id with the same folder, marked
        // removable and of kind folder, among whatever built-in sources exist.
        Assert.Contains(sources.Items, source => source.Id == added.SourceId && source.Path == folder && source.Removable && source.SourceKind == "folder");
    }

    [Fact]
    public async Task Installed_community_preset_is_listed_and_offered_as_a_preset_task()
    {
        // The archive is built in memory. leaveOpen keeps the MemoryStream usable after the
        // ZipArchive is disposed, and that disposal at the end of the using block writes the zip's
        // central directory, which must happen before ToArray reads the bytes.
        var archive = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        using (var writer = new StreamWriter(zip.CreateEntry("triage/manifest.json").Open()))
        {
            // The manifest sits inside a triage folder, and its panel title is a key that the
            // en-US locale bundle resolves.
            writer.Write("""
                {"id":"triage","version":"1.0.0","scriptKey":"hagitask.triage","displayName":"Triage","title":"Triage","panel":{"title":{"key":"panel.title"},"sections":[{"id":"main",
                 "layout":"stack","fields":[{"id":"goal","renderer":"text","label":{"en-US":"Goal"},"output":"goal"}]}]},
                 "inputBindings":[{"input":"goal","required":true}],"localeBundles":[{"locale":"en-US","strings":{"panel.title":"Triage issues"}}]}
                """);
        }

        var installed = (await host.CallAsync<InstallCommunityPresetResponse>("tallatia.community.v1.CommunityPresetsService/InstallCommunityPreset",
            new InstallCommunityPresetRequest { Body = new CommunityPresetInstallRequestDto { ArchiveBase64 = Convert.ToBase64String(archive.ToArray()), Publisher = "tests" } })).Result;
        var presets = (await host.CallAsync<ListCommunityPresetsResponse>("tallatia.community.v1.CommunityPresetsService/ListCommunityPresets",
            new ListCommunityPresetsRequest())).Result;
        var catalog = (await host.CallAsync<GetPresetTaskCatalogResponse>("tallatia.community.v1.PresetTasksService/GetPresetTaskCatalog",
            new GetPresetTaskCatalogRequest())).Result;

        Assert.True(installed.Succeeded, installed.Error);
        Assert.Contains(presets.Items, preset => preset.PresetId == "triage" && preset.Publisher == "tests" && preset.IsRemovable);
        Assert.Contains(presets.Items, preset => preset.PresetId == "create-proposal" && preset.SourceKind == "system");
        // The catalog title is "Triage issues", the en-US string for panel.title, not the
        // manifest's own title "Triage". The system preset create-proposal must be listed next to
        // the installed one.
        Assert.Contains(catalog.Items, item => item.Id == "triage" && item.Title == "Triage issues");
    }

    [Fact]
    public async Task GitHub_status_without_a_gh_login_names_the_remedy()
    {
        // The test expects the gh command to be present but not logged in. It asserts availability
        // true, authentication false, error code gh_not_logged_in and "gh auth login" as the
        // remedy.
        var status = (await host.CallAsync<GetGitHubAuthStatusResponse>("tallatia.community.v1.GitHubAuthService/GetGitHubAuthStatus", new GetGitHubAuthStatusRequest())).Result;

        Assert.True(status.GhAvailable);
        Assert.False(status.IsAuthenticated);
        Assert.Equal(("gh_not_logged_in", "gh auth login"), (status.ErrorCode, status.RemediationCommand));
    }

    [Fact]
    public async Task Soul_and_trait_marketplaces_answer_that_they_moved()
    {
        // Both marketplace calls fail, and each service's reason arrives in the exception message
        // as a grpc-message entry.
        var souls = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<ListSoulMarketplaceItemsResponse>(
            "tallatia.community.v1.SoulMarketplaceService/ListSoulMarketplaceItems", new ListSoulMarketplaceItemsRequest()));
        var traits = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<ListTraitMarketplaceItemsResponse>(
            "tallatia.community.v1.TraitMarketplaceService/ListTraitMarketplaceItems", new ListTraitMarketplaceItemsRequest()));

        Assert.Contains("grpc-message=SOUL Marketplace endpoint deprecated", souls.Message);
        Assert.Contains("grpc-message=Trait Marketplace endpoint deprecated", traits.Message);
    }

    [Fact]
    public async Task Steam_achievements_are_refused_while_the_integration_is_disabled()
    {
        // The achievements call fails, and the exception message carries the disabled-integration
        // reason as its grpc-message.
        var refused = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<ListAchievementsResponse>(
            "tallatia.platform.v1.SteamService/ListAchievements", new ListAchievementsRequest()));

        Assert.Contains("grpc-message=Steam integration is disabled", refused.Message);
    }

    [Fact]
    public async Task Images_of_an_unknown_session_are_not_found()
    {
        // A new random Guid names no session, so the call fails with grpc-status 5, the gRPC
        // NOT_FOUND code. A known session with no images gets an empty list instead, as the
        // sessions test below checks.
        var missing = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<GetSessionImagesResponse>(
            "tallatia.config.v1.ImagesService/GetSessionImages", new GetSessionImagesRequest { SessionId = Guid.NewGuid().ToString() }));

        Assert.Contains("grpc-status=5", missing.Message);
    }

    [Fact]
    public async Task Scope_suggestion_refuses_a_blank_request_and_an_agent_answer_without_a_choice()
    {
        var (project, _) = await CreateProjectAsync("scope");
        // Suggest sends the given text with this test's project id. A blank " " fails with status
        // 3 (INVALID_ARGUMENT). A real request fails with status 10 (ABORTED).
        Task<SuggestScopeSelectionResponse> Suggest(string text) => host.CallAsync<SuggestScopeSelectionResponse>(
            "tallatia.session.v1.SessionScopeService/SuggestScopeSelection", new SuggestScopeSelectionRequest { RequestText = text, ProjectId = project.Id });

        var blank = await Assert.ThrowsAsync<GrpcCallException>(() => Suggest(" "));
        var echoed = await Assert.ThrowsAsync<GrpcCallException>(() => Suggest("fix the login page"));

        Assert.Contains("grpc-status=3", blank.Message);
        Assert.Contains("grpc-status=10", echoed.Message);
    }

    [Fact]
    public async Task Container_settings_report_the_data_folder_from_where_the_host_runs()
    {
        var settings = (await host.CallAsync<GetContainerSettingsResponse>("tallatia.platform.v1.SystemService/GetContainerSettings", new GetContainerSettingsRequest())).Result;

        // Path.GetFullPath resolves "data" against the test process's current directory, and the
        // host runs in this same process. The reported folder must therefore be "data" under the
        // directory the host runs from.
        Assert.Equal(Path.GetFullPath("data"), settings.DataDir);
    }

    [Fact]
    public async Task Opened_sessions_of_a_project_are_listed_valid_to_start_and_renamed()
    {
        var (project, _) = await CreateProjectAsync("sessions");

        // A chat session and a proposal session are opened in the same project; the proposal must
        // start with status Init.
        var chat = (await host.CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession",
            new OpenChatSessionRequest { Body = new CreateChatSessionRequest { Title = "Chat one", ProjectId = project.Id } })).Result;
        var proposal = (await host.CallAsync<OpenSessionResponse>("tallatia.session.v1.SessionsService/OpenSession", new OpenSessionRequest
        {
            Body = new CreateSessionRequest { Title = "Login", ChiefComplaint = "Add a login page", Type = "Proposal", ProjectId = project.Id },
        })).Result;
        var listed = (await host.CallAsync<ListSessionsResponse>("tallatia.session.v1.SessionsService/ListSessions", new ListSessionsRequest { ProjectId = project.Id })).Result;
        var start = (await host.CallAsync<ValidateSessionStartResponse>("tallatia.session.v1.SessionProposalService/ValidateSessionStart",
            new ValidateSessionStartRequest { SessionId = proposal.SessionId })).Result;
        // The name correction uses method custom with "add-login", and the GetSession read
        // afterwards must show the same ProposalName, so the correction is stored.
        var renamed = await host.CallAsync<CorrectProposalNameResponse>("tallatia.session.v1.SessionWorkspaceService/CorrectProposalName", new CorrectProposalNameRequest
        {
            SessionId = proposal.SessionId, Body = new CorrectProposalNameRequestDto { NewProposalName = "add-login", CorrectionMethod = "custom" },
        });
        var read = (await host.CallAsync<GetSessionResponse>("tallatia.session.v1.SessionsService/GetSession", new GetSessionRequest { SessionId = proposal.SessionId })).Result;
        // This session exists, so its images call succeeds with an empty list rather than failing
        // like the unknown session above.
        var images = await host.CallAsync<GetSessionImagesResponse>("tallatia.config.v1.ImagesService/GetSessionImages", new GetSessionImagesRequest { SessionId = chat.SessionId });

        Assert.Equal(("Chat", "Proposal", "Init"), (chat.Type, proposal.Type, proposal.Status));
        // Both id lists are sorted before comparing, so the test does not depend on the order
        // ListSessions returns.
        Assert.Equal(new[] { proposal.SessionId, chat.SessionId }.Order(), listed.Sessions.Select(session => session.SessionId).Order());
        Assert.True(start.IsValid);
        Assert.Equal(("add-login", "add-login"), (renamed.Result.NewProposalName, read.ProposalName));
        Assert.Empty(images.Result);
    }

    [Fact]
    public async Task An_archived_chat_session_is_left_out_of_the_active_session_list()
    {
        var (project, _) = await CreateProjectAsync("archived");
        var chat = (await host.CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession",
            new OpenChatSessionRequest { Body = new CreateChatSessionRequest { Title = "Done", ProjectId = project.Id } })).Result;

        // Archiving is one-way; the session's next call is handled after it.
        await host.CallAsync<ArchiveChatSessionResponse>("tallatia.session.v1.SessionsService/ArchiveChatSession", new ArchiveChatSessionRequest { SessionId = chat.SessionId });
        // After archiving, the status reads Archived. ActiveOnly leaves the session out, while the
        // plain list still returns it as the project's only session.
        var archived = (await host.CallAsync<GetSessionResponse>("tallatia.session.v1.SessionsService/GetSession", new GetSessionRequest { SessionId = chat.SessionId })).Result;
        var active = (await host.CallAsync<ListSessionsResponse>("tallatia.session.v1.SessionsService/ListSessions",
            new ListSessionsRequest { ProjectId = project.Id, ActiveOnly = true })).Result;
        var all = (await host.CallAsync<ListSessionsResponse>("tallatia.session.v1.SessionsService/ListSessions", new ListSessionsRequest { ProjectId = project.Id })).Result;

        Assert.Equal("Archived", archived.Status);
        Assert.Empty(active.Sessions);
        Assert.Equal(chat.SessionId, Assert.Single(all.Sessions).SessionId);
    }

    [Fact]
    public async Task Quick_action_runs_its_script_with_parameters_in_the_project_folder()
    {
        var (project, folder) = await CreateProjectAsync("quick");

        // {word} in the command is replaced by the "word" parameter. The redirection and ';' need
        // a shell, and made.txt appears in the project folder, so the command runs there.
        var result = (await host.CallAsync<ExecuteQuickActionResponse>("tallatia.config.v1.QuickActionsService/ExecuteQuickAction", new ExecuteQuickActionRequest
        {
            Body = new QuickActionCommand { ProjectId = project.Id, Command = "echo {word} > made.txt; cat made.txt", Parameters = { ["word"] = "hello" }, CorrelationId = "c1" },
        })).Result;

        Assert.True(result.Success, result.Error);
        // Output is trimmed because echo adds a trailing newline, and the CorrelationId sent is
        // echoed back.
        Assert.Equal(("hello", "c1"), (result.Output.Trim(), result.CorrelationId));
        Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "made.txt")).Trim());
    }

    [Fact]
    public async Task Created_project_is_in_the_aggregated_data_with_its_repository()
    {
        var (project, folder) = await CreateProjectAsync("aggregate");

        // ForceRefresh is set on the request. Single with a predicate needs exactly one entry with
        // this project id, while other tests' projects may also be listed; its path must be the
        // folder.
        var data = (await host.CallAsync<GetAggregatedDataResponse>("tallatia.platform.v1.StatisticsService/GetAggregatedData", new GetAggregatedDataRequest { ForceRefresh = true })).Result;

        var aggregated = Assert.Single(data.Projects, item => item.Id == project.Id);
        Assert.Equal(folder, aggregated.Path);
    }

    [Fact]
    public async Task Planning_direction_defaults_written_are_read_back()
    {
        const string service = "tallatia.config.v1.PlanningDirectionDefaultsService/";
        // The defaults are fetched and changed in place so that the first agent CLI keeps only its
        // last enabled direction. Indexing with [0] and [^1] throws unless there is at least one
        // CLI with at least one direction.
        var defaults = (await host.CallAsync<GetPlanningDirectionDefaultsResponse>(service + "GetPlanningDirectionDefaults", new GetPlanningDirectionDefaultsRequest())).Result;
        var first = defaults.AgentClis[0];
        var kept = first.EnabledDirections[^1];
        first.EnabledDirections.Clear();
        first.EnabledDirections.Add(kept);

        // The whole changed object is sent back, so every other CLI is resent unchanged. The read
        // must show only the kept direction for that CLI and the same number of CLIs.
        await host.CallAsync<UpdatePlanningDirectionDefaultsResponse>(service + "UpdatePlanningDirectionDefaults", new UpdatePlanningDirectionDefaultsRequest { Body = defaults });
        var read = (await host.CallAsync<GetPlanningDirectionDefaultsResponse>(service + "GetPlanningDirectionDefaults", new GetPlanningDirectionDefaultsRequest())).Result;

        Assert.Equal([kept], read.AgentClis.Single(entry => entry.AgentCli == first.AgentCli).EnabledDirections);
        Assert.Equal(defaults.AgentClis.Count, read.AgentClis.Count);
    }

    [Fact]
    public async Task Created_vault_is_listed_and_lists_the_files_of_its_folder()
    {
        // The vault folder lies inside the home and holds one markdown file before the vault is
        // created.
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "notes")).FullName;
        File.WriteAllText(Path.Combine(folder, "todo.md"), "- write tests");

        var vault = (await host.CallAsync<CreateVaultResponse>("tallatia.project.v1.VaultService/CreateVault",
            new CreateVaultRequest { Body = new CreateVaultBody { Name = "Notes", Type = "folder", PhysicalPath = folder } })).Result;
        var vaults = (await host.CallAsync<ListVaultsResponse>("tallatia.project.v1.VaultService/ListVaults", new ListVaultsRequest())).Result;
        var files = (await host.CallAsync<GetVaultFilesResponse>("tallatia.project.v1.VaultService/GetVaultFiles", new GetVaultFilesRequest { Id = vault.Id })).Result;

        Assert.Contains(vaults.Items, item => item.Id == vault.Id && item.Name == "Notes" && item.PhysicalPath == folder);
        Assert.Equal(("ready", 1), (files.Status, files.TotalFileCount));
        Assert.Equal("todo.md", Assert.Single(files.Items).FileName);
    }

    [Fact]
    public async Task Git_config_written_is_read_back()
    {
        // The update sets monitoring options and one selected profile; the read must return the
        // monitored repository limit of 7 and that profile's email.
        var update = new GitConfigUpdateRequest
        {
            Monitoring = new GitConfigMonitoringDto { AutoRefreshEnabled = true, MaxMonitoredRepositories = 7 },
            Profiles = new GitConfigProfilesDto { Items = { new GitConfigProfileDto { Id = "p1", Name = "Tests", Email = "tests@example.invalid" } }, LastSelectedId = "p1" },
        };

        await host.CallAsync<UpdateGitConfigResponse>("tallatia.project.v1.GitConfigService/UpdateGitConfig", new UpdateGitConfigRequest { Body = update });
        var read = (await host.CallAsync<GetGitConfigResponse>("tallatia.project.v1.GitConfigService/GetGitConfig", new GetGitConfigRequest())).Result;

        Assert.Equal(7, read.Monitoring.MaxMonitoredRepositories);
        Assert.Contains(read.Profiles.Items, profile => profile.Email == "tests@example.invalid");
    }

    [Fact]
    public async Task Messages_of_a_fresh_chat_session_are_an_empty_first_page()
    {
        var (project, _) = await CreateProjectAsync("chat");
        var chat = (await host.CallAsync<OpenChatSessionResponse>("tallatia.session.v1.SessionsService/OpenChatSession",
            new OpenChatSessionRequest { Body = new CreateChatSessionRequest { Title = "Chat", ProjectId = project.Id } })).Result;

        var messages = (await host.CallAsync<GetSessionMessagesResponse>("tallatia.session.v1.SessionMessagingService/GetSessionMessages",
            new GetSessionMessagesRequest { SessionId = chat.SessionId })).Result;

        // No page is requested, so the reply must default to page 1 with page size 50. A fresh
        // session has 0 messages in total.
        Assert.Equal((chat.SessionId, 1, 50, 0), (messages.SessionId, messages.Page, messages.PageSize, messages.TotalCount));
        Assert.Empty(messages.Messages);
    }

    [Fact]
    public async Task Docs_presets_are_proxied_from_the_catalogue_and_a_leaving_path_refused()
    {
        const string service = "tallatia.community.v1.DocsPresetsService/";
        // The preset index file holds just "{}", and the index call only has to succeed.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(host.Catalogue, "docs-presets")).FullName, "index.json"), "{}");

        await host.CallAsync<GetDocsPresetIndexResponse>(service + "GetDocsPresetIndex", new GetDocsPresetIndexRequest());
        // design/claude.json was never written, so that call fails with status 5 (NOT_FOUND).
        var missing = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<GetDocsProviderPresetResponse>(
            service + "GetDocsProviderPreset", new GetDocsProviderPresetRequest { PresetType = "design", ProviderFileName = "claude.json" }));
        // A ".." preset type would step out of the presets folder. It is answered with status 3
        // (INVALID_ARGUMENT) rather than 5.
        var leaving = await Assert.ThrowsAsync<GrpcCallException>(() => host.CallAsync<GetDocsProviderPresetResponse>(
            service + "GetDocsProviderPreset", new GetDocsProviderPresetRequest { PresetType = "..", ProviderFileName = "index.json" }));

        Assert.Contains("grpc-status=5", missing.Message);
        Assert.Contains("grpc-status=3", leaving.Message);
    }

    /// <summary>
    /// Creates a git repository under home/projects/&lt;name&gt;, leaves one uncommitted file in it
    /// and registers it as a project over gRPC, returning the reply with the absolute folder path.
    /// Each test passes its own name because the home is shared.
    /// </summary>
    private async Task<(ProjectDto Project, string Folder)> CreateProjectAsync(string name)
    {
        // FullName is the absolute path, which later assertions compare with the paths the
        // services return.
        var folder = Directory.CreateDirectory(Path.Combine(host.Home, "projects", name)).FullName;
        // The repository starts on branch main. User name and email are set in the repository
        // itself so that commits made through the service have an identity.
        Git(folder, "init -q -b main");
        Git(folder, "config user.name Tests");
        Git(folder, "config user.email tests@example.invalid");
        // readme.md stays untracked, so every new project starts with uncommitted changes.
        File.WriteAllText(Path.Combine(folder, "readme.md"), name);
        var project = (await host.CallAsync<CreateProjectResponse>("tallatia.project.v1.ProjectService/CreateProject",
            new CreateProjectRequest { Body = new CreateProjectDto { Name = name, Path = folder } })).Result;
        return (project, folder);
    }

    /// <summary>
    /// Starts git with the given arguments in the folder and returns its trimmed standard output.
    /// Output is read to the end before WaitForExit, since waiting first could block if the output
    /// filled the pipe.
    /// </summary>
    private static string Git(string folder, string arguments)
    {
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("git", arguments)
        {
            WorkingDirectory = folder, RedirectStandardOutput = true,
        })!;
        var output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }
}
