using System.Net;
using System.Reflection;
using System.Text;
using CalsaBex.Application;
using CalsaBex.Application.LicenseClients;
using CalsaBex.Application.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace CalsaBex.Tests;

public class AppTests
{
    /// <summary>
    /// Answers every request with the same JSON and counts the requests, so a fact can prove a
    /// lookup was skipped or cached.
    /// </summary>
    private sealed class AnsweringHandler(string json) : HttpMessageHandler
    {
        public int Calls { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }

    /// <summary>
    /// Hands out clients over one shared handler and never disposes it, so the handler's call count
    /// stays readable after the client is used.
    /// </summary>
    private sealed class HandlerFactory(HttpMessageHandler handler) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
    }

    /// <summary>
    /// A null serverUrl leaves the license server address unset; concurrency options stay at their
    /// defaults.
    /// </summary>
    private static LicenseServerClient LicenseClient(string? serverUrl, HttpMessageHandler handler)
        => new(new HandlerFactory(handler),
            Options.Create(new LicenseOptions { ServerUrl = serverUrl }),
            Options.Create(new SessionConcurrencyOptions()),
            TimeProvider.System,
            NullLogger<LicenseServerClient>.Instance);

    [Fact]
    public async Task License_without_server_address_keeps_the_free_tier_and_asks_nobody()
    {
        var handler = new AnsweringHandler("""{"valid":true,"maxConcurrentSessions":50}""");
        var info = await LicenseClient(null, handler).GetLicenseInfoAsync();

        // With no server address the client stays on the free tier of 3 sessions from the
        // "baseline" source, even though the handler would grant 50.
        Assert.False(info.HasValidLicense);
        Assert.Equal(3, info.MaxConcurrentSessions);
        Assert.Equal("baseline", info.EffectiveConcurrencySource);
        // Zero calls proves no request is made when no address is configured.
        Assert.Equal(0, handler.Calls);
    }

    [Theory]
    [InlineData("""{"valid":false,"maxConcurrentSessions":0,"reason":"no-license"}""", "no-license")]
    [InlineData("""{"valid":true,"maxConcurrentSessions":50,"expiresAtUtc":"2020-01-01T00:00:00Z"}""", "license-expired")]
    [InlineData("""{"valid":true,"maxConcurrentSessions":0}""", "license-refused")]
    public async Task License_refused_expired_or_limitless_answers_keep_the_free_tier(string answer, string reason)
    {
        var info = await LicenseClient("http://license.test/", new AnsweringHandler(answer)).GetLicenseInfoAsync();

        Assert.False(info.HasValidLicense);
        Assert.Equal(3, info.MaxConcurrentSessions);
        Assert.Equal(reason, info.EffectiveConcurrencyMetadata["reason"]);
    }

    [Fact]
    public async Task License_granted_by_the_server_sets_the_limit_and_is_reused()
    {
        var handler = new AnsweringHandler("""{"valid":true,"maxConcurrentSessions":12,"expiresAtUtc":"2999-01-01T00:00:00Z"}""");
        var client = LicenseClient("http://license.test", handler);

        // The granted limit of 12 comes from the server, and the expiry lies far in the future.
        Assert.Equal(12, await client.GetMaxConcurrentSessionsAsync());
        Assert.True(await client.HasValidLicenseAsync());
        // Both queries are served by a single request, so the license answer is cached.
        Assert.Equal(1, handler.Calls);
    }

    [Fact]
    public void Legacy_save_migration_moves_old_data_folders_into_the_active_save_once()
    {
        var root = Directory.CreateTempSubdirectory("app-save").FullName;
        // The legacy layout puts messages and quavazo-statistics under data/; cache is also
        // created there and is expected to stay where it is.
        Directory.CreateDirectory(Path.Combine(root, "data", "messages"));
        File.WriteAllText(Path.Combine(root, "data", "messages", "m.db"), "x");
        Directory.CreateDirectory(Path.Combine(root, "data", "quavazo-statistics"));
        Directory.CreateDirectory(Path.Combine(root, "data", "cache"));
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(root, "data") })
            .Build();

        var result = LegacySaveMigrationStartupTask.Run(configuration, null);

        Assert.Equal("save0", result.Layout.ActiveSaveId);
        // Message data moves to saves/save0/data, while quavazo-statistics goes to the config side
        // of the save.
        Assert.True(File.Exists(Path.Combine(root, "saves", "save0", "data", "messages", "m.db")));
        Assert.True(Directory.Exists(Path.Combine(root, "saves", "save0", "config", "quavazo-statistics")));
        Assert.True(Directory.Exists(Path.Combine(root, "data", "cache")));
        Assert.True(File.Exists(Path.Combine(root, "saves", "save0", "active.json")));
        // Config file names resolve inside the active save's config folder.
        Assert.Equal(Path.Combine(root, "saves", "save0", "config", "tallatia.db"), result.Layout.ResolveConfigPath("tallatia.db"));
        // A second run returns the same result instance, so the migration happens once per
        // process.
        Assert.Same(result, LegacySaveMigrationStartupTask.Run(configuration, null));
    }

    [Fact]
    public void Soul_marketplace_builds_every_combination_from_the_embedded_catalog()
    {
        var provider = new SoulMarketplaceCatalogProvider();

        // The embedded catalog yields 500 entries.
        Assert.Equal(500, provider.GetAll().Count);
        // Lookup trims the id and ignores case, and the stored catalog id is lowercase.
        var entry = provider.FindById(" SOUL-07-03 ");
        Assert.NotNull(entry);
        Assert.Equal("soul-07-03", entry.SoulCatalogId);
        Assert.Contains(entry.MainCatalogName, entry.Soul);
        Assert.All(provider.Query(null, entry.StyleType), item => Assert.Equal(entry.StyleType, item.StyleType));
    }

    [Fact]
    public void Built_in_skill_catalog_lists_skill_folders_with_their_lock_entries()
    {
        var root = Directory.CreateTempSubdirectory("app-skills").FullName;
        // ".hidden" has a SKILL.md, but the listing below leaves it out, so dot folders are
        // skipped.
        foreach (var slug in new[] { "review", "plain", ".hidden" })
        {
            Directory.CreateDirectory(Path.Combine(root, slug));
            File.WriteAllText(Path.Combine(root, slug, "SKILL.md"), "# skill");
        }

        // This folder has no SKILL.md, so it is not listed as a skill.
        Directory.CreateDirectory(Path.Combine(root, "not-a-skill"));
        // The lock entry's slug is "REVIEW", yet it attaches to the "review" folder, so lock slugs
        // match without regard to case.
        File.WriteAllText(Path.Combine(root, "built-in-skills.lock.json"),
            """{"skills":[{"slug":"REVIEW","version":"1.2.0","source":{"type":"git"},"contentHash":"abc"}]}""");
        var catalog = new BuiltInSkillCatalog(
            Options.Create(new BuiltInSkillsOptions { Mode = BuiltInSkillsMode.Source, SourceRoot = root }),
            new HostingEnvironment { ContentRootPath = "/" },
            NullLogger<BuiltInSkillCatalog>.Instance);

        var skills = catalog.GetSkills();

        // Skills are sorted by slug; "plain" has no lock entry, so its version is null.
        Assert.Equal(["plain", "review"], skills.Select(skill => skill.Slug));
        Assert.Null(skills[0].Version);
        Assert.Equal(("1.2.0", "git", "abc"), (skills[1].Version, skills[1].SourceType, skills[1].ContentHash));
    }

    private sealed class StoredSteam(SteamConfigurationState state) : ISteamConfigurationStore
    {
        public Task<SteamConfigurationState> GetAsync(CancellationToken cancellationToken = default) => Task.FromResult(state);

        public Task<SteamConfigurationState> SaveAsync(SteamConfigurationUpdate update, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class ReversingProtector : ISteamCredentialProtector
    {
        /// <summary>
        /// Reversal is its own inverse, so Unprotect(Protect(x)) == x. The stored value "yek"
        /// unprotects to "key", which the fact expects to reach the web API.
        /// </summary>
        public string Protect(string apiKey) => new(apiKey.Reverse().ToArray());

        public string Unprotect(string protectedApiKey) => new(protectedApiKey.Reverse().ToArray());
    }

    /// <summary>
    /// Returns a fixed achievement list and records the configuration it was called with.
    /// </summary>
    private sealed class SteamWebApi(params SteamRemoteAchievement[] achievements) : ISteamWebApiClient
    {
        public SteamEffectiveConfiguration? Used { get; private set; }

        public Task<IReadOnlyList<SteamRemoteAchievement>> GetPlayerAchievementsAsync(SteamEffectiveConfiguration configuration, CancellationToken cancellationToken = default)
        {
            Used = configuration;
            return Task.FromResult<IReadOnlyList<SteamRemoteAchievement>>(achievements);
        }
    }

    [Fact]
    public async Task Steam_unlock_is_confirmed_only_for_an_achieved_remote_achievement()
    {
        var webApi = new SteamWebApi(new SteamRemoteAchievement("FIRST_RUN", true), new SteamRemoteAchievement("LOCKED", false));
        // The stored user id " 7656 " wins over the configured "configured" once trimmed, and the
        // API key is the unprotected stored value.
        var client = new SteamPlatformClient(
            Options.Create(new SteamOptions { Enabled = true, AppId = 480, SteamUserId = "configured" }),
            new StoredSteam(new SteamConfigurationState(null, " 7656 ", "yek")),
            new ReversingProtector(),
            webApi,
            NullLogger<SteamPlatformClient>.Instance);

        // The lowercase name matches the remote "FIRST_RUN", so names are compared without regard
        // to case.
        await client.UnlockAchievementAsync("first_run");

        Assert.Equal(new SteamEffectiveConfiguration(480, "key", "7656"), webApi.Used);
        // The achievement exists remotely but is not achieved, so the unlock cannot be confirmed
        // and reports Unavailable.
        var error = await Assert.ThrowsAsync<SteamWebApiException>(() => client.UnlockAchievementAsync("LOCKED"));
        Assert.Equal(SteamErrorCodes.Unavailable, error.ErrorCode);
    }

    [Fact]
    public async Task Steam_without_a_stored_api_key_reports_incomplete_configuration()
    {
        var client = new SteamPlatformClient(
            Options.Create(new SteamOptions { Enabled = true, AppId = 480, SteamUserId = "user" }),
            new StoredSteam(new SteamConfigurationState(null, null, null)),
            new ReversingProtector(),
            new SteamWebApi(),
            NullLogger<SteamPlatformClient>.Instance);

        // With no stored API key, the Steam client reports incomplete configuration before any web
        // call.
        var error = await Assert.ThrowsAsync<SteamWebApiException>(() => client.GetPlayerAchievementsAsync());
        Assert.Equal(SteamErrorCodes.ConfigIncomplete, error.ErrorCode);
    }

    /// <summary>
    /// The task JSON includes a blank tag and takes the package URL as a parameter, so one template
    /// covers both the relative and the foreign case.
    /// </summary>
    private static string GalleryTask(string taskId, string packageUrl) => $$$"""
        {"taskId":"{{{taskId}}}","version":"1.0.0","name":{"en":"Review"},"summary":{"en":"Reviews code"},
         "category":"quality","tags":["a"," "],"publisher":"p","source":"s",
         "detailUrl":"/tasks/{{{taskId}}}.json","packageUrl":"{{{packageUrl}}}",
         "integrity":{"algorithm":"sha256","sha256":"{{{new string('a', 64)}}}"}}
        """;

    [Fact]
    public void Community_gallery_index_parses_tasks_and_rejects_foreign_package_urls()
    {
        var valid = $$"""{"schemaVersion":1,"generatedAt":"2026-01-01T00:00:00Z","publisher":" p ","tasks":[{{GalleryTask("review", "/packages/review.zip")}}]}""";

        Assert.True(CalreroTaskCommunityGalleryProtocol.TryParseIndex(valid, out var index, out _));
        var entry = Assert.Single(index.Tasks);
        // The publisher comes back trimmed, and the localized name is looked up with "EN" against
        // an "en" key, so lookups ignore case.
        Assert.Equal(("review", "p", "Review"), (entry.TaskId, index.Publisher, entry.Name["EN"]));
        // The whitespace-only tag is dropped.
        Assert.Equal(["a"], entry.Tags);

        var foreign = $$"""{"schemaVersion":1,"generatedAt":"2026-01-01T00:00:00Z","publisher":"p","tasks":[{{GalleryTask("review", "https://elsewhere.test/x.zip")}}]}""";
        // A package URL pointing at another host makes the whole index fail to parse, with an
        // error naming the unexpected URL.
        Assert.False(CalreroTaskCommunityGalleryProtocol.TryParseIndex(foreign, out _, out var error));
        Assert.Contains("unexpected package URL", error);
    }

    [Fact]
    public async Task Preset_catalog_loads_manifests_disables_broken_ones_and_builds_the_schema()
    {
        var root = Directory.CreateTempSubdirectory("app-presets").FullName;
        Directory.CreateDirectory(Path.Combine(root, "review"));
        // The manifest's id has surrounding spaces and a panel title given as a locale key; the
        // en-US bundle supplies the text for that key.
        File.WriteAllText(Path.Combine(root, "review", "manifest.json"), """
            {"id":" review ","scriptKey":"hagitask.review","title":"Review","panel":{"title":{"key":"panel.title"},"sections":[{"id":"main","layout":"stack",
              "fields":[{"id":"goal","renderer":"text","label":{"en-US":"Goal","zh-CN":"目标"},"output":"goal"}]}]},
             "inputBindings":[{"input":"goal","required":true}],
             "localeBundles":[{"locale":"en-US","strings":{"panel.title":"Review code"}}]}
            """);
        Directory.CreateDirectory(Path.Combine(root, "broken"));
        File.WriteAllText(Path.Combine(root, "broken", "manifest.json"), "{ not json");
        Directory.CreateDirectory(Path.Combine(root, "unkeyed"));
        // This manifest has no scriptKey, and the fact expects it to be disabled as invalid, like
        // the one with broken JSON.
        File.WriteAllText(Path.Combine(root, "unkeyed", "manifest.json"), """{"id":"unkeyed","title":"Unkeyed"}""");
        var provider = new PresetTaskCatalogProvider(
            Options.Create(new TaskPresetPluginOptions { PresetGroups = [new() { GroupId = "g", DirectoryPath = root, SourceKind = "bundled" }] }),
            NullLogger<PresetTaskCatalogProvider>.Instance);

        var snapshot = await provider.GetSnapshotAsync();

        // Lookup ignores case and trims ids, so "REVIEW" finds the " review " manifest.
        var preset = snapshot.Lookup("REVIEW").ActiveDefinition;
        Assert.NotNull(preset);
        Assert.Equal(("review", "g", "bundled"), (preset.Id, preset.GroupId, preset.SourceKind));
        // Asked for "en", the resolver returns the en-US bundle string for panel.title.
        Assert.Equal("Review code", preset.ResolveText("en", preset.Panel.Title, preset.Title));
        // A key found in no bundle falls back to the given title.
        Assert.Equal("Review", preset.ResolveText("en-US", PresetTaskTextValue.FromKey("missing"), preset.Title));
        Assert.Contains("disabled (invalid)", snapshot.Lookup("broken").BuildUnavailableMessage());
        Assert.Contains("disabled (invalid)", snapshot.Lookup("unkeyed").BuildUnavailableMessage());
        // A second call returns the same snapshot instance, so the catalog is loaded once and
        // cached.
        Assert.Same(snapshot, await provider.GetSnapshotAsync());
        // Labels are picked for the requested locale, so the zh-CN label comes back; title and
        // projectId are the required request fields.
        var schema = PresetTaskCreationSchemaBuilder.Build(preset, "zh-CN");
        Assert.Equal("目标", Assert.Single(schema.Parameters).Label);
        Assert.Equal(["title", "projectId"], schema.Request.RequiredFields);
    }

    [Fact]
    public async Task Vault_registry_keeps_entries_in_the_active_save_and_upserts_system_vaults()
    {
        var root = Directory.CreateTempSubdirectory("app-vaults").FullName;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(root, "data") })
            .Build();
        var store = new VaultRegistryStore(configuration, TimeProvider.System);

        var created = await store.CreateAsync("Notes", "folder", "/notes");
        var first = await store.UpsertSystemAsync("system-code", "Code", "code-ref", "/code");
        // Upserting the same system id again updates the physical path instead of adding a second
        // entry.
        var second = await store.UpsertSystemAsync("system-code", "Code", "code-ref", "/code2");

        Assert.True(first.Created);
        Assert.False(second.Created);
        // A separate store over the same configuration sees "/code2", which shows the registry is
        // persisted under DataDir; the lookup also ignores case.
        Assert.Equal("/code2", (await new VaultLookup(new VaultRegistryStore(configuration, TimeProvider.System)).FindAsync("SYSTEM-CODE"))!.PhysicalPath);
        Assert.True(await store.DeleteAsync(created.Id));
        // After the created folder vault is deleted, only the single system entry remains.
        Assert.Single(await store.ListAsync());
    }

    [Fact]
    public async Task Skill_install_command_runner_reports_exit_code_output_and_timeout()
    {
        var runner = new SkillInstallCommandRunner();
        var lines = new List<string?>();
        var environment = new Dictionary<string, string> { ["GREETING"] = "hi" };

        // The command prints to stdout and to stderr and exits with 3. Each output line is passed
        // to the progress callback, and the order is not fixed, so the lines are sorted before the
        // comparison.
        var done = await runner.ExecuteAsync(new SkillInstallCommandExecutionRequest(
            "sh", ["-c", "echo $GREETING; echo oops >&2; exit 3"], environment, TimeSpan.FromSeconds(10), 100,
            (progress, _) => { lines.Add(progress.LatestLine); return Task.CompletedTask; }));
        // sleep 5 runs past the 200 ms timeout, so the result is flagged as timed out.
        var slow = await runner.ExecuteAsync(new SkillInstallCommandExecutionRequest(
            "sh", ["-c", "sleep 5"], environment, TimeSpan.FromMilliseconds(200), 100));
        // An executable that does not exist fails to start, and a start error message is reported
        // instead of an exit code.
        var missing = await runner.ExecuteAsync(new SkillInstallCommandExecutionRequest(
            "/nonexistent/skills", [], environment, TimeSpan.FromSeconds(1), 100));

        Assert.Equal((true, false, 3), (done.Started, done.TimedOut, done.ExitCode));
        Assert.Contains("hi", done.Diagnostics);
        Assert.Equal(["hi", "oops"], lines.Order());
        Assert.True(slow.TimedOut);
        Assert.False(missing.Started);
        Assert.NotNull(missing.StartErrorMessage);
    }

    /// <summary>
    /// Passes only the host's PATH (or an empty string when it is unset), so CLI discovery searches
    /// exactly that path.
    /// </summary>
    private sealed class ProcessEnvironment : TallaTia.Libs.Core.Environment.IRuntimeEnvironmentResolver
    {
        public Task<IReadOnlyDictionary<string, string>> ResolveAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string> { ["PATH"] = Environment.GetEnvironmentVariable("PATH") ?? "" });
    }

    [Fact]
    public async Task Preset_requirement_check_finds_clis_on_path_and_reports_what_is_missing()
    {
        // The only skill directory is a new empty temp folder, so any skills requirement must
        // fail.
        var service = new PresetTaskRequirementCheckService(
            new ProcessEnvironment(),
            new TallaTia.Libs.Core.Discovery.CliExecutableResolver(),
            Options.Create(new PresetTaskRequirementCheckOptions { SkillDirectories = [Directory.CreateTempSubdirectory("app-req").FullName] }));
        var preset = new PresetTaskDefinition
        {
            Id = "p",
            Requirements =
            [
                new("cli", "shell", ["no-such-shell-xyz", "sh"]),
                new("skills", "review", []),
                new("agent", "robot", ["robot"])
            ]
        };

        var result = await service.CheckAsync(preset);

        Assert.False(result.AllPassed);
        Assert.Equal([true, false, false], result.Requirements.Select(item => item.Passed));
        // The failed requirements report their causes: no skill named "review" was found, and
        // "robot" is not a known agent.
        Assert.Equal(["skills-missing", "agent-unknown"], result.Requirements.Skip(1).Select(item => item.Diagnostics.Single().Code));
        // The "claude-code" agent name maps to the ClaudeCodeCli provider type.
        Assert.Equal(CalsaBex.Models.AIProviderType.ClaudeCodeCli, PresetTaskRequirementCheckService.ResolveProviderType("claude-code"));
    }

    [Fact]
    public async Task Voice_reminder_catalog_offers_valid_plugins_and_keeps_back_broken_or_too_new_ones()
    {
        var root = Directory.CreateTempSubdirectory("app-voices").FullName;
        // Writes a plugin folder with its manifest and, when withAsset is true, the a.mp3 file the
        // voice refers to.
        void Plugin(string folder, string json, bool withAsset)
        {
            Directory.CreateDirectory(Path.Combine(root, folder, "assets"));
            File.WriteAllText(Path.Combine(root, folder, "manifest.json"), json);
            if (withAsset) File.WriteAllText(Path.Combine(root, folder, "assets", "a.mp3"), "x");
        }

        const string voice = """[{"voiceId":"v","selectionKey":"k","assetFile":"a.mp3"}]""";
        Plugin("good", $$"""{"pluginId":"good","displayName":"Good","version":"1.0.0","voices":{{voice}}}""", true);
        // minApiVersion 9.0.0 is above the current API version 2.0.0, so this plugin is held back
        // as incompatible.
        Plugin("newer", $$"""{"pluginId":"newer","displayName":"Newer","version":"1.0.0","minApiVersion":"9.0.0","voices":{{voice}}}""", true);
        // The manifest names a.mp3, but the file is missing, so the plugin is marked as a manifest
        // error.
        Plugin("noasset", $$"""{"pluginId":"noasset","displayName":"No asset","version":"1.0.0","voices":{{voice}}}""", false);
        var options = Options.Create(new VoiceReminderPluginOptions
        {
            BundledPluginsDirectoryPath = root, PluginsDirectoryPath = Path.Combine(root, "none"), CurrentApiVersion = "2.0.0", EnableInMemoryCache = false
        });
        var loader = new VoiceReminderPluginLoader(
            new BundledVoiceReminderPluginProvider(options, NullLogger<BundledVoiceReminderPluginProvider>.Instance),
            new FilesystemVoiceReminderPluginProvider(options, NullLogger<FilesystemVoiceReminderPluginProvider>.Instance),
            new VoiceReminderPluginManifestValidator(options),
            NullLogger<VoiceReminderPluginLoader>.Instance);
        var service = new VoiceReminderCatalogService(loader, new Microsoft.Extensions.Caching.Memory.MemoryCache(Options.Create(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions())), options, NullLogger<VoiceReminderCatalogService>.Instance);

        var catalog = await service.GetCatalogAsync();

        Assert.Equal("good", Assert.Single(catalog.Plugins).PluginId);
        // Sorted by id, "newer" (incompatible) comes before "noasset" (manifest error).
        Assert.Equal(["disabled-incompatible", "disabled-manifest-error"], catalog.DisabledPlugins.OrderBy(plugin => plugin.PluginId).Select(plugin => plugin.Status));
        Assert.Equal("k", Assert.Single(catalog.Voices).SelectionKey);
    }

    private sealed class QuavazoHistory(params CalsaBex.DomainServices.QuavazoPublicHistoryRecord[] records) : CalsaBex.DomainServices.IQuavazoStatisticsRepository
    {
        public Task UpsertSnapshotAsync(CalsaBex.DomainServices.QuavazoStatisticsSnapshotWriteModel snapshot, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        /// <summary>
        /// Both ends of the range are inclusive, which the range builder relies on for the bucket
        /// at each end.
        /// </summary>
        public Task<IReadOnlyList<CalsaBex.DomainServices.QuavazoPublicHistoryRecord>> GetPublicHistoryAsync(DateTime startBucketUtc, DateTime endBucketUtc, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<CalsaBex.DomainServices.QuavazoPublicHistoryRecord>>(records.Where(r => r.BucketMinuteUtc >= startBucketUtc && r.BucketMinuteUtc <= endBucketUtc).ToList());

        /// <summary>
        /// Returns the newest record at or before the given bucket; the range builder uses it to
        /// seed the balance before the range.
        /// </summary>
        public Task<CalsaBex.DomainServices.QuavazoPublicHistoryRecord> GetLatestPublicHistoryAsync(DateTime atOrBeforeBucketUtc, CancellationToken cancellationToken = default)
            => Task.FromResult(records.Where(r => r.BucketMinuteUtc <= atOrBeforeBucketUtc).MaxBy(r => r.BucketMinuteUtc)!);
    }

    [Fact]
    public async Task Quavazo_range_series_carries_the_balance_before_the_range_and_across_gaps()
    {
        var t0 = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        CalsaBex.DomainServices.QuavazoPublicHistoryRecord At(int minute, long balance) => new() { BucketMinuteUtc = t0.AddMinutes(minute), Balance = balance, UpdatedAtUtc = t0.AddMinutes(minute) };
        // Records at minute -5 (balance 100), 2 (130) and 4 (90) relative to t0; only the first
        // lies before the range.
        var repository = new QuavazoHistory(At(-5, 100), At(2, 130), At(4, 90));

        var data = await QuavazoStatisticsRangeReportBuilder.BuildAsync(repository, t0, t0.AddMinutes(10), fillGapsForwardFromLatestBefore: true);

        // Minutes 0 and 1 carry 100 forward from the earlier record, minute 2 is 130, minute 3
        // carries 130 and minute 4 is 90. The series stops at the last recorded minute, not at the
        // end of the range.
        Assert.Equal([100L, 100, 130, 130, 90], data.PublicSeries.Select(point => point.Balance));
        Assert.Equal([true, true, false, true, false], data.PublicSeries.Select(point => point.IsFilled));
        // The current balance is the last point, 90, and the net change is 90 − 100 = −10 from the
        // carried-in opening balance.
        Assert.Equal((90L, -10L), (data.Summary.CurrentPublicBalance, data.Summary.NetChange));
    }
}

public class SessionRuntimeStartupResetTests
{
    [Fact]
    public async Task A_session_left_executing_is_settled_and_a_resting_one_is_left_alone()
    {
        var executing = new CalsaBex.DomainServices.Session(CalsaBex.Models.SessionId.New(), CalsaBex.Models.ProjectId.New(), CalsaBex.Models.SessionCode.From(1), "t", CalsaBex.Models.SessionType.Chat);
        // One session is left executing and the other is completed and inactive, so only the first
        // needs resetting.
        executing.SetExecuting();
        var resting = new CalsaBex.DomainServices.Session(CalsaBex.Models.SessionId.New(), CalsaBex.Models.ProjectId.New(), CalsaBex.Models.SessionCode.From(2), "t", CalsaBex.Models.SessionType.Chat);
        resting.MarkAsCompleted();
        resting.SetIsActive(false);
        // DispatchProxy.Create builds an ISessionRepository whose calls all go through Invoke on
        // the fake; the cast through object reaches the fake's lists.
        var repository = DispatchProxy.Create<CalsaBex.DomainServices.ISessionRepository, SessionRepositoryFake>();
        ((SessionRepositoryFake)(object)repository).Sessions.AddRange([executing, resting]);

        var result = await new SessionRuntimeStartupResetInitializer(repository, NullLogger<SessionRuntimeStartupResetInitializer>.Instance).InitializeAsync();

        // Of two sessions, one is a candidate and that one is normalized.
        Assert.Equal((1, 1), (result.CandidateCount, result.NormalizedCount));
        Assert.Equal((CalsaBex.Models.SessionStatus.Completed, false), (executing.Status, executing.IsActive));
        // Only the executing session is written back, so resting sessions cause no update.
        Assert.Equal([executing], ((SessionRepositoryFake)(object)repository).Updated);
    }

    public class SessionRepositoryFake : DispatchProxy
    {
        public List<CalsaBex.DomainServices.Session> Sessions { get; } = [];
        public List<CalsaBex.DomainServices.Session> Updated { get; } = [];

        /// <summary>
        /// Only GetListAsync and UpdateAsync are served, dispatched by method name; any other
        /// repository call throws, so unexpected use fails the fact. GetListAsync returns a copy of
        /// Sessions.
        /// </summary>
        protected override object? Invoke(System.Reflection.MethodInfo? targetMethod, object?[]? args) => targetMethod!.Name switch
        {
            "GetListAsync" => Task.FromResult(Sessions.ToList()),
            "UpdateAsync" => Task.FromResult(Record((CalsaBex.DomainServices.Session)args![0]!)),
            _ => throw new NotSupportedException(targetMethod.Name)
        };

        /// <summary>
        /// Records the updated session and returns it as the result of UpdateAsync.
        /// </summary>
        private CalsaBex.DomainServices.Session Record(CalsaBex.DomainServices.Session session)
        {
            Updated.Add(session);
            return session;
        }
    }
}
