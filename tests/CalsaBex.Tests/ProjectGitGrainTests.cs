/*
 * Tests the per-project git grain's cache from outside a silo. CreateGrain wires fakes whose
 * handlers write into the test's fields: each status read bumps _statusReads, each client push
 * appends its reason to _pushReasons, and the reported dirty flag and project come from _dirty and
 * _project. Each test can therefore flip a field between grain calls and then check the outcome,
 * the read count and the push reasons. NewGrain gives the grain a fake grain context and service
 * container, and sets that context on the thread only while the constructor runs.
 */
using System.Reflection;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using Xunit;
using Fake = CalsaBex.Tests.CalreroTaskSessionTests.Fake;

namespace CalsaBex.Tests;

public sealed class ProjectGitGrainTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder, because xUnit builds a new class instance per test; Dispose
    /// deletes it recursively.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "project-git-grain-" + Guid.NewGuid().ToString("N"));
    private readonly Guid _projectId = Guid.NewGuid();
    /// <summary>
    /// The fake store returns this project. Setting it to null makes GetAsync fail with "project
    /// removed", which is how the second test forces a refresh to fail.
    /// </summary>
    private Project? _project;
    /// <summary>
    /// Counts GetRepositoryStatusAsync calls. A cache hit leaves the count unchanged.
    /// </summary>
    private int _statusReads;
    /// <summary>
    /// Reported as HasUncommittedChanges on every status read, so flipping it shows whether a later
    /// read actually reached git.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// The second argument of each SendProjectGitSnapshotUpdatedAsync call, taken as the refresh
    /// reason, kept in call order.
    /// </summary>
    private readonly List<string?> _pushReasons = [];

    public void Dispose()
    {
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    /// <summary>
    /// Builds the grain over a fake project store and git status, inside a grain context keyed by
    /// the project id as GetProjectGitGrain keys it.
    /// </summary>
    private ProjectGitGrain CreateGrain()
    {
        // The .git folder makes the root itself a repository, and the tests expect it as the
        // single repository at relative path ".".
        Directory.CreateDirectory(Path.Combine(_root, ".git"));
        _project = new Project(ProjectId.From(_projectId), "demo", _root);

        var projects = Fake.Of<IProjectRepository>(out var projectsFake);
        // The handlers read _project and _dirty when called, not when set up, so changes a test
        // makes later still take effect.
        projectsFake.On["GetAsync"] = (_, _) => _project is null
            ? Task.FromException<Project>(new InvalidOperationException("project removed"))
            : Task.FromResult(_project);
        var git = Fake.Of<IGitService>(out var gitFake);
        gitFake.On["GetRepositoryStatusAsync"] = (_, _) =>
        {
            _statusReads++;
            return Task.FromResult(new GitStatusDto { Branch = "main", HasUncommittedChanges = _dirty });
        };
        var messages = Fake.Of<IMessageService>(out var messagesFake);
        messagesFake.On["SendProjectGitSnapshotUpdatedAsync"] = (_, args) =>
        {
            _pushReasons.Add((string?)args[1]);
            return Task.CompletedTask;
        };

        return NewGrain(_projectId, projects, git, messages);
    }

    /// <summary>
    /// A grain over the given project store, git status and client push, inside a grain context
    /// keyed by the project id as GetProjectGitGrain keys it.
    /// </summary>
    internal static ProjectGitGrain NewGrain(Guid projectId, IProjectRepository projects, IGitService git, IMessageService messages)
    {
        var unitOfWorkManager = Fake.Of<IUnitOfWorkManager>(out var unitOfWorkFake);
        // Begin hands back a new fake unit of work on each call.
        unitOfWorkFake.On["Begin"] = (_, _) => Fake.Of<IUnitOfWork>(out _);
        // This one container backs both the grain context's ActivationServices and the root
        // provider below.
        var services = new ServiceCollection()
            .AddSingleton(unitOfWorkManager)
            .AddSingleton(new ProjectGitGrainDbService(projects))
            .AddSingleton(Fake.Of<IGrainRuntime>(out _))
            .BuildServiceProvider();
        var root = Fake.Of<IRootServiceProvider>(out var rootFake);
        // Forwarding GetService to the same container means the root provider and the activation
        // services resolve the same singletons.
        rootFake.On["GetService"] = (_, args) => services.GetService((Type)args[0]!);

        var monoSpecs = Fake.Of<IMonoSpecsService>(out var monoSpecsFake);
        // The config reports the project as not mono-specs.
        monoSpecsFake.On["GetConfigAsync"] = (_, _) => Task.FromResult(new MonoSpecsConfigDto { IsMonoSpecs = false });
        var context = Fake.Of<IGrainContext>(out var contextFake);
        contextFake.On["get_GrainId"] = (_, _) => GrainId.Create("projectgit", projectId.ToString("D"));
        contextFake.On["get_ActivationServices"] = (_, _) => services;
        // The grain takes its context when constructed; the thread's context is put back after.
        var runtimeContext = typeof(Grain).Assembly.GetType("Orleans.Runtime.RuntimeContext")!;
        // The second slot starts as null. After the call it is read back as the context to
        // restore, since reflection returns out values through the argument array.
        object?[] arguments = [context, null];
        runtimeContext.GetMethod("SetExecutionContext", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, arguments);
        try
        {
            return new ProjectGitGrain(
                root,
                monoSpecs,
                new RepositoryScanner(),
                git,
                messages,
                Fake.Of<IProjectGitWatcherRegistry>(out _),
                new ProjectGitMonitoringSettings(),
                Options.Create(new ProjectGitCacheOptions()),
                NullLogger<ProjectGitGrain>.Instance);
        }
        finally
        {
            // Running in finally puts the thread's previous context back even if the constructor
            // throws.
            runtimeContext.GetMethod("ResetExecutionContext", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [arguments[1]]);
        }
    }

    /// <summary>
    /// The first read finds no cache, reads status once and pushes with the reason "cold-start".
    /// The second read is a cache hit that neither reads status again nor pushes again.
    /// </summary>
    [Fact]
    public async Task Snapshot_is_read_once_pushed_and_then_served_from_cache()
    {
        var grain = CreateGrain();

        var first = await grain.GetSnapshotAsync();
        Assert.Equal(ProjectGitCacheOutcome.Refreshed, first.Outcome);
        var repository = Assert.Single(first.Snapshot!.Repositories);
        Assert.Equal(".", repository.RepositoryPath);
        Assert.Equal("main", repository.Status.Branch);
        Assert.Equal("cold-start", first.Snapshot.LastRefreshReason);

        var second = await grain.GetSnapshotAsync();
        Assert.Equal(ProjectGitCacheOutcome.CacheHit, second.Outcome);
        Assert.Equal(1, _statusReads);
        Assert.Equal(["cold-start"], _pushReasons);
    }

    [Fact]
    public async Task An_invalidated_repository_is_reread_on_the_next_read_and_a_failed_refresh_keeps_the_stale_snapshot()
    {
        var grain = CreateGrain();
        await grain.GetSnapshotAsync();
        _dirty = true;

        // Invalidating only marks the repository. The status is reread on the next
        // GetRepositoryAsync, which reports the reason "partial-miss" and sees _dirty as true.
        await grain.InvalidateAsync(".", reason: "file-watcher");
        var reread = await grain.GetRepositoryAsync(".");
        Assert.Equal(ProjectGitCacheOutcome.Refreshed, reread.Outcome);
        Assert.True(reread.Repository!.Status.HasUncommittedChanges);
        Assert.Equal("partial-miss", reread.Snapshot!.LastRefreshReason);
        Assert.Equal(ProjectGitCacheOutcome.CacheHit, (await grain.GetRepositoryAsync(".")).Outcome);
        // Two reads in total: the cold start and the partial miss. The cache-hit read just above
        // added none.
        Assert.Equal(2, _statusReads);
        Assert.Equal(ProjectGitCacheOutcome.InvalidRepository, (await grain.GetRepositoryAsync("missing")).Outcome);

        // With the project gone, the refresh fails. The grain returns the failure message together
        // with the last good snapshot, which still holds the dirty status from the reread.
        _project = null;
        var failed = await grain.RefreshAsync(allRepositories: true, reason: "manual");
        Assert.Equal(ProjectGitCacheOutcome.PreservedStaleSnapshot, failed.Outcome);
        Assert.True(failed.Snapshot!.ServedStaleSnapshot);
        Assert.Equal("project removed", failed.FailureMessage);
        Assert.True(Assert.Single(failed.Snapshot.Repositories).Status.HasUncommittedChanges);
    }
}
