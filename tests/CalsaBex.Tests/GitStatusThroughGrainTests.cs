/*
 * Checks how GitAppService serves a project's git status through a real project git grain that
 * sits over a fake project repository and a fake git service. The fake git service counts its
 * reads in `_statusReads` and reports the `_dirty` and `_unreadable` flags as they stand at call
 * time. Tests flip those flags between calls and then compare the read count to tell a cache hit
 * from a reread. Each test gets its own temporary root holding a `.git` folder, and Dispose
 * deletes that root.
 */
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Orleans;
using Xunit;
using Fake = CalsaBex.Tests.CalreroTaskSessionTests.Fake;

namespace CalsaBex.Tests;

/// <summary>
/// GitAppService reads a project's status through the project git grain (a real ProjectGitGrain
/// over a fake project store and git status) and invalidates it after a write.
/// </summary>
public sealed class GitStatusThroughGrainTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder and project id,
    /// and no state is shared between tests.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "git-status-grain-" + Guid.NewGuid().ToString("N"));
    private readonly ProjectId _projectId = ProjectId.New();
    /// <summary>
    /// Incremented on each call to the fake GetRepositoryStatusAsync. It rises only when the grain
    /// actually rereads, so a status served from cache leaves it unchanged.
    /// </summary>
    private int _statusReads;
    private bool _dirty;
    /// <summary>
    /// When set, the fake git service returns a null status instead of a DTO.
    /// </summary>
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
        // Creates the project root with a `.git` folder inside it before the project and grain are
        // built over that root.
        Directory.CreateDirectory(Path.Combine(_root, ".git"));
        var project = new Project(_projectId, "demo", _root);
        var projects = Fake.Of<IProjectRepository>(out var projectsFake);
        projectsFake.On["GetAsync"] = (_, _) => Task.FromResult(project);
        projectsFake.On["FindAsync"] = (_, _) => Task.FromResult<Project?>(project);
        var git = Fake.Of<IGitService>(out var gitFake);
        gitFake.On["GetRepositoryStatusAsync"] = (_, _) =>
        {
            _statusReads++;
            // The flags are read on each call, not when the fake is set up, so a flag changed
            // later in a test shows up on the next real read.
            return Task.FromResult(_unreadable ? null! : new GitStatusDto { Branch = "main", HasUncommittedChanges = _dirty });
        };
        gitFake.On["StageAllAsync"] = (_, _) => Task.FromResult(1);

        var grain = ProjectGitGrainTests.NewGrain(_projectId.Value, projects, git, Fake.Of<IMessageService>(out _));

        var grains = Fake.Of<IGrainFactory>(out var grainsFake);
        // Hands out the grain only when the key is the project id in "D" format (hyphenated GUID).
        // Any other key gets null.
        grainsFake.On["GetGrain"] = (_, args) => Equals(args[0], _projectId.Value.ToString("D")) ? grain : null;
        return new GitAppService(git, projects, grains);
    }

    [Fact]
    public async Task Status_is_served_from_the_grain_cache_until_a_forced_refresh_rereads_it()
    {
        var service = CreateService();

        // Trace: the first call loads status with dirty false and counts one read. The second call
        // comes from cache and still reports false, even though `_dirty` is now true. The forced
        // call rereads and sees true, which makes two reads in all.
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
        // The "." read and the later " " read both reach the project's own repository, as the
        // final assertions show. The first one loads the cache.
        await service.GetStatusByPathAsync(_projectId, ".");
        _dirty = true;

        Assert.Equal(1, await service.StageAllAsync(_projectId));
        // The stage call invalidated the cache, so this plain read goes back to git. That is the
        // second counted read, and it now reports the dirty tree.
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

        // "other" has no `.git` of its own, so its status is null. With `_unreadable` set, the
        // fake returns null, and the project read then throws GitStatusNotLoadedException instead
        // of handing back a null status.
        Assert.Null(await service.GetStatusByPathAsync(_projectId, "other"));
        await Assert.ThrowsAsync<GitStatusNotLoadedException>(() => service.GetStatusAsync(_projectId));
    }
}
