/*
 * Unit tests for separate pieces of the backend: local-day keys and ranges, session runtime state,
 * identifier and repository-scope validation, DLC catalog and grant checks, MonoSpecs config and
 * metadata handling, repository derivation, telemetry registration and debug-database error
 * logging. Each test builds its own inputs, several of them in a fresh temp directory, so no test
 * depends on another. Async APIs are awaited with GetAwaiter().GetResult() because every fact here
 * is synchronous.
 */
using System.Text.Json;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.DebugData.Infrastructure;
using CalsaBex.DebugData.Models;
using CalsaBex.DebugData.Options;
using CalsaBex.DebugData.Repositories;
using CalsaBex.DebugData.Services;
using CalsaBex.Dlc;
using CalsaBex.Models;
using CalsaBex.Models.MonoSpecs;
using CalsaBex.Telemetry;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;
using YamlDotNet.Serialization;

namespace CalsaBex.Tests;

public class ModelsTests
{
    [Fact]
    public void LocalDayBoundary_keys_and_ranges_follow_the_zone_midnight()
    {
        // A fixed +9 hour offset with no daylight rules keeps the arithmetic below constant all
        // year.
        var zone = TimeZoneInfo.CreateCustomTimeZone("UTC+9", TimeSpan.FromHours(9), "UTC+9", "UTC+9");
        var boundary = new LocalDayBoundary(zone);

        // 20:00 UTC plus 9 hours is 05:00 local on the next day, so the key is expected to be
        // 2026-01-02, not the UTC date.
        var instant = new DateTime(2026, 1, 1, 20, 0, 0, DateTimeKind.Utc);

        Assert.Equal("2026-01-02", boundary.GetDateKey(instant));
        // Local midnight on 2026-01-02 at +9 is 15:00 UTC on 2026-01-01, and the range ends at the
        // next local midnight, 15:00 UTC a day later.
        Assert.Equal(
            (new DateTime(2026, 1, 1, 15, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 2, 15, 0, 0, DateTimeKind.Utc)),
            boundary.GetDayRangeUtc(new DateOnly(2026, 1, 2)));
    }

    [Fact]
    public void SessionRuntimeState_counts_a_session_active_only_while_a_run_moves_it()
    {
        var session = new CalsaBex.DomainServices.Session(SessionId.New(), ProjectId.New(), SessionCode.From(1), "t", SessionType.Proposal);
        // A newly created session has not started a run, so it is expected not to count as active.
        Assert.False(SessionRuntimeState.IsActiveForSummary(session));

        session.StartNewExecution();
        Assert.True(SessionRuntimeState.IsActiveForSummary(session));
        // Right after the first run starts there is no earlier status to report, so the previous
        // status is null.
        Assert.Null(SessionRuntimeState.ResolvePreviousStatusForResponse(session));

        session.EnterWaitingForReply();
        Assert.False(SessionRuntimeState.IsActiveForSummary(session));
        // Waiting for a reply stops the session counting as active, and the status it left,
        // Executing, is reported as the previous one.
        Assert.Equal(SessionStatus.Executing, SessionRuntimeState.ResolvePreviousStatusForResponse(session));
    }

    [Fact]
    public void CessionId_accepts_only_guids_and_empty_is_not_usable()
    {
        Assert.True(CessionId.New().HasUsableValue());
        Assert.False(CessionId.Empty.HasUsableValue());
        // ThrowsAny lets the test pass for any exception type From may raise on text that is not a
        // GUID.
        Assert.ThrowsAny<Exception>(() => CessionId.From("not-a-guid"));
    }

    [Fact]
    public void Repository_scope_needs_a_mode_and_an_exact_access_type()
    {
        // Validate returns null when the scope is acceptable and otherwise an error message
        // prefixed with the field path given as its second argument.
        Assert.Null(TargetRepositoryScopeDto.Validate(new() { Mode = "all", AccessType = "read" }, "scope"));
        Assert.Equal("scope is required.", TargetRepositoryScopeDto.Validate(null, "scope"));
        Assert.Equal("scope.mode is required.", TargetRepositoryScopeDto.Validate(new() { AccessType = "read" }, "scope"));
        // Upper-case READ is rejected while read passes, so the access type must match exactly,
        // case included.
        Assert.Contains("'READ' is not supported", TargetRepositoryScopeDto.Validate(new() { Mode = "all", AccessType = "READ" }, "scope"));
    }

    [Fact]
    public void Dlc_catalog_rejects_packages_by_manifest_runtime_host_and_file_hash()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // Writes one candidate package folder: a dlc.json manifest, an Entry.dll holding plain
        // text and, when given, a manifest.files.json listing file checksums.
        void Package(string name, string manifest, string? filesManifest = null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            File.WriteAllText(Path.Combine(dir, "dlc.json"), manifest);
            File.WriteAllText(Path.Combine(dir, "Entry.dll"), "not an assembly");
            if (filesManifest != null) File.WriteAllText(Path.Combine(dir, "manifest.files.json"), filesManifest);
        }

        // Package a has no dlcId, so its manifest is expected to be invalid.
        Package("a", """{"version":"1.0.0","entryAssembly":"Entry.dll"}""");
        // Package b lists only a runtime other than the RuntimeKey set below, so it is
        // incompatible.
        Package("b", """{"dlcId":"b","entryAssembly":"Entry.dll","supportedRuntimes":["other-runtime"]}""");
        // Package c asks for host 9.0.0 while HostVersion below is 1.0.0, so it is incompatible.
        Package("c", """{"dlcId":"c","entryAssembly":"Entry.dll","hostCompatibility":{"minHostVersion":"9.0.0"}}""");
        // Package d is valid except that the test expects its recorded checksum for Entry.dll not
        // to match the file, so the integrity check fails.
        Package("d", """{"dlcId":"d","entryAssembly":"Entry.dll"}""",
            """{"files":[{"path":"Entry.dll","checksum":"sha256:00"}]}""");
        // Package e passes every check but opts out by default, so it is reported as Disabled.
        Package("e", """{"dlcId":"e","entryAssembly":"Entry.dll","enabledByDefault":false}""");

        var options = Options.Create(new DlcOptions { RootDirectory = root, RuntimeKey = "test-runtime", HostVersion = "1.0.0" });
        var catalog = new DlcCatalogService(options, new DlcGrantSignatureVerifier(), NullLogger<DlcCatalogService>.Instance);
        // Entries are keyed by CandidateName, which is the folder name here, since package a has
        // no dlcId to key it by.
        var entries = catalog.GetSnapshotAsync().GetAwaiter().GetResult().Entries.ToDictionary(e => e.CandidateName);

        Assert.Equal(DlcLoadStatus.InvalidManifest, entries["a"].Status);
        Assert.Equal(DlcLoadStatus.Incompatible, entries["b"].Status);
        Assert.Equal(DlcLoadStatus.Incompatible, entries["c"].Status);
        Assert.Equal(DlcLoadStatus.IntegrityCheckFailed, entries["d"].Status);
        Assert.Equal(DlcLoadStatus.Disabled, entries["e"].Status);
        // No package ends up enabled, whichever check stopped it.
        Assert.All(entries.Values, entry => Assert.False(entry.IsEnabled));
    }

    [Fact]
    public void Dlc_grant_requires_a_signed_grant_from_a_valid_unrevoked_release_key()
    {
        var verifier = new DlcGrantSignatureVerifier();
        // The test relies on the known definition for the concurrency extension DLC having at
        // least one revoked key, one key valid now and one not yet valid; First throws otherwise.
        Assert.True(KnownDlcGrantDefinitions.TryGetDlcDefinition(KnownDlcGrantDefinitions.ConcurrencyExtensionDlcId, out var definition));
        var known = new DlcDescriptor { DlcId = definition.DlcId };
        var now = DateTime.UtcNow;
        var validKey = definition.ReleaseKeys.Values.First(key =>
            !definition.RevokedReleaseKeyIds.Contains(key.KeyId) && key.NotBeforeUtc <= now && now <= key.NotAfterUtc);
        var futureKey = definition.ReleaseKeys.Values.First(key => key.NotBeforeUtc > now);
        // Asserts that verification fails without producing a grant and hands back the reason text
        // for the caller to match.
        string? Reject(DlcDescriptor descriptor, DlcGrantEnvelope? envelope)
        {
            Assert.False(verifier.TryVerify(descriptor, envelope, null, out var grant, out var reason));
            Assert.Null(grant);
            return reason;
        }
        // Builds an envelope for the given key and DLC id, carrying a signature the verifier is
        // expected to reject once every other check passes.
        DlcGrantEnvelope Grant(string keyId, string dlcId) => new()
        {
            DlcId = dlcId,
            KeyId = keyId,
            GrantType = DlcGrantTypes.ConcurrencyExtension,
            IssuedAtUtc = now,
            Signature = Convert.ToBase64String(new byte[256])
        };

        // A DLC id with no known definition needs no grant: verification succeeds and yields a
        // null grant.
        Assert.True(verifier.TryVerify(new DlcDescriptor { DlcId = "unlisted" }, null, null, out var none, out _));
        Assert.Null(none);
        // Each following envelope differs from an acceptable one in one respect, so each reason
        // names a different check.
        Assert.Contains("requires a signed grant", Reject(known, null));
        Assert.Contains("does not match", Reject(known, Grant(validKey.KeyId, "other")));
        Assert.Contains("revoked", Reject(known, Grant(definition.RevokedReleaseKeyIds.First(), known.DlcId)));
        Assert.Contains("validity window", Reject(known, Grant(futureKey.KeyId, known.DlcId)));
        // The release key passes its root authorization, so only the forged grant signature fails.
        Assert.Contains("signature", Reject(known, Grant(validKey.KeyId, known.DlcId)));
    }

    [Fact]
    public void MonoSpecs_config_is_read_from_the_project_companion_file()
    {
        var project = Directory.CreateTempSubdirectory().FullName;
        // The config path can sit in a subfolder of the project, which must exist before the file
        // is written.
        Directory.CreateDirectory(Path.GetDirectoryName(MonoSpecsPaths.GetConfigPath(project))!);
        // The YAML uses snake_case keys such as display_name and collapse_to_more, which the
        // parser maps onto the model properties.
        File.WriteAllText(MonoSpecsPaths.GetConfigPath(project), """
            version: "2.0"
            repositories:
              - path: ../api
                url: https://example.test/api.git
                display_name: Api
                optional: true
                tags: [backend]
                ui:
                  collapse_to_more: true
                metadata:
                  owner: team-a
            """);

        var (success, config, _) = new MonoSpecsConfigParser(NullLogger<MonoSpecsConfigParser>.Instance)
            .TryParseAsync(project).GetAwaiter().GetResult();

        Assert.True(success);
        var repository = Assert.Single(config!.Repositories!);
        Assert.Equal(("../api", "https://example.test/api.git", "Api", true), (repository.Path, repository.Url, repository.DisplayName, repository.Optional));
        Assert.Equal(new[] { "backend" }, repository.Tags);
        Assert.True(repository.Ui!.CollapseToMore);
        // The metadata mapping is turned into a flat list of entries, here the single owner key.
        Assert.Equal("owner", Assert.Single(repository.MetadataEntries).Key);
    }

    [Fact]
    public void MonoSpecs_metadata_validation_and_yaml_keep_kinds_apart()
    {
        // team.size implies a nested team map, so the plain team entry at index 2 clashes with it,
        // and FLAG at index 3 repeats flag at index 1 when case is ignored.
        var entries = new List<MonoSpecsMetadataEntry>
        {
            new() { Key = "team.size", Value = "3", ValueKind = MonoSpecsMetadataValueKinds.Number },
            new() { Key = "flag", Value = "true", ValueKind = MonoSpecsMetadataValueKinds.String },
            new() { Key = "team", Value = "x" },
            new() { Key = "FLAG", Value = "y" },
        };

        // The last argument of each issue points at the entry it clashes with: 0 for the conflict
        // with team.size and 1 for the duplicate of flag.
        Assert.Equal(
            new[] { new MonoSpecsMetadataIssue(2, MonoSpecsMetadataField.Key, MonoSpecsMetadataIssueKind.KeyConflict, 0),
             new MonoSpecsMetadataIssue(3, MonoSpecsMetadataField.Key, MonoSpecsMetadataIssueKind.KeyDuplicate, 1) },
            MonoSpecsMetadataCodec.Validate(entries));

        // Only the first two entries are serialized, since the others are invalid; BuildNested
        // splits the dotted key so size ends up under team.
        var yaml = new SerializerBuilder().WithTypeConverter(new MonoSpecsYamlScalarConverter()).Build()
            .Serialize(MonoSpecsMetadataCodec.BuildNested(entries.Take(2).ToList()));
        Assert.Contains("size: 3", yaml);
        // The number stays unquoted while the string kind keeps true quoted, so YAML will not read
        // it back as a boolean.
        Assert.Contains("flag: \"true\"", yaml);
    }

    [Fact]
    public void RepositoryDeriver_builds_url_and_display_name_from_the_folder()
    {
        // The folder is given as a relative path with a backslash separator, plus an owner name.
        var repository = new RepositoryDeriver().DeriveRepository(@"..\my-service", "acme");

        // The URL is built from the owner and the last folder segment.
        Assert.Equal("https://github.com/acme/my-service.git", repository.Url);
        // The hyphen in the folder name becomes a space in the display name.
        Assert.Equal("my service", repository.DisplayName);
    }

    [Fact]
    public void Telemetry_registration_binds_options_and_grain_rules_exclude_before_include()
    {
        // Indexed keys such as MonitoredGrainTypes:0 bind as the first element of a list option.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Telemetry:Enabled"] = "false",
            ["Telemetry:Grains:MonitoredGrainTypes:0"] = "Session*",
            ["Telemetry:Grains:ExcludedGrainTypes:0"] = "SessionManagerGrain",
        }).Build();
        using var provider = new ServiceCollection().AddCalsaBexBackendTelemetry(configuration).BuildServiceProvider();
        var options = provider.GetRequiredService<IOptions<CalsaBexTelemetryOptions>>().Value;

        // While telemetry is disabled no grain is monitored, even one the include pattern matches.
        Assert.False(GrainTelemetryFilter.ShouldMonitor("SessionGrain", "Run", options));
        // The bound options instance is mutable, so enabling it here changes only the calls that
        // follow.
        options.Enabled = true;
        // Session* matches the lower-case name, so type patterns are compared without regard to
        // case.
        Assert.True(GrainTelemetryFilter.ShouldMonitor("sessiongrain", "Run", options));
        // SessionManagerGrain also matches Session*, but the exclude list wins over the include
        // list.
        Assert.False(GrainTelemetryFilter.ShouldMonitor("SessionManagerGrain", "Run", options));
        Assert.False(GrainTelemetryFilter.ShouldMonitor("HeroGrain", "Run", options));
        // The redactor reduces the SQL to verb and table name in lower case, dropping the schema
        // quotes and the WHERE literal.
        Assert.Equal("select:users",
            provider.GetRequiredService<CalsaBexTelemetryRedactor>()
                .DescribeDatabaseCommand("SELECT * FROM \"public\".\"Users\" WHERE Email = 'a@b.c'").Summary);
    }

    [Fact]
    public void Deserialization_errors_are_stored_in_the_debug_database()
    {
        // A new temp folder gives each run its own empty database file.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "debug.db");
        var options = Options.Create(new DebugDatabaseOptions { ConnectionString = $"Data Source={file}" });
        // The schema has to be created before the repository can store or query anything.
        new DebugDatabaseSchemaInitializer(options, NullLogger<DebugDatabaseSchemaInitializer>.Instance)
            .InitializeAsync().GetAwaiter().GetResult();
        var repository = new LinqToDbDebugMessageRepository(options, NullLogger<LinqToDbDebugMessageRepository>.Instance);
        var logger = new DeserializationErrorLogger(repository, NullLogger<DeserializationErrorLogger>.Instance, options);

        logger.LogExceptionAsync(new JsonException("bad token"),
            new DeserializationErrorContext { Platform = "codex", RawJsonContent = "{oops" }).GetAwaiter().GetResult();

        // Stored errors are looked up by the exception's full type name, and the platform and raw
        // content come from the context passed in.
        var stored = Assert.Single(repository.GetByExceptionTypeAsync(typeof(JsonException).FullName!).GetAwaiter().GetResult());
        Assert.Equal(("codex", "{oops"), (stored.Platform, stored.RawContent));
    }
}
