/*
 * Checks the skill and task-source services on real temp folders and in-memory archives. The areas
 * covered are a user skill base with nested, invalid, conflicting, excluded and disabled skills,
 * conversion of gallery references into install references, installation of community preset
 * archives, added task-source folders and installs from the community gallery with hash checking.
 * The helpers write SKILL.md folders, build zip archives in memory and set up a preset catalog
 * with an active and a hidden community group. An HTTP handler that doubles as its own client
 * factory serves gallery files from a dictionary, so no network is used.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Skills.Discovery;
using Xunit;

namespace CalsaBex.Tests;

public class AppSkillsTests
{
    /// <summary>Only the frontend config folder is served; the stores under test need nothing else.</summary>
    private sealed class ConfigFolderVaults(string root) : ISystemManagedVaultService
    {
        public string GetFrontendConfigDirectoryPhysicalPath() => Path.Combine(root, "frontend-config");
        public Task<FrontendConfigDirectoryInfo> EnsureFrontendConfigDirectoryAsync(CancellationToken cancellationToken = default)
        {
            var directory = Directory.CreateDirectory(GetFrontendConfigDirectoryPhysicalPath()).FullName;
            return Task.FromResult(new FrontendConfigDirectoryInfo(directory, Path.Combine(directory, "config.yaml")));
        }
        public string GetProjectDataVaultPhysicalPath() => throw new NotSupportedException();
        public string GetPersonalDataVaultPhysicalPath() => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsureProjectDataVaultAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsurePersonalDataVaultAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public bool IsSystemManagedVaultId(string id) => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsureSystemManagedVaultAsync(string id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<VaultRegistryEntry>> EnsureBootstrapSystemManagedVaultsAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<VaultRegistryEntry>> EnsureAllSystemManagedVaultsAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public string GetScheduledPlansDirectoryPhysicalPath() => throw new NotSupportedException();
        public Task<ScheduledPlansDirectoryInfo> EnsureScheduledPlansDirectoryAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    /// <summary>
    /// A valid skill gets YAML front matter whose name is the folder's own name; an invalid one
    /// gets text with no front matter at all.
    /// </summary>
    private static void WriteSkill(string folder, bool valid = true)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "SKILL.md"), valid ? $"---\nname: {Path.GetFileName(folder)}\ndescription: does work\n---\nbody" : "no front matter");
    }

    /// <summary>
    /// The catalog has two community groups under root: "active", which is listed, and "disabled",
    /// which has IncludeInCatalog = false. The optional task-source registry is passed through so
    /// added source folders can feed the same catalog.
    /// </summary>
    private static PresetTaskCatalogProvider Catalog(string root, ICalreroTaskSourceRegistry? registry = null)
        => new(Options.Create(new TaskPresetPluginOptions
        {
            PresetGroups =
            [
                new TaskPresetPluginGroupOptions { GroupId = "community", DirectoryPath = Path.Combine(root, "community", "active"), SourceKind = "community", Optional = true },
                new TaskPresetPluginGroupOptions { GroupId = "community-disabled", DirectoryPath = Path.Combine(root, "community", "disabled"), SourceKind = "community", Optional = true, IncludeInCatalog = false }
            ]
        }), NullLogger<PresetTaskCatalogProvider>.Instance, registry);

    private static byte[] Zip(params (string Name, string Text)[] entries)
    {
        using var buffer = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, and disposing the
        // archive before ToArray is what writes the zip's central directory, so the returned bytes
        // form a complete archive.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, text) in entries)
            {
                // Each entry's writer is disposed before the next entry is created, because
                // ZipArchive in create mode allows only one open entry stream at a time.
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        return buffer.ToArray();
    }

    [Fact]
    public async Task Skill_base_lists_nested_skills_marks_invalid_and_built_in_conflicts_and_launches_only_ready_enabled_ones()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var builtIns = Path.Combine(root, "built-in");
        // A built-in "pdf" skill is set up here so that the user base's own "pdf" below clashes
        // with it.
        WriteSkill(Path.Combine(builtIns, "pdf"));
        var skillBase = Path.Combine(root, "base");
        WriteSkill(Path.Combine(skillBase, "review"));
        // This skill sits two levels deep (team/deploy), so it is found only by the recursive
        // scanner, and it is reported under its folder slug "deploy".
        WriteSkill(Path.Combine(skillBase, "team", "deploy"));
        WriteSkill(Path.Combine(skillBase, "broken"), valid: false);
        WriteSkill(Path.Combine(skillBase, "pdf"));
        // This skill sits under "old", which is excluded below, so it must not appear in the
        // listing.
        WriteSkill(Path.Combine(skillBase, "old", "legacy"));
        var catalog = new BuiltInSkillCatalog(
            Options.Create(new BuiltInSkillsOptions { PackagedRoot = builtIns }),
            new HostingEnvironment { ContentRootPath = root },
            NullLogger<BuiltInSkillCatalog>.Instance);
        var service = new UserSkillBaseService(
            new UserSkillBaseStore(new ConfigFolderVaults(root), NullLogger<UserSkillBaseStore>.Instance),
            new RecursiveSkillFolderScanner(new SkillFolderScanner()),
            catalog,
            NullLogger<UserSkillBaseService>.Instance);

        var added = await service.AddAsync(new AddUserSkillBaseRequestDto { Path = skillBase });
        // Excluding "old" rescans the base, so the excluded result already lacks "legacy".
        var excluded = await service.SetExcludedFoldersAsync(new SetUserSkillBaseExcludedFoldersRequestDto { BaseId = added.Base!.Id, Folders = ["old"] });
        // Disabling "review" leaves its status at Ready; the enabled flag is separate and only
        // filters GetReadySkills.
        var disabled = await service.SetEnabledAsync(new SetUserSkillEnabledRequestDto { BaseId = added.Base.Id, SkillSlug = "review", Enabled = false });

        Assert.True(added.Succeeded && excluded.Succeeded && disabled.Succeeded);
        // Statuses come from the result of the exclusion step, taken before "review" was disabled;
        // the assertion shows they still read Ready either way.
        var statuses = excluded.Base!.Skills.ToDictionary(skill => skill.Slug, skill => skill.Status);
        Assert.Equal(
            new Dictionary<string, string> { ["broken"] = UserSkillStatuses.Invalid, ["deploy"] = UserSkillStatuses.Ready, ["pdf"] = UserSkillStatuses.Conflict, ["review"] = UserSkillStatuses.Ready },
            statuses);
        // Only "deploy" is both Ready and enabled: "review" is disabled, "pdf" conflicts with the
        // built-in and "broken" is invalid.
        Assert.Equal(["deploy"], service.GetReadySkills().Select(skill => skill.Slug));
        // The team folder lies inside a base that is already registered, so adding it as a second
        // base is refused.
        Assert.False((await service.AddAsync(new AddUserSkillBaseRequestDto { Path = Path.Combine(skillBase, "team") })).Succeeded);
    }

    [Theory]
    [InlineData("acme/tools/lint", "info.sh", "lint", true, "acme/tools@lint")]
    [InlineData("acme/tools", "SKILLS.RO", "lint", true, "acme/tools@lint")]
    [InlineData("acme/tools/other", "info.sh", "lint", false, null)]
    [InlineData("acme/tools", "elsewhere", "lint", false, null)]
    [InlineData("acme/../x", "info.sh", "lint", false, null)]
    public void Gallery_skill_reference_becomes_the_skills_cli_install_reference(string id, string source, string slug, bool supported, string? reference)
    {
        var result = new SkillInstallReferenceNormalizer().Normalize(id, source, slug);

        Assert.Equal(supported, result.IsSupported);
        // Request is null for refused references, so the null-conditional gives the expected null
        // reference in those cases.
        Assert.Equal(reference, result.Request?.InstallReference);
    }

    [Fact]
    public async Task Community_preset_archive_installs_into_the_catalog_and_a_traversing_archive_is_refused()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var catalog = Catalog(root);
        var service = new CommunityPresetInstallationService(
            new CommunityPresetInstallationStore(catalog),
            new CommunityPresetArchiveValidator(),
            catalog,
            NullLogger<CommunityPresetInstallationService>.Instance);
        // The manifest sits under a top-level "review/" folder and declares the id "Review"; the
        // record below reports "review", so the id is lowercased on install.
        var archive = Zip(("review/manifest.json", """{"id":"Review","scriptKey":"hagitask.review","version":"1.0.0","displayName":"Review"}"""));

        var installed = await service.InstallAsync(new CommunityPresetInstallRequest(archive, ExpectedVersion: "1.0.0"));
        // An entry path that starts with "../" would leave the install folder, so the archive is
        // rejected.
        var traversing = await service.InstallAsync(new CommunityPresetInstallRequest(Zip(("../evil/manifest.json", "{}"))));
        var wrongHash = await service.InstallAsync(new CommunityPresetInstallRequest(archive, ExpectedSha256: new string('0', 64)));

        Assert.True(installed.Succeeded, installed.Error);
        // A freshly installed preset is enabled and records the version from its manifest
        // ("1.0.0").
        Assert.Equal(("review", "1.0.0", true), (installed.Record!.PresetId, installed.Record.Version, installed.Record.Enabled));
        // The install is immediately visible in the catalog snapshot, so installing refreshes the
        // shared catalog.
        Assert.NotNull((await catalog.GetSnapshotAsync()).FindById("review"));
        Assert.False(traversing.Succeeded);
        Assert.False(wrongHash.Succeeded);
        // Installed community presets are listed as local tasks and marked removable.
        Assert.Contains((await service.ListLocalCalreroTasksAsync()).Items, item => item.PresetId == "review" && item.IsRemovable);
    }

    [Fact]
    public async Task Added_task_source_folder_loads_its_presets_until_disabled()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // Presets are looked for one folder below the source root: my-tasks/triage/manifest.json.
        var folder = Directory.CreateDirectory(Path.Combine(root, "my-tasks", "triage")).FullName;
        File.WriteAllText(Path.Combine(folder, "manifest.json"), """{"id":"triage","scriptKey":"hagitask.triage","version":"1.0.0","displayName":"Triage"}""");
        var registry = new CalreroTaskSourceRegistry(new ConfigFolderVaults(root));
        var catalog = Catalog(root, registry);
        var service = new CalreroTaskSourceService(registry, catalog, NullLogger<CalreroTaskSourceService>.Instance);

        var added = await service.AddSourceAsync(new AddCalreroTaskSourceRequest(Path.Combine(root, "my-tasks"), null));
        // The same folder with a trailing slash counts as a duplicate, so paths are normalized
        // before they are compared.
        var again = await service.AddSourceAsync(new AddCalreroTaskSourceRequest(Path.Combine(root, "my-tasks") + "/", null));
        var loaded = (await service.ListSourcesAsync()).Sources.Single(source => source.Removable);
        var triage = (await catalog.GetSnapshotAsync()).FindById("triage");
        await service.SetEnabledAsync(added.Source!.Id, false);

        Assert.True(added.Succeeded);
        Assert.False(again.Succeeded);
        // The display name is the last segment of the source folder, and the task count reflects
        // the single manifest found.
        Assert.Equal((CalreroTaskSourceStatus.Loaded, 1, "my-tasks"), (loaded.Status, loaded.TaskCount, loaded.DisplayName));
        // The catalog group id of a task from an added source encodes that source's id, and
        // TryParseSourceIdFromGroupId recovers it.
        Assert.True(CalreroTaskSourceConstants.TryParseSourceIdFromGroupId(triage!.GroupId, out var sourceId) && sourceId == added.Source.Id);
        // After the source is disabled, a new snapshot no longer holds its task, so changing the
        // enabled flag refreshes the catalog.
        Assert.Null((await catalog.GetSnapshotAsync()).FindById("triage"));
        Assert.Equal(CalreroTaskSourceStatus.Disabled, (await service.ListSourcesAsync()).Sources.Single(source => source.Removable).Status);
    }

    /// <summary>
    /// Serves gallery files from memory, keyed by the request's absolute path, and answers 404 for
    /// anything else. disposeHandler: false lets each created client be disposed without disposing
    /// this shared handler.
    /// </summary>
    private sealed class GalleryHandler(Dictionary<string, byte[]> files) : HttpMessageHandler, IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(files.TryGetValue(request.RequestUri!.AbsolutePath, out var body)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
    }

    [Fact]
    public async Task Community_gallery_task_installs_when_its_package_matches_the_published_hash()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var catalog = Catalog(root);
        var presets = new CommunityPresetInstallationService(
            new CommunityPresetInstallationStore(catalog), new CommunityPresetArchiveValidator(), catalog, NullLogger<CommunityPresetInstallationService>.Instance);
        var package = Zip(("manifest.json", """{"id":"review","scriptKey":"hagitask.review","version":"1.0.0","displayName":"Review"}"""));
        // The triple-dollar raw string lets the JSON's own braces stay literal while {{{…}}}
        // interpolates. The integrity field is the lowercase hex SHA-256 of whatever bytes are
        // passed in, which may differ from the package actually served.
        string Index(byte[] published) => $$$"""
            {"schemaVersion":1,"generatedAt":"2026-01-01T00:00:00Z","publisher":"p","tasks":[{"taskId":"review","version":"1.0.0",
             "name":{"en":"Review"},"summary":{"en":"Reviews"},"category":"quality","publisher":"p","source":"s",
             "detailUrl":"/tasks/review.json","packageUrl":"/packages/review.zip",
             "integrity":{"algorithm":"sha256","sha256":"{{{Convert.ToHexString(SHA256.HashData(published)).ToLowerInvariant()}}}"}}]}
            """;
        // Each gallery publishes an index built from the given bytes but always serves the same
        // package bytes at /packages/review.zip.
        CalreroTaskCommunityGalleryService Gallery(byte[] published) => new(
            new GalleryHandler(new() { ["/index.json"] = System.Text.Encoding.UTF8.GetBytes(Index(published)), ["/packages/review.zip"] = package }),
            Options.Create(new CalreroTaskCommunityGalleryOptions { BaseUrl = "https://gallery.test" }),
            presets,
            NullLogger<CalreroTaskCommunityGalleryService>.Instance);

        // The index publishes the hash of the bytes 1, 2, 3 while the served package differs, so
        // the download fails the integrity check.
        var tampered = await Gallery([1, 2, 3]).InstallAsync("review");
        var installed = await Gallery(package).InstallAsync("review");
        // A fresh gallery over the same preset service still reports "review" as installed, so
        // installation state comes from the installed presets, not from the gallery instance.
        var index = await Gallery(package).GetIndexAsync();

        Assert.Equal(CommunityGalleryFailureReason.IntegrityFailure, tampered.Reason);
        Assert.True(installed.Succeeded, installed.Error);
        Assert.Equal(("review", "1.0.0"), (installed.Installation!.PresetId, installed.InstallationState.InstalledVersion));
        Assert.True(index.InstallationStates["review"].Installed);
    }
}
