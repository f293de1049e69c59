/*
 * Tests domain services and entities, mostly built directly with options and null loggers rather
 * than through a host. The code-server registry runs against a recording process host and a manual
 * clock, so eviction and expiry follow exact minute steps. Hero progression math uses a static
 * configuration that each test sets and then resets in finally, so later tests see the defaults
 * again. The workspace test starts the data modules through DataTests.StartDataModulesAsync and
 * creates a real git repository in a temporary folder.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts.ProposalDescriptionMemory;
using CalsaBex.DomainServices.Options;
using CalsaBex.DomainServices.ProposalDescriptionMemory;
using CalsaBex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using MsOptions = Microsoft.Extensions.Options.Options;

namespace CalsaBex.Tests;

public class DomainTests
{
    [Fact]
    public async Task Code_server_registry_reuses_per_target_evicts_at_cap_and_stops_expired()
    {
        var host = new RecordingProcessHost();
        // Time moves only through Advance, so "least recently active" and idle expiry are decided
        // by the exact minutes traced below.
        var clock = new ManualClock(new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero));
        // At most two managed instances, each expiring after 10 idle minutes.
        var options = new VsCodeServerOptions { ManagedInstances = { Enabled = true, MaxInstances = 2, IdleTtlMinutes = 10 } };
        var registry = new CodeServerInstanceRegistry(host, MsOptions.Create(options), clock, NullLogger<CodeServerInstanceRegistry>.Instance);

        var first = await registry.EnsureManagedInstanceAsync(new CodeServerLaunchTarget("folder", "/a"), "127.0.0.1", "none", null);
        clock.Advance(TimeSpan.FromMinutes(1));
        // The same target one minute later returns the existing instance and starts nothing new.
        var again = await registry.EnsureManagedInstanceAsync(new CodeServerLaunchTarget("folder", "/a"), "127.0.0.1", "none", null);
        clock.Advance(TimeSpan.FromMinutes(1));
        await registry.EnsureManagedInstanceAsync(new CodeServerLaunchTarget("folder", "/b"), "127.0.0.1", "none", null);
        clock.Advance(TimeSpan.FromMinutes(1));
        // A third distinct target would exceed the cap of 2, so one instance is evicted; three
        // starts in all (/a, /b, /c.txt).
        await registry.EnsureManagedInstanceAsync(new CodeServerLaunchTarget("file", "/c.txt"), "127.0.0.1", "none", null);

        Assert.Same(first, again);
        Assert.Equal(3, host.Started.Count);
        // "/a" was started and touched before "/b" started, so "/a" is the least recently active.
        Assert.Equal([first.InstanceId], host.Stopped);
        // /b and /c.txt remain.
        Assert.Equal(2, registry.ListManagedSnapshots().Count);

        // Now at minute 14: /b was last active at minute 2 and /c.txt at minute 3, both more than
        // 10 minutes ago, so both expire.
        clock.Advance(TimeSpan.FromMinutes(11));
        foreach (var instanceId in registry.GetExpiredInstanceIds())
        {
            await registry.StopExpiredAsync(instanceId);
        }

        Assert.Empty(registry.ListManagedSnapshots());
        // /a was already stopped by eviction, so shutting it down reports NotFound.
        Assert.Equal(CodeServerShutdownOutcome.NotFound, await registry.ShutdownManagedAsync(first.InstanceId));
    }

    [Fact]
    public async Task Quick_action_substitutes_parameters_and_reports_timeouts()
    {
        // The commands below use Unix tools (echo, sleep), so the test does nothing on Windows.
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        // A 1-second default timeout and a 1024-byte output cap.
        var executor = new QuickActionExecutor(
            NullLogger<QuickActionExecutor>.Instance,
            MsOptions.Create(new QuickActionOptions { DefaultTimeoutSeconds = 1, MaxOutputSizeBytes = 1024 }));
        var workingDirectory = Path.GetTempPath();

        // {name} is replaced by "domain" from the parameter dictionary before the command runs.
        var echoed = await executor.ExecuteAsync("echo hello-{name}", workingDirectory, new() { ["name"] = "domain" }, "t1");
        // sleep 5 runs past the 1-second timeout.
        var timedOut = await executor.ExecuteAsync("sleep 5", workingDirectory, new(), "t2");
        // A relative working directory is rejected with InvalidWorkingDir rather than being run.
        var badDirectory = await executor.ExecuteAsync("echo x", "relative/dir", new(), "t3");

        Assert.True(echoed.Success);
        // Trim removes the newline that echo adds.
        Assert.Equal("hello-domain", echoed.Output?.Trim());
        Assert.Equal(QuickActionErrorCodes.Timeout, timedOut.ErrorDetails?.Code);
        Assert.Equal(QuickActionErrorCodes.InvalidWorkingDir, badDirectory.ErrorDetails?.Code);
    }

    [Fact]
    public async Task Proposal_description_memory_offers_a_confirmed_example_for_a_similar_request()
    {
        // One folder holds the memory store and the other serves as the project path; finally
        // deletes both.
        var root = Directory.CreateTempSubdirectory("pdm-");
        var projectPath = Directory.CreateTempSubdirectory("pdm-project-").FullName;
        try
        {
            var store = new ProposalDescriptionMemoryStore(
                NullLogger<ProposalDescriptionMemoryStore>.Instance,
                MsOptions.Create(new ProposalDescriptionMemoryOptions { RootPath = root.FullName }));
            var service = new ProposalDescriptionMemoryService(store, new ProposalDescriptionMemoryRetriever(), new ProposalDescriptionMemoryContextBuilder());

            await service.SaveCandidateAsync(new ProposalDescriptionMemoryCandidateWriteRequest
            {
                ProjectPath = projectPath,
                Locale = "en",
                Title = "Add invoice export",
                OriginalDescription = "export invoices to csv from the billing page",
                OptimizedDescription = "Add a CSV export of invoices to the billing page."
            });
            // Saving a candidate is expected to leave exactly one candidate example in the
            // project.
            var saved = (await store.LoadProjectAsync(projectPath)).CandidateExamples.Single();
            // Confirming a candidate moves it to Accepted, which the context lookup below depends
            // on.
            var moderation = await store.ModerateAsync(new ProposalDescriptionMemoryModerationRequest
            {
                ProjectPath = projectPath,
                MemoryId = saved.MemoryId,
                Action = ProposalDescriptionMemoryModerationAction.Confirm
            });

            // The request shares "invoice", "export" and "csv" with the saved example, though the
            // title's word order and case differ.
            var context = await service.GetContextAsync(projectPath, "Invoice export", "export invoices to csv", "en");

            Assert.Equal(ProposalDescriptionMemoryEntryStatus.Accepted, moderation.CurrentStatus);
            Assert.Contains(context!.SimilarExamples, example => example.MemoryId == saved.MemoryId);
            // A blank project path returns no context rather than throwing.
            Assert.Null(await service.GetContextAsync(" ", "Invoice export", "export invoices", "en"));
        }
        finally
        {
            root.Delete(recursive: true);
            Directory.Delete(projectPath, recursive: true);
        }
    }

    [Fact]
    public void Hero_experience_grant_is_capped_per_hour_and_the_capped_remainder_is_dropped()
    {
        // The configuration is static and shared, so finally restores the defaults. Here 10 raw
        // points make 1 stored point, and the hourly cap is 5 stored points.
        HeroProgressionCalculator.Configure(new HeroProgressionConfiguration
        {
            RawExperiencePerStoredExperienceM = 10,
            HourlyExperienceGainLimitM = 5,
            DailyExperienceGainLimitM = 100
        });
        try
        {
            // The window state carries what has already been granted across the three calls below.
            var state = new HeroProgressionGrantWindowState();
            var at = new DateTime(2026, 1, 1, 10, 15, 0, DateTimeKind.Utc);

            // 101 raw points are worth about 10 stored points, above the hourly cap of 5. The
            // grant is 5 and the remainder 0, so nothing above the cap carries forward.
            var granted = HeroProgressionCalculator.ApplyCappedStoredExperience(0, 101, at, state, out var remainder);
            // At 10:25 the hour's cap of 5 is already spent, so nothing is granted.
            var sameHour = HeroProgressionCalculator.ApplyCappedStoredExperience(0, 10, at.AddMinutes(10), state, out _);
            // 11:15 starts a new hourly window; 10 raw points make 1 stored point, which is under
            // the cap.
            var nextHour = HeroProgressionCalculator.ApplyCappedStoredExperience(0, 10, at.AddHours(1), state, out _);

            Assert.Equal(5, granted);
            Assert.Equal(0, remainder);
            Assert.Equal(0, sameHour);
            Assert.Equal(1, nextHour);
        }
        finally
        {
            HeroProgressionCalculator.ResetConfiguration();
        }
    }

    [Fact]
    public void Hero_level_thresholds_spend_each_stage_budget_in_full()
    {
        // The total budget is 1000 per day × 365 days = 365,000, split 50/50 between the two
        // stages.
        HeroProgressionCalculator.Configure(new HeroProgressionConfiguration
        {
            DailyTargetExperienceM = 1000,
            DaysToMaximumLevel = 365,
            Stages =
            [
                new() { StartLevel = 1, EndLevel = 500, BudgetSharePercent = 50 },
                new() { StartLevel = 501, EndLevel = 1000, BudgetSharePercent = 50 }
            ]
        });
        try
        {
            // Level 500 ends the first stage, so it needs the whole first-stage share: 50% of
            // 365,000 = 182,500.
            Assert.Equal(182_500, HeroProgressionCalculator.GetRequiredExperience(500, 0));
        }
        finally
        {
            HeroProgressionCalculator.ResetConfiguration();
        }
    }

    [Fact]
    public void Project_compares_on_trimmed_upper_case_name_and_full_path()
    {
        // The name has spaces around it, and the path holds ".." and is relative.
        var project = new Project(ProjectId.New(), "  My App ", "repo/../repo", "demo");

        Assert.Equal("My App", project.Name);
        Assert.Equal("MY APP", project.NormalizedName);
        // GetFullPath resolves "repo/../repo" against the current directory to <cwd>/repo, which
        // is then upper-cased invariantly.
        Assert.Equal(Path.GetFullPath("repo").ToUpperInvariant(), project.NormalizedPath);
        // A name that trims to empty is rejected.
        Assert.Throws<ArgumentException>(() => project.UpdateName(" "));
    }

    [Fact]
    public void Session_waiting_for_reply_returns_to_its_origin_and_a_cancelled_run_settles_completed()
    {
        var session = new Session(SessionId.New(), ProjectId.New(), SessionCode.From(1), "t", SessionType.Proposal);
        // Reviewing is the status the session leaves when it starts waiting.
        session.SetStatus(SessionStatus.Reviewing);

        // Entering the waiting state remembers the status it came from.
        session.EnterWaitingForReply();
        var waitingOrigin = session.TryGetWaitingOrigin(out var origin);
        // Resuming restores the remembered status, Reviewing.
        session.ResumeFromWaitingForReply();
        var resumed = session.Status;
        session.StartNewExecution();
        session.EnterWaitingForReply();
        // Cancelling while waiting is expected to settle on Completed and to clear the remembered
        // origin.
        session.Cancel();

        Assert.True(waitingOrigin);
        Assert.Equal(SessionStatus.Reviewing, origin);
        Assert.Equal(SessionStatus.Reviewing, resumed);
        Assert.Equal(SessionStatus.Completed, session.Status);
        Assert.Null(session.WaitingOriginRaw);
    }

    [Fact]
    public void Session_message_keeps_structured_metadata_keys_through_a_snapshot()
    {
        var message = new SessionMessage(Guid.NewGuid(), SessionId.New(), MessageType.Assistant, "claude", "m");
        // The value is stored trimmed, so " tool-1 " reads back as "tool-1".
        message.SetStructuredMetadata("parentToolUseId", " tool-1 ");
        message.SetStructuredMetadata("event", "x");

        // Round trip through a snapshot and back to a message.
        var copy = SessionMessageSnapshot.FromSessionMessage(message).ToSessionMessage();

        Assert.Equal("tool-1", MessagePayloadMapper.ReadParentToolUseId(copy));
        // Both keys survive the copy.
        Assert.Equal(2, copy.StructuredMetadata.Count);
    }

    [Fact]
    public void Co_author_trailer_is_added_once_and_not_in_none_mode()
    {
        var custom = new CoAuthorInjector.CoAuthorPreference("custom", "Jane Doe", "jane@example.org");

        // The expected text has exactly one blank line between the subject and the trailer.
        var (message, injected) = new CoAuthorInjector().Inject("fix bug\n\n", custom);
        // The trailer is already present, so nothing is added and injected is false.
        var (again, injectedAgain) = new CoAuthorInjector().Inject(message, custom);
        // The "none" mode leaves the message untouched.
        var (none, noneInjected) = new CoAuthorInjector().Inject("fix bug", new CoAuthorInjector.CoAuthorPreference("none"));

        Assert.True(injected);
        Assert.Equal("fix bug\n\nCo-Authored-By: Jane Doe <jane@example.org>", message);
        Assert.False(injectedAgain);
        Assert.Equal(message, again);
        Assert.False(noneInjected);
        Assert.Equal("fix bug", none);
        // A custom preference with an invalid email address throws ArgumentException.
        Assert.Throws<ArgumentException>(() => new CoAuthorInjector().Inject("x", new CoAuthorInjector.CoAuthorPreference("custom", "Jane", "not-an-email")));
    }

    [Fact]
    public void Image_upload_accepts_supported_images_within_the_size_limit_only()
    {
        var images = new ImagesDomainService(
            new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build(),
            MsOptions.Create(new ImagesStorageOptions()),
            null!,
            NullLogger<ImagesDomainService>.Instance);

        // The extension matches regardless of case.
        Assert.True(images.ValidateImage("shot.PNG", "image/png", 1024).IsValid);
        Assert.False(images.ValidateImage("shot.bmp", "image/bmp", 1024).IsValid);
        // The extension must be allowed too, not just the content type.
        Assert.False(images.ValidateImage("shot.exe", "image/png", 1024).IsValid);
        // 11 MiB is above the limit set by default ImagesStorageOptions, while 1 KiB above is
        // within it.
        Assert.False(images.ValidateImage("shot.png", "image/png", 11L * 1024 * 1024).IsValid);
    }

    [Fact]
    public void Image_compression_has_no_candidate_tools_for_a_missing_content_type()
    {
        IImageCompressionToolResolver resolver = new ImageCompressionToolResolver();

        // A null content type gives an empty candidate list rather than throwing.
        Assert.Empty(resolver.ResolveCandidates(null));
    }

    [Fact]
    public async Task Session_workspace_is_a_worktree_on_its_own_branch_and_deleting_it_keeps_the_branch()
    {
        var root = Directory.CreateTempSubdirectory("workspace-").FullName;
        try
        {
            var repository = Path.Combine(root, "repo");
            Directory.CreateDirectory(repository);
            // A repository with one commit has a HEAD that a new branch and worktree can start
            // from.
            Git(repository, "init", "--quiet");
            // The -c options give the commit an identity without relying on any global git
            // settings.
            Git(repository, "-c", "user.name=Test", "-c", "user.email=test@example.invalid", "commit", "--quiet", "--allow-empty", "-m", "first");
            // WorkspaceRoot is moved under the temporary root so the worktree is removed with it.
            using var application = await DataTests.StartDataModulesAsync(
                Path.Combine(root, "calsabex.db"),
                services => services.Configure<WorkspaceOptions>(options => options.WorkspaceRoot = Path.Combine(root, "workspaces")));
            using var scope = application.ServiceProvider.CreateScope();
            var project = new Project(ProjectId.New(), "Repo", repository, "demo");
            await scope.ServiceProvider.GetRequiredService<IProjectRepository>().InsertAsync(project, autoSave: true);
            var session = new Session(SessionId.New(), project.Id, SessionCode.From(1), "t", SessionType.Proposal);
            var workspaces = scope.ServiceProvider.GetRequiredService<IWorkspaceService>();

            // Creates the worktree and sets the session's WorkingDirectory to it.
            await workspaces.CreateWorkspaceAsync(session, repository);
            var worktree = session.WorkingDirectory;
            // In a linked worktree, .git is a file pointing back at the main repository, so
            // File.Exists is true only for a worktree.
            var created = File.Exists(Path.Combine(worktree!, ".git"));
            await workspaces.DeleteWorkspaceAsync(session);

            // Worktrees are laid out as workspaces/<session id>/worktree.
            Assert.Equal(Path.Combine(root, "workspaces", session.Id.Value, "worktree"), worktree);
            Assert.True(created);
            Assert.False(Directory.Exists(worktree));
            // The workspace/<session id> branch outlives the deleted worktree.
            Assert.True(await scope.ServiceProvider.GetRequiredService<IGitService>().BranchExistsAsync(repository, "workspace/" + session.Id.Value));
        }
        finally
        {
            // The SQLite database under root can still hold a pooled handle, so the pools are
            // cleared before the delete.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(root, recursive: true);
        }
    }

    /// <summary>
    /// Runs git with each argument passed separately, so no shell quoting is involved, and fails
    /// the test on a non-zero exit code.
    /// </summary>
    private static void Git(string workingDirectory, params string[] arguments)
    {
        var start = new System.Diagnostics.ProcessStartInfo("git") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        arguments.ToList().ForEach(start.ArgumentList.Add);
        using var process = System.Diagnostics.Process.Start(start)!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    /// <summary>
    /// A TimeProvider whose time moves only through Advance.
    /// </summary>
    private sealed class ManualClock(DateTimeOffset now) : TimeProvider
    {
        private DateTimeOffset _now = now;

        public override DateTimeOffset GetUtcNow() => _now;

        public void Advance(TimeSpan by) => _now += by;
    }

    /// <summary>
    /// Records which instance ids were started and stopped, in order.
    /// </summary>
    private sealed class RecordingProcessHost : ICodeServerInstanceProcessHost
    {
        public List<string> Started { get; } = [];

        public List<string> Stopped { get; } = [];

        public Task<int> StartAsync(CodeServerStartRequest request, CancellationToken cancellationToken = default)
        {
            Started.Add(request.InstanceId);
            // Returns 41000 plus the number of starts so far, so each start gets a distinct value:
            // 41001, 41002, 41003.
            return Task.FromResult(41000 + Started.Count);
        }

        /// <summary>
        /// An instance counts as exited when it was never started or has been stopped.
        /// </summary>
        public bool HasExited(string instanceId) => !Started.Contains(instanceId) || Stopped.Contains(instanceId);

        /// <summary>
        /// No heartbeat is ever reported.
        /// </summary>
        public Task<DateTimeOffset?> ReadLastHeartbeatAsync(string instanceId, CancellationToken cancellationToken = default)
            => Task.FromResult<DateTimeOffset?>(null);

        public Task StopAsync(string instanceId, CancellationToken cancellationToken = default)
        {
            Stopped.Add(instanceId);
            return Task.CompletedTask;
        }
    }
}
