/*
 * Serves one project's git state from a published state object that invalidations and refreshes
 * replace as a whole, and keys the project by the grain's string key parsed as a GUID. Every read
 * and refresh path goes through ExecuteRefreshAsync, which runs behind a single-slot gate. It
 * chooses between rereading only the named repositories and rebuilding the project, then publishes
 * the result and can broadcast it. A rebuild loads the project record in a unit of work and finds
 * its repositories, either monospecs sub-repositories or the root alone. It then reads each
 * repository's status with bounded concurrency and updates the file watchers when the repository
 * list changes. InvalidateAsync only records marks, which the timer registered on activation later
 * picks up.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.SignalR;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

/// <summary>
/// Per-project git snapshot cache. A read is served from the published snapshot while its last
/// refresh attempt is inside the freshness window and nothing in it was invalidated; otherwise the
/// stale part is refreshed first (the invalidated repositories only, or the whole project). A
/// failed refresh keeps serving the earlier snapshot, marked stale. Pending invalidations are
/// refreshed by the background poll while automatic git work is admitted, and every new snapshot is
/// pushed to clients.
/// </summary>
internal sealed class ProjectGitGrain : Grain, IProjectGitGrain
{
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IMonoSpecsService _monoSpecsService;
    private readonly RepositoryScanner _repositoryScanner;
    private readonly IGitService _gitService;
    private readonly IMessageService _messageService;
    private readonly IProjectGitWatcherRegistry _watcherRegistry;
    /// <summary>
    /// Both the background poll and watcher registration go ahead only when TryAdmitAutomaticWork
    /// succeeds.
    /// </summary>
    private readonly ProjectGitMonitoringSettings _monitoringSettings;
    private readonly ProjectGitCacheOptions _options;
    private readonly ILogger<ProjectGitGrain> _logger;
    // Refreshes run one at a time even when an interleaved read starts one.
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    // Swapped whole, so an interleaved read always sees one consistent state.
    private ProjectGitPublishedState _published = ProjectGitPublishedState.Empty;
    /// <summary>
    /// Holds the reason given to the latest InvalidateAsync call, which the background poll passes
    /// on as the broadcast reason. Each call overwrites it, even with null, and a refresh does not
    /// clear it.
    /// </summary>
    private string? _invalidationReason;

    public ProjectGitGrain(
        IRootServiceProvider rootServiceProvider,
        IMonoSpecsService monoSpecsService,
        RepositoryScanner repositoryScanner,
        IGitService gitService,
        IMessageService messageService,
        IProjectGitWatcherRegistry watcherRegistry,
        ProjectGitMonitoringSettings monitoringSettings,
        IOptions<ProjectGitCacheOptions> options,
        ILogger<ProjectGitGrain> logger)
    {
        _rootServiceProvider = rootServiceProvider;
        _monoSpecsService = monoSpecsService;
        _repositoryScanner = repositoryScanner;
        _gitService = gitService;
        _messageService = messageService;
        _watcherRegistry = watcherRegistry;
        _monitoringSettings = monitoringSettings;
        _options = options.Value;
        _logger = logger;
    }

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The poll first runs one BackgroundPollingInterval after activation and then repeats at
        // that interval for as long as the activation lives.
        this.RegisterGrainTimer(PollInvalidationsAsync, _options.BackgroundPollingInterval, _options.BackgroundPollingInterval);
        return base.OnActivateAsync(cancellationToken);
    }

    public async Task<ProjectGitQueryResult> GetSnapshotAsync(bool forceRefresh = false)
    {
        // The checks and the cache hit below all use this one local copy of the state.
        var published = _published;
        // IsFresh can only be true when a snapshot exists, so the Snapshot! below is never null.
        // Any pending invalidated repository sends the whole read to a refresh.
        if (!forceRefresh && IsFresh(published) && published.InvalidatedRepositories.Count == 0)
        {
            return ToQueryResult(ProjectGitRefreshExecutionResult.CacheHit(published.Snapshot!), null);
        }

        // forceRefresh is passed as both allRepositories and forced, so a forced read rebuilds the
        // whole project. An unforced read refreshes only what is stale.
        return ToQueryResult(await ExecuteRefreshAsync(null, forceRefresh, forceRefresh, null), null);
    }

    public async Task<ProjectGitQueryResult> GetRepositoryAsync(string repositoryPath, bool forceRefresh = false)
    {
        var published = _published;
        // A cache hit needs fresh state, the repository not invalidated, and the repository
        // present in the snapshot. An unknown path always goes on to a refresh, which rebuilds the
        // project to look for it.
        if (!forceRefresh
            && IsFresh(published)
            && !published.InvalidatedRepositories.Contains(repositoryPath)
            && FindRepository(published.Snapshot!, repositoryPath) is not null)
        {
            return ToQueryResult(ProjectGitRefreshExecutionResult.CacheHit(published.Snapshot!), repositoryPath);
        }

        // allRepositories stays false even when the read is forced, so a forced read of a known
        // repository in a fresh snapshot rereads just that repository.
        var result = await ExecuteRefreshAsync(repositoryPath, false, forceRefresh, null);
        return ToQueryResult(result, repositoryPath);
    }

    public async Task<ProjectGitQueryResult> RefreshAsync(string repositoryPath = null, bool allRepositories = false, string reason = null)
    {
        // This call is always forced, so with no path and allRepositories false the target list is
        // empty and the whole project is rebuilt.
        var result = await ExecuteRefreshAsync(repositoryPath, allRepositories, true, reason);
        return ToQueryResult(result, repositoryPath);
    }

    public async Task WarmRefreshAsync(string repositoryPath = null, bool allRepositories = false, string reason = null)
    {
        // Runs the same refresh as RefreshAsync but throws away the returned outcome, including a
        // Failed one.
        await ExecuteRefreshAsync(repositoryPath, allRepositories, true, reason);
    }

    public Task InvalidateAsync(string repositoryPath = null, bool allRepositories = false, string reason = null)
    {
        var published = _published;
        // A null path counts as invalidating everything, and once the state is fully invalidated
        // it stays so until a refresh publishes new state.
        var fullyInvalidated = published.IsFullyInvalidated || allRepositories || repositoryPath is null;
        // Example: with [a] pending, invalidating b gives [a, b] and not fully invalidated. A
        // later call with a null path keeps [a, b] and sets the flag.
        IEnumerable<string> invalidated = fullyInvalidated
            ? published.InvalidatedRepositories
            : published.InvalidatedRepositories.Append(repositoryPath!);
        // The snapshot itself is kept, so callers can still be served it; only the freshness
        // decision changes.
        _published = ProjectGitPublishedState.Create(published.Snapshot, invalidated, fullyInvalidated);
        _invalidationReason = reason;
        _logger.LogDebug(
            "Project git snapshot {ProjectId} invalidated. RepositoryPath={RepositoryPath} Reason={Reason}",
            this.GetPrimaryKeyString(),
            repositoryPath ?? "(all)",
            reason ?? "(none)");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Refreshes what was invalidated since the last refresh; a grain that never built a snapshot
    /// has nothing to bring up to date.
    /// </summary>
    private async Task PollInvalidationsAsync(CancellationToken cancellationToken)
    {
        // The poll skips when no snapshot was ever built, when nothing is pending, or when
        // automatic work is not admitted. A skipped tick leaves the marks in place for the next
        // one.
        var published = _published;
        if (published.Snapshot is null
            || (!published.IsFullyInvalidated && published.InvalidatedRepositories.Count == 0)
            || !_monitoringSettings.TryAdmitAutomaticWork(out _))
        {
            return;
        }

        // Being unforced with no path, the refresh targets the pending repositories. Once the
        // snapshot has aged past FreshnessWindow, even one pending repository causes a full
        // rebuild.
        await ExecuteRefreshAsync(null, false, false, _invalidationReason);
    }

    private bool IsFresh(ProjectGitPublishedState published)
    {
        // Freshness is counted from the last attempt, not the last success. After a failure at
        // time t, reads are served the preserved snapshot as a cache hit until t plus
        // FreshnessWindow, unless marks are still pending.
        return published.Snapshot?.LastAttemptedRefreshAtUtc is { } attemptedAt
            && !published.IsFullyInvalidated
            && DateTime.UtcNow - attemptedAt < _options.FreshnessWindow;
    }

    /// <summary>
    /// A null repositoryPath without allRepositories refreshes the invalidated repositories when
    /// only some were invalidated, and the whole project otherwise. A whole-project refresh also
    /// runs when a named repository is not in the snapshot, since it may have been added since.
    /// </summary>
    private async Task<ProjectGitRefreshExecutionResult> ExecuteRefreshAsync(
        string? repositoryPath,
        bool allRepositories,
        bool forced,
        string? reason)
    {
        // Waits with no cancellation token. Queued callers run one after another, and each reads
        // _published again once inside the gate.
        await _refreshGate.WaitAsync();
        try
        {
            // Reading the state after the gate lets a queued caller see whatever the previous
            // refresh published.
            var published = _published;
            var snapshot = published.Snapshot;
            // This value is stored as StatusSource on every repository entry that gets reread.
            var statusSource = forced ? "forced-refresh" : "refresh";
            // A forced refresh without a named repository takes the whole project.
            IReadOnlyCollection<string> targets = repositoryPath is not null ? [repositoryPath]
                : forced ? []
                : published.InvalidatedRepositories;
            // Example: targets [a] with a in a fresh snapshot are refreshed in place, while
            // targets [a, new], or a window that has expired, cause a full rebuild.
            var partial = snapshot is not null
                && !allRepositories
                && IsFresh(published)
                && targets.Count > 0
                && targets.All(path => FindRepository(snapshot, path) is not null);
            // Only unforced calls with no path can stop here, and only when the state is fresh and
            // nothing is pending.
            if (!forced && !partial && IsFresh(published) && repositoryPath is null && targets.Count == 0)
            {
                // A refresh queued behind this gate already brought the snapshot up to date.
                return ProjectGitRefreshExecutionResult.CacheHit(snapshot!);
            }

            // A full rebuild stamps this time, and so does a preserved stale snapshot. A partial
            // refresh keeps the snapshot's earlier attempt time, so it does not extend the
            // freshness window.
            var attemptedAt = DateTime.UtcNow;
            // The first matching case wins, so a forced call on a grain with no snapshot is
            // cold-start, not manual. "unknown" labels a rebuild after a whole-project
            // invalidation.
            var refreshReason = snapshot is null ? "cold-start"
                : forced ? "manual"
                : partial ? "partial-miss"
                : published.IsFullyInvalidated ? "unknown"
                : "ttl-expired";
            ProjectGitSnapshot refreshed;
            try
            {
                refreshed = partial
                    ? await RefreshRepositoriesAsync(snapshot!, targets, statusSource, refreshReason)
                    : await BuildSnapshotAsync(snapshot, statusSource, refreshReason, attemptedAt);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "Project git refresh failed for project {ProjectId}", this.GetPrimaryKeyString());
                // With nothing earlier to fall back on, the failure is returned and _published
                // stays as it was.
                if (snapshot is null)
                {
                    return ProjectGitRefreshExecutionResult.Failed(exception.Message);
                }

                // The published snapshot object is left untouched, and its repository entries are
                // reused as they were.
                var stale = CopySnapshot(snapshot, snapshot.Repositories);
                stale.LastAttemptedRefreshAtUtc = attemptedAt;
                stale.FailureMessage = exception.Message;
                stale.ServedStaleSnapshot = true;
                // Pending marks and the full-invalidation flag survive the failure, so the next
                // poll or read tries again.
                _published = ProjectGitPublishedState.Create(stale, published.InvalidatedRepositories, published.IsFullyInvalidated);
                return ProjectGitRefreshExecutionResult.PreservedStale(stale, exception.Message);
            }

            // This uses the current _published rather than the copy taken on entry, so marks added
            // during the awaits are kept and only the refreshed targets are removed. A full
            // rebuild clears every mark, including any added meanwhile.
            IEnumerable<string> remaining = partial
                ? _published.InvalidatedRepositories.Except(targets, _published.InvalidatedRepositories.Comparer)
                : [];
            // Publishing here also clears the full-invalidation flag.
            _published = ProjectGitPublishedState.Create(refreshed, remaining, false);
            if (_options.BroadcastSnapshotUpdates)
            {
                // The caller's reason takes priority over the computed one. The broadcast runs
                // while the gate is held, and an exception from it propagates after the new state
                // has already been published.
                await _messageService.SendProjectGitSnapshotUpdatedAsync(refreshed, reason ?? refreshReason);
            }

            return ProjectGitRefreshExecutionResult.Refreshed(refreshed);
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    private async Task<ProjectGitSnapshot> BuildSnapshotAsync(
        ProjectGitSnapshot? previous,
        string statusSource,
        string refreshReason,
        DateTime attemptedAt)
    {
        // The grain key must be a GUID string; Guid.Parse throws otherwise, and
        // ExecuteRefreshAsync treats that as a failed refresh.
        var projectId = ProjectId.From(Guid.Parse(this.GetPrimaryKeyString()));
        // A missing project becomes an exception so that it follows the same failure path.
        var project = await _rootServiceProvider.RunInUoWAsync(
            async (ProjectGitGrainDbService dbService) => await dbService.GetProjectAsync(projectId))
            ?? throw new InvalidOperationException($"Project {projectId.Value:D} was not found.");
        var projectRoot = Path.GetFullPath(project.Path);
        var config = await _monoSpecsService.GetConfigAsync(projectRoot);
        List<RepositoryInfoDto> repositories;
        // A monospecs project lists its sub-repositories. Any other project is one repository at
        // its root, with both of its paths set to ".".
        if (config.IsMonoSpecs)
        {
            repositories = await _monoSpecsService.GetSubRepositoryTopologyAsync(projectRoot);
        }
        else
        {
            var main = await _repositoryScanner.ValidateRepositoryInfoAsync(projectRoot)
                ?? throw new DirectoryNotFoundException($"Project path '{projectRoot}' does not exist.");
            main.Path = ".";
            main.RelativePath = ".";
            repositories = [main];
        }

        // Each entry starts with the status the previous snapshot held for the same relative path,
        // so a failed status read can fall back on it; new repositories start with null. For
        // example, "." resolves to the project root as its full path.
        var entries = await RefreshEntriesAsync(
            repositories.Select(repository => new ProjectGitRepositorySnapshot
            {
                RepositoryPath = repository.RelativePath,
                FullPath = Path.GetFullPath(repository.RelativePath, projectRoot),
                Repository = repository,
                Status = previous is null ? null! : FindRepository(previous, repository.RelativePath)?.Status!,
            }),
            statusSource);

        var snapshot = new ProjectGitSnapshot
        {
            ProjectId = projectId.Value,
            ProjectPath = projectRoot,
            IsMonoSpecs = config.IsMonoSpecs,
            Repositories = entries,
            LastAttemptedRefreshAtUtc = attemptedAt,
            LastSuccessfulRefreshAtUtc = attemptedAt,
            LastRefreshReason = refreshReason,
        };

        // Watchers follow the repository set, so they are rebuilt only when it changes.
        if ((previous is null || !previous.Repositories.Select(entry => entry.RepositoryPath)
                .SequenceEqual(entries.Select(entry => entry.RepositoryPath)))
            && _monitoringSettings.TryAdmitAutomaticWork(out _))
        {
            // This runs only when the ordered list of paths differs, and a reordering counts as a
            // change. If admission is refused, later rebuilds compare against this snapshot's
            // list, so registration waits for another change.
            _watcherRegistry.RegisterOrUpdate(
                projectId,
                projectRoot,
                entries.ToDictionary(entry => entry.RepositoryPath, entry => entry.FullPath, StringComparer.Ordinal));
        }

        return snapshot;
    }

    private async Task<ProjectGitSnapshot> RefreshRepositoriesAsync(
        ProjectGitSnapshot snapshot,
        IReadOnlyCollection<string> targets,
        string statusSource,
        string refreshReason)
    {
        // Only entries named in targets are reread, matched with the same comparer as the
        // invalidation marks.
        var refreshed = await RefreshEntriesAsync(
            snapshot.Repositories.Where(entry => targets.Contains(entry.RepositoryPath, _published.InvalidatedRepositories.Comparer)),
            statusSource);
        // Updates are matched with exact == on the path and kept in snapshot order. Untouched
        // entries are copied with their old status and time, and their StatusSource becomes
        // "cache".
        var repositories = snapshot.Repositories
            .Select(entry => refreshed.FirstOrDefault(update => update.RepositoryPath == entry.RepositoryPath)
                ?? CopyEntry(entry, entry.Repository, entry.Status, entry.RefreshedAtUtc, "cache"))
            .ToList();
        // Any earlier FailureMessage and ServedStaleSnapshot flag carry over, and so do both
        // timestamps.
        var updated = CopySnapshot(snapshot, repositories);
        updated.LastRefreshReason = refreshReason;
        return updated;
    }

    /// <summary>
    /// Reads the status of each repository, at most MaxConcurrentRepositoryRefreshes at a time. A
    /// repository whose status cannot be read keeps its earlier status, marked stale.
    /// </summary>
    private async Task<List<ProjectGitRepositorySnapshot>> RefreshEntriesAsync(
        IEnumerable<ProjectGitRepositorySnapshot> entries,
        string statusSource)
    {
        // Concurrency is at least one even when it is configured as zero or negative. Each
        // repository task waits here before its git call.
        using var throttle = new SemaphoreSlim(Math.Max(1, _options.MaxConcurrentRepositoryRefreshes));
        // Task.WhenAll returns results in input order, so entries keep repository order, and one
        // status read that throws fails the whole refresh.
        var refreshed = await Task.WhenAll(entries.Select(async entry =>
        {
            await throttle.WaitAsync();
            try
            {
                var status = await _gitService.GetRepositoryStatusAsync(entry.FullPath);
                var refreshedAt = DateTime.UtcNow;
                // On a null status, the earlier status is kept and marked stale, or stays null for
                // a repository that was never read.
                if (status is null)
                {
                    return CopyEntry(entry, entry.Repository, MarkStale(entry.Status), refreshedAt, statusSource);
                }

                // The repository's branch and change flag are updated to match the new status.
                var repository = entry.Repository;
                repository.Branch = status.Branch;
                repository.HasUncommittedChanges = status.HasUncommittedChanges;
                return CopyEntry(entry, repository, status, refreshedAt, statusSource);
            }
            finally
            {
                throttle.Release();
            }
        }));
        return refreshed.ToList();
    }

    /// <summary>
    /// Builds a new status object instead of setting the flag on the existing one. A null status
    /// stays null, which happens for a repository that has no status yet.
    /// </summary>
    private static GitStatusDto MarkStale(GitStatusDto? status)
    {
        if (status is null)
        {
            return null!;
        }

        return new GitStatusDto
        {
            Branch = status.Branch,
            RemoteUrl = status.RemoteUrl,
            RemoteHost = status.RemoteHost,
            IsGitHubRemote = status.IsGitHubRemote,
            StatusSource = status.StatusSource,
            ServedStaleSnapshot = true,
            RefreshedAtUtc = status.RefreshedAtUtc,
            HasUncommittedChanges = status.HasUncommittedChanges,
        };
    }

    /// <summary>
    /// The path and full path come from the old entry, and every other field comes from the caller.
    /// </summary>
    private static ProjectGitRepositorySnapshot CopyEntry(
        ProjectGitRepositorySnapshot entry,
        RepositoryInfoDto repository,
        GitStatusDto status,
        DateTime refreshedAtUtc,
        string statusSource)
    {
        return new ProjectGitRepositorySnapshot
        {
            RepositoryPath = entry.RepositoryPath,
            FullPath = entry.FullPath,
            Repository = repository,
            Status = status,
            RefreshedAtUtc = refreshedAtUtc,
            StatusSource = statusSource,
        };
    }

    /// <summary>
    /// Copies every snapshot field except the repository list, which the caller supplies; callers
    /// then overwrite the fields that differ.
    /// </summary>
    private static ProjectGitSnapshot CopySnapshot(ProjectGitSnapshot snapshot, List<ProjectGitRepositorySnapshot> repositories)
    {
        return new ProjectGitSnapshot
        {
            ProjectId = snapshot.ProjectId,
            ProjectPath = snapshot.ProjectPath,
            IsMonoSpecs = snapshot.IsMonoSpecs,
            Repositories = repositories,
            LastAttemptedRefreshAtUtc = snapshot.LastAttemptedRefreshAtUtc,
            LastSuccessfulRefreshAtUtc = snapshot.LastSuccessfulRefreshAtUtc,
            FailureMessage = snapshot.FailureMessage,
            ServedStaleSnapshot = snapshot.ServedStaleSnapshot,
            LastRefreshReason = snapshot.LastRefreshReason,
        };
    }

    /// <summary>
    /// Uses the invalidation set's comparer, so lookups match paths the same way the invalidation
    /// marks do.
    /// </summary>
    private ProjectGitRepositorySnapshot? FindRepository(ProjectGitSnapshot snapshot, string repositoryPath)
    {
        var comparer = _published.InvalidatedRepositories.Comparer;
        return snapshot.Repositories.FirstOrDefault(entry => comparer.Equals(entry.RepositoryPath, repositoryPath));
    }

    /// <summary>
    /// A named repository missing from the snapshot that was served gives InvalidRepository.
    /// </summary>
    private ProjectGitQueryResult ToQueryResult(ProjectGitRefreshExecutionResult result, string? repositoryPath)
    {
        // No repository is looked up when no path was given or when a failed refresh left no
        // snapshot.
        var repository = repositoryPath is null || result.Snapshot is null ? null : FindRepository(result.Snapshot, repositoryPath);
        // A failed refresh with no snapshot keeps its Failed outcome and message, even for a named
        // repository.
        var invalidRepository = repositoryPath is not null && result.Snapshot is not null && repository is null;
        return new ProjectGitQueryResult
        {
            Outcome = invalidRepository ? ProjectGitCacheOutcome.InvalidRepository : result.Outcome,
            Snapshot = result.Snapshot,
            Repository = repository,
            FailureMessage = invalidRepository
                ? $"Repository '{repositoryPath}' is not part of the project."
                : result.FailureMessage,
            RequestedRepositoryPath = repositoryPath,
        };
    }
}
