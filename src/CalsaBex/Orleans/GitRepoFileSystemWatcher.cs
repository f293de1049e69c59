/*
 * Watches a repository's git directory and reports activity through the schedule callback. When
 * .git is a file, its gitdir line is followed to find the directory to watch. File events go
 * through EventBatchGate, which merges a burst of events into one schedule(false) call. Watcher
 * errors and a periodic heartbeat call schedule(true) directly and skip the batching. Dispose
 * stops the timer first, then the gate, then the watcher.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Watches files under a project repository's .git directory.
/// It deliberately does not watch worktrees and does not read file content.
/// </summary>
internal sealed class GitRepoFileSystemWatcher : IDisposable
{
    private readonly FileSystemWatcher _gitWatcher;
    private readonly EventBatchGate _eventBatch;
    private readonly Timer _heartbeat;
    private readonly Action<bool> _schedule;
    private bool _disposed;

    public GitRepoFileSystemWatcher(string repositoryPath, ProjectGitCacheOptions options, Action<bool> schedule)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(repositoryPath);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(schedule);

        var fullRepositoryPath = Path.GetFullPath(repositoryPath);
        var gitDirectory = ResolveGitDirectory(fullRepositoryPath);
        _schedule = schedule;
        // File events only ever pass false, so the flag that reaches schedule from the gate is
        // false here.
        _eventBatch = new EventBatchGate(options.WatcherDebounceWindow, allRepositories => _schedule(allRepositories));

        _gitWatcher = CreateWatcher(gitDirectory, options, (_, _) => _eventBatch.Schedule(false));

        // An error such as a buffer overflow can mean events were lost, so a full rescan is
        // requested immediately.
        _gitWatcher.Error += (_, _) => _schedule(true);
        _gitWatcher.EnableRaisingEvents = true;

        // The first tick comes one interval after construction and then repeats every interval.
        _heartbeat = new Timer(
            _ => _schedule(true),
            state: null,
            dueTime: options.HeartbeatInterval,
            period: options.HeartbeatInterval);
    }

    internal static string ResolveGitDirectory(string repositoryPath)
    {
        var candidate = Path.Combine(Path.GetFullPath(repositoryPath), ".git");
        if (Directory.Exists(candidate))
        {
            return candidate;
        }

        if (File.Exists(candidate))
        {
            var content = File.ReadAllText(candidate).Trim();
            const string prefix = "gitdir:";
            if (content.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // A relative target is resolved against the folder that holds the .git file. For
                // example, "gitdir: ../x/.git" in /r/.git resolves to /x/.git.
                var rawTarget = content[prefix.Length..].Trim();
                var target = Path.IsPathRooted(rawTarget)
                    ? rawTarget
                    : Path.Combine(Path.GetDirectoryName(candidate)!, rawTarget);
                return Path.GetFullPath(target);
            }
        }

        // Also reached when .git is a file without a gitdir: prefix.
        throw new DirectoryNotFoundException($"Git directory was not found for repository '{repositoryPath}'.");
    }

    private static FileSystemWatcher CreateWatcher(
        string path,
        ProjectGitCacheOptions options,
        FileSystemEventHandler changed)
    {
        var watcher = new FileSystemWatcher(path)
        {
            IncludeSubdirectories = true,
            InternalBufferSize = options.WatcherBufferSize,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
        };

        watcher.Changed += changed;
        watcher.Created += changed;
        watcher.Deleted += changed;
        // Renamed uses a different delegate type, but its arguments derive from
        // FileSystemEventArgs, so the same handler can take them.
        watcher.Renamed += (sender, args) => changed(sender!, args);
        return watcher;
    }

    public void Dispose()
    {
        // Makes repeated Dispose calls do nothing.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _heartbeat.Dispose();
        _eventBatch.Dispose();
        _gitWatcher.Dispose();
    }
}

/// <summary>
/// Batches calls over a fixed window that starts at the first call and does not extend with later
/// calls. For example, Schedule(false) followed by Schedule(true) within the window gives one
/// callback(true).
/// </summary>
internal sealed class EventBatchGate : IDisposable
{
    private readonly TimeSpan _window;
    private readonly Action<bool> _callback;
    private readonly CancellationTokenSource _cancellation = new();
    private readonly object _sync = new();
    private bool _allRepositories;
    private bool _scheduled;
    private bool _disposed;

    public EventBatchGate(TimeSpan window, Action<bool> callback)
    {
        _window = window;
        _callback = callback;
    }

    public void Schedule(bool allRepositories)
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is combined before the pending check, so a true that arrives during an open
            // window is kept.
            _allRepositories |= allRepositories;
            if (_scheduled)
            {
                return;
            }

            _scheduled = true;
            // The task is not awaited, so Schedule returns at once while the window runs.
            _ = RunAsync(_cancellation.Token);
        }
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(_window, token);
            bool allRepositories;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                // State is reset under the lock before the callback runs outside it, so events
                // that arrive during the callback open a new window.
                allRepositories = _allRepositories;
                _allRepositories = false;
                _scheduled = false;
            }

            _callback(allRepositories);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            _disposed = true;
            // Cancelling under the lock means a pending run either sees _disposed or has its delay
            // cancelled.
            _cancellation.Cancel();
        }

        _cancellation.Dispose();
    }
}
