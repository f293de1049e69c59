/*
 * Keeps one file-system watcher per project with a non-blank path, and rechecks that project's
 * scheduled plan definitions on registration, after watched events settle, and on every heartbeat
 * tick. SyncProjectsAsync reconciles the registration dictionary against the repository under a
 * registry-wide gate. Each ProjectRegistration owns its watcher, a one-shot debounce timer and a
 * per-project CheckGate. When the debounce fires, the registration re-resolves its watch path and
 * calls back into CheckAsync. CheckAsync acts only when the current signature differs from the
 * recorded one. The heartbeat exists only after StartAsync runs, and Dispose stops it along with
 * every registration.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.SignalR;
using System.Collections.Concurrent;

namespace CalsaBex.Orleans;

/// <summary>
/// Watches accessible project roots for out-of-band edits to managed scheduled
/// plan yaml definitions.
///
/// One <see cref="FileSystemWatcher"/> per registered project root, plus a
/// periodic heartbeat rescan because <see cref="FileSystemWatcher"/> silently
/// drops events under buffer overrun. Debouncing and signature checks make
/// watcher events and the heartbeat share one decision path.
/// </summary>
internal sealed class ProjectScheduledPlanWatcherRegistry : IDisposable
{
    private readonly IProjectRepository _projectRepository;
    private readonly IProjectScheduledPlanDefinitionStore _definitions;
    private readonly IScheduledPlanStore _plans;
    private readonly IScheduledPlanChangeNotifier _notifier;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<ProjectScheduledPlanWatcherRegistry> _logger;
    private readonly ProjectScheduledPlanWatchOptions _options;

    /// <summary>
    /// Keyed by project id. A registration is rebuilt when the project's resolved root changes, and
    /// dropped when the project disappears or its path becomes blank.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ProjectRegistration> _registrations = new();
    /// <summary>
    /// Serializes SyncProjectsAsync, so StartAsync and overlapping heartbeat rescans never add,
    /// replace or remove registrations at the same time.
    /// </summary>
    private readonly SemaphoreSlim _syncGate = new(1, 1);
    /// <summary>
    /// Null until StartAsync runs, so no heartbeat rescans happen before start.
    /// </summary>
    private Timer? _heartbeat;
    private bool _disposed;

    public ProjectScheduledPlanWatcherRegistry(
        IProjectRepository projectRepository,
        IProjectScheduledPlanDefinitionStore definitions,
        IScheduledPlanStore plans,
        IScheduledPlanChangeNotifier notifier,
        IGrainFactory grainFactory,
        ILogger<ProjectScheduledPlanWatcherRegistry> logger,
        ProjectScheduledPlanWatchOptions? options = null)
    {
        _projectRepository = projectRepository;
        _definitions = definitions;
        _plans = plans;
        _notifier = notifier;
        _grainFactory = grainFactory;
        _logger = logger;
        // The default is a 500 ms debounce, a 60 s heartbeat and a 64 KiB watcher buffer.
        _options = options ?? ProjectScheduledPlanWatchOptions.Default;
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        // Timer creation and Dispose share this lock, so a disposed registry never starts a
        // heartbeat. The ??= keeps repeated StartAsync calls from creating a second timer.
        lock (this)
        {
            if (_disposed)
            {
                return;
            }

            // The tick discards the task, and SafeRescanAsync logs failures other than
            // cancellation. The first tick comes one full heartbeat after start because the sync
            // below already checks every project.
            _heartbeat ??= new Timer(
                _ => _ = SafeRescanAsync("heartbeat"),
                state: null,
                dueTime: _options.Heartbeat,
                period: _options.Heartbeat);
        }

        // Registers and checks every project immediately instead of waiting for the first tick.
        await SyncProjectsAsync(cancellationToken);
    }

    /// <summary>Re-reads all project paths and re-checks every registered project.</summary>
    internal async Task RescanAsync(CancellationToken cancellationToken = default)
    {
        await SyncProjectsAsync(cancellationToken);

        foreach (var registration in _registrations.Values.ToList())
        {
            // Recreates a watcher lost to an error or never started, and moves an ancestor watch
            // onto the plans folder if it has appeared. Projects just registered by the sync are
            // checked a second time here, but their signature now matches, so that check returns
            // early.
            registration.EnsureWatcher();
            await CheckAsync(registration, "heartbeat", cancellationToken);
        }
    }

    internal bool IsRegistered(Guid projectId) => _registrations.ContainsKey(projectId);

    /// <summary>The directory a project currently watches, or null.</summary>
    internal string? WatchedPathFor(Guid projectId) =>
        _registrations.TryGetValue(projectId, out var registration) ? registration.WatchedPath : null;

    public void Dispose()
    {
        lock (this)
        {
            if (_disposed)
            {
                return;
            }

            // Set under the same lock StartAsync takes, so a later StartAsync returns without
            // creating a timer.
            _disposed = true;
            _heartbeat?.Dispose();
        }

        foreach (var registration in _registrations.Values)
        {
            registration.Dispose();
        }

        // Cleared after each registration is disposed, so IsRegistered and WatchedPathFor report
        // nothing afterwards.
        _registrations.Clear();
        _syncGate.Dispose();
    }

    private async Task SyncProjectsAsync(CancellationToken cancellationToken)
    {
        // Cancellation applies to waiting for the gate and to the checks below. The repository
        // read takes no token.
        await _syncGate.WaitAsync(cancellationToken);
        try
        {
            var projects = await _projectRepository.GetListAsync();
            // Projects with a blank path are skipped. GetFullPath resolves each root to an
            // absolute form before the ordinal comparison below.
            var roots = projects
                .Where(project => !string.IsNullOrWhiteSpace(project.Path))
                .ToDictionary(project => project.Id.Value, project => Path.GetFullPath(project.Path));

            foreach (var (projectId, rootPath) in roots)
            {
                if (_registrations.TryGetValue(projectId, out var existing))
                {
                    // An unchanged root keeps its registration, watcher and any pending debounce
                    // as they are.
                    if (string.Equals(existing.RootPath, rootPath, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    existing.Dispose();
                    _registrations.TryRemove(projectId, out _);
                }

                // Every new or rebuilt registration is checked at once with the reason
                // "registered", so edits made while it was unwatched are picked up.
                var registration = new ProjectRegistration(projectId, rootPath, _options, _logger, OnSettledAsync);
                _registrations[projectId] = registration;
                registration.EnsureWatcher();
                await CheckAsync(registration, "registered", cancellationToken);
            }

            // Projects no longer returned, or whose path is now blank, lose their registration and
            // watcher.
            foreach (var projectId in _registrations.Keys.Where(id => !roots.ContainsKey(id)).ToList())
            {
                if (_registrations.TryRemove(projectId, out var removed))
                {
                    removed.Dispose();
                }
            }
        }
        finally
        {
            _syncGate.Release();
        }
    }

    /// <summary>
    /// This is the debounce callback target. It runs without a token and logs instead of throwing,
    /// because Settle discards the returned task.
    /// </summary>
    private Task OnSettledAsync(ProjectRegistration registration)
        => CheckSafelyAsync(registration, "file-event");

    private async Task SafeRescanAsync(string reason)
    {
        try
        {
            await RescanAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Scheduled plan rescan ({Reason}) failed.", reason);
        }
    }

    private async Task CheckSafelyAsync(ProjectRegistration registration, string reason)
    {
        try
        {
            await CheckAsync(registration, reason, CancellationToken.None);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                ex,
                "Scheduled plan check ({Reason}) failed for project {ProjectId}.",
                reason,
                registration.ProjectId);
        }
    }

    private async Task CheckAsync(
        ProjectRegistration registration,
        string reason,
        CancellationToken cancellationToken)
    {
        // The per-project gate stops registration, heartbeat and file-event checks for one project
        // from reading and recording signatures at the same time.
        await registration.CheckGate.WaitAsync(cancellationToken);
        try
        {
            var signature = await _definitions.GetSignatureAsync(registration.RootPath, cancellationToken);
            // A project with nothing recorded is compared against EmptySignature.
            var recorded = _definitions.GetRecordedSignature(registration.ProjectId) ?? _definitions.EmptySignature;

            if (string.Equals(signature, recorded, StringComparison.Ordinal))
            {
                return;
            }

            var definitions = await _definitions.ReadAsync(
                registration.ProjectId,
                registration.RootPath,
                cancellationToken);
            // Records the signature returned with the definitions just read, not the one computed
            // above, so the recorded value matches what was read.
            _definitions.RecordSignature(registration.ProjectId, definitions.Signature);

            _logger.LogInformation(
                "Scheduled plans changed for project {ProjectId} ({Reason}).",
                registration.ProjectId,
                reason);

            // The steps run in this order: the scheduler grain, then the plan store's file
            // reconcile, then the client notification for this project.
            await _grainFactory.GetScheduledPlanSchedulerGrain().NotifyPlansChangedAsync();
            await _plans.ReconcileFilesAsync(cancellationToken);
            await _notifier.NotifyScheduledPlansChangedAsync(registration.ProjectId, cancellationToken);
        }
        finally
        {
            registration.CheckGate.Release();
        }
    }

    /// <summary>
    /// Holds the state for one project: its watcher, the debounce timer and the CheckGate used by
    /// CheckAsync. _sync guards the watcher and the disposed flag against watcher callbacks, timer
    /// callbacks and Dispose.
    /// </summary>
    private sealed class ProjectRegistration : IDisposable
    {
        private readonly ProjectScheduledPlanWatchOptions _options;
        private readonly ILogger _logger;
        private readonly Func<ProjectRegistration, Task> _onSettled;
        private readonly string _plansFolder;
        private readonly string _tallatiaFolder;

        private FileSystemWatcher? _watcher;
        private readonly Timer _debounce;
        private bool _disposed;
        private readonly object _sync = new();

        public SemaphoreSlim CheckGate { get; } = new(1, 1);

        public ProjectRegistration(
            Guid projectId,
            string rootPath,
            ProjectScheduledPlanWatchOptions options,
            ILogger logger,
            Func<ProjectRegistration, Task> onSettled)
        {
            ProjectId = projectId;
            RootPath = rootPath;
            _options = options;
            _logger = logger;
            _onSettled = onSettled;
            _plansFolder = ProjectScheduledPlanDefinitionStore.GetPlansFolderPath(rootPath);
            // The parent of the plans folder is the first fallback watch target. The
            // null-forgiving operator assumes the plans folder path has a parent.
            _tallatiaFolder = Path.GetDirectoryName(_plansFolder)!;
            // Created disarmed. Restart arms it as a one-shot.
            _debounce = new Timer(
                _ => Settle(),
                state: null,
                dueTime: Timeout.Infinite,
                period: Timeout.Infinite);
        }

        public Guid ProjectId { get; }

        public string RootPath { get; }

        /// <summary>The directory currently watched, or null when unwatched.</summary>
        public string? WatchedPath
        {
            get
            {
                lock (_sync)
                {
                    return _watcher?.Path;
                }
            }
        }

        /// <summary>
        /// Watches the plans folder when it exists, otherwise the nearest
        /// existing ancestor inside the accessible root. The ancestor promotes
        /// to the plans folder once it appears.
        /// </summary>
        public void EnsureWatcher()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                var target = ResolveWatchPath();
                if (target is null)
                {
                    _watcher?.Dispose();
                    _watcher = null;
                    return;
                }

                // A watcher on the same path that still raises events is kept. Otherwise it is
                // replaced, which also covers promotion from an ancestor to the plans folder.
                if (_watcher is not null
                    && string.Equals(_watcher.Path, target, StringComparison.Ordinal)
                    && _watcher.EnableRaisingEvents)
                {
                    return;
                }

                _watcher?.Dispose();
                // CreateWatcher returns null when the watcher cannot start. The project then stays
                // unwatched until the next EnsureWatcher call, such as the heartbeat's.
                _watcher = CreateWatcher(target);
            }
        }

        /// <summary>
        /// Tries the plans folder, then its parent, then the root. Null when even the root is
        /// missing, and the caller then drops the watcher.
        /// </summary>
        private string? ResolveWatchPath()
        {
            if (Directory.Exists(_plansFolder))
            {
                return _plansFolder;
            }

            if (Directory.Exists(_tallatiaFolder))
            {
                return _tallatiaFolder;
            }

            if (Directory.Exists(RootPath))
            {
                return RootPath;
            }

            return null;
        }

        private FileSystemWatcher? CreateWatcher(string path)
        {
            try
            {
                // The watcher is non-recursive, so only direct entries raise events. Watching the
                // parent still sees the plans folder being created, renamed or deleted.
                var watcher = new FileSystemWatcher(path)
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.FileName
                        | NotifyFilters.DirectoryName
                        | NotifyFilters.Size
                        | NotifyFilters.LastWrite,
                    InternalBufferSize = _options.BufferSize,
                };

                watcher.Changed += (_, args) => OnEvent(path, args.FullPath, args.Name);
                watcher.Created += (_, args) => OnEvent(path, args.FullPath, args.Name);
                watcher.Deleted += (_, args) => OnEvent(path, args.FullPath, args.Name);
                // A rename reports both the new and the old name, so a yaml file moving in or out,
                // or the plans folder being renamed, is noticed from either side.
                watcher.Renamed += (_, args) =>
                {
                    OnEvent(path, args.FullPath, args.Name);
                    OnEvent(path, args.OldFullPath, args.OldName);
                };
                // An error drops the watcher and schedules a settle. The settle's EnsureWatcher
                // builds a fresh watcher, and its check covers any events lost.
                watcher.Error += (_, _) => OnWatcherError();

                watcher.EnableRaisingEvents = true;
                return watcher;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
            {
                _logger.LogWarning(
                    ex,
                    "Scheduled plans watcher could not start on '{Path}'.",
                    path);
                return null;
            }
        }

        private void OnEvent(string watchedPath, string fullPath, string? name)
        {
            // When watching the plans folder, any entry ending in ".yaml" (case-sensitive) counts.
            // When watching an ancestor, only events whose path is the plans folder or its parent
            // count, for example the plans folder being created while its parent is watched.
            var touchesPlans = string.Equals(watchedPath, _plansFolder, StringComparison.Ordinal)
                ? name is not null && name.EndsWith(".yaml", StringComparison.Ordinal)
                    || string.Equals(fullPath, _plansFolder, StringComparison.Ordinal)
                : string.Equals(fullPath, _plansFolder, StringComparison.Ordinal)
                    || string.Equals(fullPath, _tallatiaFolder, StringComparison.Ordinal);

            if (touchesPlans)
            {
                Restart();
            }
        }

        private void OnWatcherError()
        {
            lock (_sync)
            {
                _watcher?.Dispose();
                _watcher = null;
            }

            Restart();
        }

        private void Restart()
        {
            lock (_sync)
            {
                if (!_disposed)
                {
                    // Each call resets the due time with no period, so a burst collapses into one
                    // settle after the last event. For example, with the default 500 ms, events at
                    // 0, 200 and 400 ms settle once at about 900 ms.
                    _debounce.Change(_options.Debounce, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void Settle()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
            }

            // The watcher is re-resolved before the check so a newly created plans folder is
            // watched. The check task is discarded, and CheckSafelyAsync logs its failures.
            EnsureWatcher();
            _ = _onSettled(this);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _debounce.Dispose();
                _watcher?.Dispose();
                _watcher = null;
            }

            // Disposed outside the lock, after the timer and watcher have been stopped.
            CheckGate.Dispose();
        }
    }
}

/// <summary>
/// Debounce is the quiet period after the last relevant event, Heartbeat is the rescan period, and
/// BufferSize is the watcher's internal buffer size in bytes.
/// </summary>
internal sealed record ProjectScheduledPlanWatchOptions(
    TimeSpan Debounce,
    TimeSpan Heartbeat,
    int BufferSize)
{
    public static ProjectScheduledPlanWatchOptions Default { get; } = new(
        Debounce: TimeSpan.FromMilliseconds(500),
        Heartbeat: TimeSpan.FromSeconds(60),
        BufferSize: 64 * 1024);
}
