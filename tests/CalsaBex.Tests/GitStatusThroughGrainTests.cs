using System.Reflection;
using CalsaBex.Application;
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

/// <summary>
/// GitAppService reads a project's status through the project git grain (a real ProjectGitGrain
/// over a fake project store and git status) and invalidates it after a write.
/// </summary>
public sealed class GitStatusThroughGrainTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "git-status-grain-" + Guid.NewGuid().ToString("N"));
    private readonly ProjectId _projectId = ProjectId.New();
    private int _statusReads;
    private bool _dirty;
    private bool _unreadable;

    public void Dispose()
    {
        if (Directory.Exists(_root))
        {
            Directory.Delete(_root, recursive: true);
        }
    }

    private GitAppService CreateService()
    {
        Directory.CreateDirectory(Path.Combine(_root, ".git"));
        var project = new Project(_projectId, "demo", _root);
        var projects = Fake.Of<IProjectRepository>(out var projectsFake);
        projectsFake.On["GetAsync"] = (_, _) => Task.FromResult(project);
        projectsFake.On["FindAsync"] = (_, _) => Task.FromResult<Project?>(project);
        var git = Fake.Of<IGitService>(out var gitFake);
        gitFake.On["GetRepositoryStatusAsync"] = (_, _) =>
        {
            _statusReads++;
            return Task.FromResult(_unreadable ? null! : new GitStatusDto { Branch = "main", HasUncommittedChanges = _dirty });
        };
        gitFake.On["StageAllAsync"] = (_, _) => Task.FromResult(1);

        var unitOfWorkManager = Fake.Of<IUnitOfWorkManager>(out var unitOfWorkFake);
        unitOfWorkFake.On["Begin"] = (_, _) => Fake.Of<IUnitOfWork>(out _);
        var services = new ServiceCollection()
            .AddSingleton(unitOfWorkManager)
            .AddSingleton(new ProjectGitGrainDbService(projects))
            .AddSingleton(Fake.Of<IGrainRuntime>(out _))
            .BuildServiceProvider();
        var root = Fake.Of<IRootServiceProvider>(out var rootFake);
        rootFake.On["GetService"] = (_, args) => services.GetService((Type)args[0]!);
        var monoSpecs = Fake.Of<IMonoSpecsService>(out var monoSpecsFake);
        monoSpecsFake.On["GetConfigAsync"] = (_, _) => Task.FromResult(new MonoSpecsConfigDto { IsMonoSpecs = false });
        var context = Fake.Of<IGrainContext>(out var contextFake);
        contextFake.On["get_GrainId"] = (_, _) => GrainId.Create("projectgit", _projectId.Value.ToString("D"));
        contextFake.On["get_ActivationServices"] = (_, _) => services;
        var runtimeContext = typeof(Grain).Assembly.GetType("Orleans.Runtime.RuntimeContext")!;
        object?[] arguments = [context, null];
        runtimeContext.GetMethod("SetExecutionContext", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, arguments);
        ProjectGitGrain grain;
        try
        {
            grain = new ProjectGitGrain(
                root,
                monoSpecs,
                new RepositoryScanner(),
                git,
                Fake.Of<IMessageService>(out _),
                Fake.Of<IProjectGitWatcherRegistry>(out _),
                new ProjectGitMonitoringSettings(),
                Options.Create(new ProjectGitCacheOptions()),
                NullLogger<ProjectGitGrain>.Instance);
        }
        finally
        {
            runtimeContext.GetMethod("ResetExecutionContext", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [arguments[1]]);
        }

        var grains = Fake.Of<IGrainFactory>(out var grainsFake);
        grainsFake.On["GetGrain"] = (_, args) => Equals(args[0], _projectId.Value.ToString("D")) ? grain : null;
        return new GitAppService(git, projects, grains);
    }

    [Fact]
    public async Task Status_is_served_from_the_grain_cache_until_a_forced_refresh_rereads_it()
    {
        var service = CreateService();

        var first = await service.GetStatusAsync(_projectId);
        _dirty = true;
        var cached = await service.GetStatusAsync(_projectId);
        var forced = await service.GetStatusAsync(_projectId, forceRefresh: true);

        Assert.Equal(("refresh", false), (first.StatusSource, first.HasUncommittedChanges));
        Assert.Equal(("cache", false), (cached.StatusSource, cached.HasUncommittedChanges));
        Assert.Equal(("forced-refresh", true), (forced.StatusSource, forced.HasUncommittedChanges));
        Assert.Equal(2, _statusReads);
    }

    [Fact]
    public async Task A_write_invalidates_the_repository_so_the_next_plain_read_rereads_it()
    {
        var service = CreateService();
        await service.GetStatusByPathAsync(_projectId, ".");
        _dirty = true;

        Assert.Equal(1, await service.StageAllAsync(_projectId));
        var afterStage = await service.GetStatusByPathAsync(_projectId, " ");

        Assert.True(afterStage.HasUncommittedChanges);
        Assert.Equal(2, _statusReads);
    }

    [Fact]
    public async Task A_repository_outside_the_snapshot_gives_no_status_and_an_unread_status_is_not_loaded()
    {
        var service = CreateService();
        Directory.CreateDirectory(Path.Combine(_root, "other"));
        _unreadable = true;

        Assert.Null(await service.GetStatusByPathAsync(_projectId, "other"));
        await Assert.ThrowsAsync<GitStatusNotLoadedException>(() => service.GetStatusAsync(_projectId));
    }
}
