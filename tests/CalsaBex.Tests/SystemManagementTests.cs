/*
 * Covers the system management services: system reset, save switching, database cleanup, frontend
 * config, and data import and export, plus the gRPC reset endpoint. Small fakes stand in for the
 * dependencies. Reset targets log their names into a shared list, so the tests can check call
 * order. The vault fake serves only the frontend config folder and the project-data path. The DLC
 * fake reports every add-on as inactive. The call context gives a gRPC handler a request with no
 * deadline and no cancellation. The other tests create temporary folders or a SQLite file per test
 * and read the results back through the services.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using ResetSystemRequest = CalsaBex.HttpApi.GrpcContracts.Config.V1.ResetSystemRequest;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.GrpcServices.Config;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalsaBex.Orleans;
using CalsaBex.Web.Dlc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp;
using Xunit;

namespace CalsaBex.Tests;

public class SystemManagementTests
{
    /// <summary>
    /// A reset target fake. It appends its name to the shared calls list before running the
    /// delegate, so a target whose delegate throws is still recorded as called.
    /// </summary>
    private sealed class Target(string name, SystemResetTargetKind kind, Func<Task<SystemResetTargetOutcome>> reset, List<string> calls) : ISystemResetTarget
    {
        public string Name => name;
        public SystemResetTargetKind Kind => kind;
        public Task<SystemResetTargetOutcome> ResetAsync(CancellationToken cancellationToken)
        {
            calls.Add(name);
            // A delegate that throws does so here, synchronously, and not through a faulted task.
            return reset();
        }
    }

    /// <summary>Only the frontend config folder is served; the store needs nothing else here.</summary>
    private sealed class ConfigFolderVaults(string root) : ISystemManagedVaultService
    {
        public string GetFrontendConfigDirectoryPhysicalPath() => Path.Combine(root, "frontend-config");
        public Task<FrontendConfigDirectoryInfo> EnsureFrontendConfigDirectoryAsync(CancellationToken cancellationToken = default)
        {
            // Creates the folder on demand under the temporary root and reports config.yaml inside
            // it as the config file.
            var directory = Directory.CreateDirectory(GetFrontendConfigDirectoryPhysicalPath()).FullName;
            return Task.FromResult(new FrontendConfigDirectoryInfo(directory, Path.Combine(directory, "config.yaml")));
        }
        public string GetProjectDataVaultPhysicalPath() => Path.Combine(root, "project-data");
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
    /// Reports every DLC id as inactive, and GuardFeatureAsync wraps that state with the requested
    /// feature key.
    /// </summary>
    private sealed class InactiveDlc : IDlcFeatureAccessService
    {
        public Task<DlcAccessStateSnapshot> GetAccessStateAsync(string dlcId, CancellationToken cancellationToken = default)
            => Task.FromResult(new DlcAccessStateSnapshot { DlcId = dlcId, IsActive = false });
        public async Task<DlcFeatureGuardResult> GuardFeatureAsync(string dlcId, string featureKey, CancellationToken cancellationToken = default)
            => new(featureKey, await GetAccessStateAsync(dlcId, cancellationToken));
    }

    /// <summary>
    /// A minimal ServerCallContext. DeadlineCore is DateTime.MaxValue and the token is
    /// CancellationToken.None, so a handler never sees a timeout or a cancellation. The headers and
    /// trailers are empty metadata.
    /// </summary>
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

    /// <summary>
    /// Each store gets its own temporary folder and an empty configuration, so the tests share no
    /// config file.
    /// </summary>
    private static FrontendConfigStore Store() => new(
        new ConfigurationBuilder().Build(),
        new ConfigFolderVaults(Directory.CreateTempSubdirectory().FullName),
        NullLogger<FrontendConfigStore>.Instance);

    [Fact]
    public async Task SystemReset_clears_grain_state_before_databases_and_reports_a_failing_target()
    {
        var calls = new List<string>();
        // The database target is listed first and the grain target second; the expected calls
        // order shows that the service runs grain targets before databases whatever the list
        // order.
        var service = new SystemResetAppService(
            [
                new Target("primary", SystemResetTargetKind.Database, () => throw new IOException("locked"), calls),
                new Target("grains", SystemResetTargetKind.Grain, () => Task.FromResult(new SystemResetTargetOutcome(SystemResetTargetStatus.Succeeded, 4, "done")), calls)
            ],
            NullLogger<SystemResetAppService>.Instance);

        // The primary target throws IOException("locked"). The reset still goes on and reports the
        // failure, without rethrowing.
        var result = await service.ResetAsync(new SystemResetRequestDto { Confirmation = "RESET" });

        // Both targets ran, grains first, even though primary failed.
        Assert.Equal(["grains", "primary"], calls);
        Assert.False(result.Success);
        Assert.True(result.RestartRecommended);
        // Targets[1] is primary: results follow the order the targets ran in, and a thrown
        // exception becomes status Failed with the exception's message.
        Assert.Equal(("Failed", "locked"), (result.Targets[1].Status, result.Targets[1].Message));
    }

    [Fact]
    public async Task SystemReset_needs_the_confirmation_word_and_runs_one_at_a_time()
    {
        // The target's task stays pending until release is set, which holds the first reset open
        // while the second attempt is made.
        var release = new TaskCompletionSource<SystemResetTargetOutcome>();
        var calls = new List<string>();
        var service = new SystemResetAppService(
            [new Target("grains", SystemResetTargetKind.Grain, () => release.Task, calls)],
            NullLogger<SystemResetAppService>.Instance);

        // Lowercase "reset" is rejected, so the confirmation check is case-sensitive. The rejected
        // call never reaches the target.
        await Assert.ThrowsAsync<ArgumentException>(() => service.ResetAsync(new SystemResetRequestDto { Confirmation = "reset" }));
        // Not awaited: this reset stays in flight on the pending target.
        var running = service.ResetAsync(new SystemResetRequestDto { Confirmation = "RESET" });
        // A second reset while one is running throws SystemResetInProgressException and does not
        // queue.
        await Assert.ThrowsAsync<SystemResetInProgressException>(() => service.ResetAsync(new SystemResetRequestDto { Confirmation = "RESET" }));
        // A Skipped outcome with count 0 completes the running reset.
        release.SetResult(new SystemResetTargetOutcome(SystemResetTargetStatus.Skipped, 0, null));

        // A Skipped target still gives Success, and the single entry in calls shows that neither
        // rejected call ran the target.
        Assert.True((await running).Success);
        Assert.Single(calls);
    }

    [Fact]
    public async Task SaveManagement_lists_saves_and_moves_the_active_marker()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(root, "data") })
            .Build();
        // Initializing the layout for this DataDir creates save0 as the active save. The saves
        // folder sits beside "data" under the same root.
        SaveLayoutResolver.EnsureInitialized(configuration);
        // save1 has only a config folder, and notes has nothing in it. The catalog below shows how
        // each of these is classified.
        Directory.CreateDirectory(Path.Combine(root, "saves", "save1", "config"));
        Directory.CreateDirectory(Path.Combine(root, "saves", "notes"));
        var service = new SaveManagementAppService(configuration, NullLogger<SaveManagementAppService>.Instance);

        var catalog = await service.GetSaveCatalogAsync();
        Assert.Equal("save0", catalog.ActiveSaveId);
        // Saves are listed ordered by id. notes is Blocked, save0 is Ready and active, and save1
        // is Uninitialized.
        Assert.Equal(
            [("notes", "Blocked", false), ("save0", "Ready", true), ("save1", "Uninitialized", false)],
            catalog.Saves.Select(save => (save.SaveId, save.State, save.IsActive)));
        // Activating a Blocked save throws UserFriendlyException, and the active marker does not
        // move.
        await Assert.ThrowsAsync<UserFriendlyException>(() => service.ActivateSaveAsync(new ActivateSaveRequestDto { SaveId = "notes" }));

        var result = await service.ActivateSaveAsync(new ActivateSaveRequestDto { SaveId = "save1" });

        // Moving to another save reports a change and says that a restart is required and that
        // reinitializing is recommended.
        Assert.True(result.Changed && result.RestartRequired && result.ReinitializeRecommended);
        // Resolve reads the layout from disk again, so the new active id must have been persisted.
        Assert.Equal("save1", SaveLayoutResolver.Resolve(configuration).ActiveSaveId);
    }

    [Fact]
    public async Task Cleaning_archived_sessions_removes_them_so_they_are_not_counted_again()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data") })
            .Build();
        // The database file lives in the active save's config folder, as resolved by the
        // initialized layout.
        var databasePath = SaveLayoutResolver.EnsureInitialized(configuration).ResolveConfigPath("tallatia.db");
        // Pooling=False closes the file handle when this block ends, before the service opens the
        // same file.
        await using (var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={databasePath};Pooling=False"))
        {
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            // Two rows are seeded: one with status 2 and one with status 3. The assertions show
            // that only the status 2 row is counted as archived.
            command.CommandText = "CREATE TABLE Sessions (Id TEXT PRIMARY KEY, Status INTEGER NOT NULL); INSERT INTO Sessions VALUES ('archived', 2), ('open', 3);";
            await command.ExecuteNonQueryAsync();
        }
        var service = new DatabaseCleanupAppService(configuration, NullLogger<DatabaseCleanupAppService>.Instance);

        // Cleaning deletes one session, and the database info then counts zero archived sessions,
        // so the row is removed and not just hidden.
        Assert.Equal(1, (await service.CleanArchivedSessionsAsync()).DeletedSessionCount);
        Assert.Equal(0, (await service.GetDatabaseInfoAsync()).ArchivedSessionCount);
        // Releases any pooled connections the service opened on the temporary database.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
    }

    [Fact]
    public async Task Deleting_the_selected_background_clears_only_that_selection()
    {
        var store = Store();
        // Stores a selected image together with a display ratio, so the test can check that
        // clearing the selection keeps the other general settings.
        await store.UpdateAsync(new UpdateFrontendConfigRequestDto
        {
            GeneralSettings = new FrontendConfigGeneralSettingsDto { SelectedBackgroundImageId = "img-1", BackgroundDisplayRatio = 70 }
        });
        var selection = new FrontendConfigBackgroundSelectionStore(store);

        // Resetting an image id that is not selected leaves the stored selection unchanged.
        await selection.ResetSelectedBackgroundImageAsync("img-2");
        Assert.Equal("img-1", (await store.GetAsync()).Snapshot!.GeneralSettings.SelectedBackgroundImageId);

        // Resetting the selected id clears it to null, and the display ratio of 70 stays as it
        // was.
        await selection.ResetSelectedBackgroundImageAsync("img-1");
        var general = (await store.GetAsync()).Snapshot!.GeneralSettings;
        Assert.Null(general.SelectedBackgroundImageId);
        Assert.Equal(70, general.BackgroundDisplayRatio);
    }

    [Fact]
    public async Task FrontendConfig_update_keeps_the_stored_logo_while_the_addon_is_inactive()
    {
        var store = Store();
        // InactiveDlc makes every add-on guard fail, and the logo field depends on one.
        var service = new FrontendConfigAppService(store, null!, new InactiveDlc(), NullLogger<FrontendConfigAppService>.Instance);

        // The update carries a logo URL and an application title. The title is a plain field, and
        // the logo is blocked while the add-on is inactive.
        var response = await service.UpdateAsync(new UpdateFrontendConfigRequestDto
        {
            GeneralSettings = new FrontendConfigGeneralSettingsDto
            {
                Branding = new FrontendConfigBrandingDto { LogoImageUrl = "hagiimag://profile-x/logo", ApplicationTitle = "Team" }
            }
        });

        // The blocked logo is not written; the title in the same request is applied.
        Assert.Null(response.Snapshot.GeneralSettings.Branding.LogoImageUrl);
        Assert.Equal("Team", response.Snapshot.GeneralSettings.Branding.ApplicationTitle);
        // A partial update is reported as PartiallyApplied, and it lists exactly one blocked field
        // by its camel-case JSON path.
        Assert.Equal("PartiallyApplied", response.UpdateDiagnostics!.Status);
        Assert.Equal("generalSettings.branding.logoImageUrl", Assert.Single(response.UpdateDiagnostics.BlockedFields).Path);
    }

    [Fact]
    public async Task Import_adds_missing_projects_and_sessions_once_and_export_reads_them_back()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // Starts the data modules on a SQLite file in the temporary folder and resolves the real
        // repositories from a scope.
        using var application = await DataTests.StartDataModulesAsync(Path.Combine(root, "calsabex.db"));
        using var scope = application.ServiceProvider.CreateScope();
        var service = new DataManagementService(
            scope.ServiceProvider.GetRequiredService<IProjectRepository>(),
            scope.ServiceProvider.GetRequiredService<ISessionRepository>(),
            NullLogger<DataManagementService>.Instance);
        var projectId = Guid.NewGuid();
        // The first session belongs to the imported project and has Code 7. The second points at a
        // project id that exists nowhere, so it is an orphan.
        var data = new ExportDataDto
        {
            Version = "1.0",
            Projects = [new ExportProjectDto { Id = projectId, Name = "Demo", Path = Path.Combine(root, "repo") }],
            Sessions =
            [
                new ExportSessionDto { Id = Guid.NewGuid().ToString("D"), ProjectId = projectId, Code = 7, Title = "First", Type = "Proposal", Status = "Archived" },
                new ExportSessionDto { Id = Guid.NewGuid().ToString("D"), ProjectId = Guid.NewGuid(), Title = "Orphan", Type = "Chat", Status = "Init" }
            ]
        };

        // Validation runs first and only reports; RequireValidation = false lets each apply go
        // ahead despite the invalid orphan.
        var validation = await service.ValidateImportDataAsync(data);
        var first = await service.ApplyImportDataAsync(data, new ImportOptionsDto { RequireValidation = false });
        // Applying the same data a second time tests that rows already present are skipped and not
        // duplicated.
        var second = await service.ApplyImportDataAsync(data, new ImportOptionsDto { RequireValidation = false });
        var export = await service.GenerateExportDataAsync();

        // Exactly one validation error exists, and it names the orphan session's id.
        Assert.Contains(data.Sessions[1].Id, Assert.Single(validation.Errors));
        // Both validation and the first apply report failure because of the orphan, yet the first
        // apply still creates the valid project and session.
        Assert.False(validation.IsValid || first.Success);
        Assert.Equal((1, 1), (first.ProjectsCreated, first.SessionsCreated));
        // The second apply skips the existing project and session. The orphan counts as neither
        // created nor skipped.
        Assert.Equal((0, 1, 0, 1), (second.ProjectsCreated, second.ProjectsSkipped, second.SessionsCreated, second.SessionsSkipped));
        var session = Assert.Single(export.Sessions);
        // The export holds only the one valid session. Its Code comes back as 1, not the imported
        // 7, while its Archived status and the project name are kept.
        Assert.Equal((1, "Archived", "Demo"), (session.Code, session.Status, Assert.Single(export.Projects).Name));
        // Releases pooled connections to the temporary database file.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
    }

    [Fact]
    public async Task Reset_over_grpc_carries_the_confirmation_in_and_each_target_result_out()
    {
        var calls = new List<string>();
        // Only the reset service and the mapper are real. The mapper uses default JsonOptions, and
        // the other constructor arguments are null.
        var grpc = new AppManagementGrpcService(
            null!,
            null!,
            null!,
            new SystemResetAppService(
                [new Target("grains", SystemResetTargetKind.Grain, () => Task.FromResult(new SystemResetTargetOutcome(SystemResetTargetStatus.Succeeded, 3, "done")), calls)],
                NullLogger<SystemResetAppService>.Instance),
            null!,
            new GrpcMessageMapper(Options.Create(new JsonOptions())));

        // The request body is the gRPC DTO. The handler must carry its Confirmation across to the
        // app service so that the "RESET" check passes.
        var response = await grpc.ResetSystem(
            new ResetSystemRequest { Body = new CalsaBex.HttpApi.GrpcContracts.Config.V1.SystemResetRequestDto { Confirmation = "RESET" } },
            new CallContext());

        var target = Assert.Single(response.Result.Targets);
        // Enum fields come out as member names, and the count of 3 and the message pass through
        // unchanged.
        Assert.Equal(("grains", "Grain", "Succeeded", 3, "done"), (target.Name, target.Kind, target.Status, target.Count, target.Message));
        // RestartRecommended is true even when every target succeeds.
        Assert.True(response.Result.Success && response.Result.RestartRecommended);
    }
}
