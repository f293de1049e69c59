/*
 * Scans a project's repositories, ranks them by most recent change, and caches that ranking per
 * project for a configured interval. GetRanking takes a per-project lock, returns the cached
 * ranking while it is still fresh, and otherwise runs SubrepoChangeScanner and stamps the last and
 * next scan times. GetStatus reads the same state under the same lock, so it never sees a
 * half-updated ranking. The scanner estimates each repository's last change from file-system write
 * times on the working directory and its git metadata.
 */
using Microsoft.Extensions.Options;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal sealed class ScanJob
{
    private readonly SubrepoChangeScanner _scanner;
    private readonly ProjectGitCacheOptions _options;
    /// <summary>
    /// Keyed by the project GUID in "D" format, compared ordinally; entries are created on first
    /// use and never removed.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, ScanState> _states;

    public ScanJob(SubrepoChangeScanner scanner, IOptions<ProjectGitCacheOptions> cacheOptions)
    {
        _scanner = scanner;
        _options = cacheOptions.Value;
        _states = new System.Collections.Concurrent.ConcurrentDictionary<string, ScanState>(StringComparer.Ordinal);
    }

    /// <summary>
    /// The repositories argument is only used when a rescan happens; while the cache is fresh, a
    /// changed dictionary is ignored until NextScanAtUtc passes.
    /// </summary>
    public IReadOnlyList<SubrepoChange> GetRanking(ProjectId projectId, IReadOnlyDictionary<string, string> repositories)
    {
        var state = _states.GetOrAdd(projectId.Value.ToString("D"), _ => new ScanState());
        lock (state.Sync)
        {
            var now = DateTime.UtcNow;
            // An empty ranking always forces a rescan, so a project with no repositories scans on
            // every call. With a 5-minute interval, a scan at 10:00 sets the next scan to 10:05,
            // so a call at 10:03 returns the cached list.
            if (state.Ranking.Count > 0 && now < state.NextScanAtUtc)
                return state.Ranking;

            state.IsRunning = true;

            var ranking = _scanner.Scan(repositories);
            state.Ranking = ranking;
            state.LastScanAtUtc = now;
            // Both timestamps come from the moment the lock was taken, not from when the scan
            // finished.
            state.NextScanAtUtc = now.Add(_options.RepositoryWatchScanInterval);
            state.IsRunning = false;
            return ranking;
        }
    }

    public ScanJobStatus GetStatus(ProjectId projectId)
    {
        var state = _states.GetOrAdd(projectId.Value.ToString("D"), _ => new ScanState());
        lock (state.Sync)
        {
            // Before any scan, NextScanAtUtc reports DateTime.MinValue rather than null, and
            // RepositoryCount is the size of the cached ranking.
            return new ScanJobStatus(
                state.LastScanAtUtc,
                state.NextScanAtUtc,
                state.Ranking.Count,
                state.IsRunning);
        }
    }

    private sealed class ScanState
    {
        public object Sync { get; } = new();
        public IReadOnlyList<SubrepoChange> Ranking { get; set; } = Array.Empty<SubrepoChange>();
        public DateTime? LastScanAtUtc { get; set; }
        /// <summary>
        /// MinValue makes the very first GetRanking call always scan.
        /// </summary>
        public DateTime NextScanAtUtc { get; set; } = DateTime.MinValue;
        public bool IsRunning { get; set; }
    }
}

public sealed record ScanJobStatus(
    DateTime? LastScanAtUtc,
    DateTime? NextScanAtUtc,
    int RepositoryCount,
    bool IsRunning);

internal sealed record SubrepoChange(
    string RepositoryPath,
    string FullPath,
    DateTime LastChangedAtUtc);

internal sealed class SubrepoChangeScanner
{
    /// <summary>
    /// Sorts newest change first and breaks ties by repository key in ordinal order; repositories
    /// whose paths are missing get MinValue and sink to the end.
    /// </summary>
    public IReadOnlyList<SubrepoChange> Scan(IEnumerable<KeyValuePair<string, string>> repositories)
    {
        return repositories
            .Select(repository => new SubrepoChange(
                repository.Key,
                Path.GetFullPath(repository.Value),
                GetLastChangedAtUtc(repository.Value)))
            .OrderByDescending(repository => repository.LastChangedAtUtc)
            .ThenBy(repository => repository.RepositoryPath, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// Takes the latest of several write times; if neither the directory nor .git exists, the
    /// result is DateTime.MinValue.
    /// </summary>
    private static DateTime GetLastChangedAtUtc(string repositoryPath)
    {
        var fullRepositoryPath = Path.GetFullPath(repositoryPath);
        var lastWrite = Directory.Exists(fullRepositoryPath)
            ? Directory.GetLastWriteTimeUtc(fullRepositoryPath)
            : DateTime.MinValue;

        var gitPath = Path.Combine(fullRepositoryPath, ".git");
        // A .git file, as git uses for submodules and worktrees, is the only metadata checked in
        // that case.
        if (File.Exists(gitPath))
        {
            lastWrite = Max(lastWrite, File.GetLastWriteTimeUtc(gitPath));
            return lastWrite;
        }

        if (!Directory.Exists(gitPath))
            return lastWrite;

        lastWrite = Max(lastWrite, Directory.GetLastWriteTimeUtc(gitPath));
        // Only each entry's own write time is read; files nested under refs are not walked.
        var metadataPaths = new[]
        {
            Path.Combine(gitPath, "HEAD"),
            Path.Combine(gitPath, "index"),
            Path.Combine(gitPath, "refs"),
        };

        foreach (var metadataPath in metadataPaths)
            lastWrite = Max(lastWrite, GetLastWriteTimeUtc(metadataPath));

        return lastWrite;
    }

    private static DateTime GetLastWriteTimeUtc(string path)
    {
        if (File.Exists(path))
            return File.GetLastWriteTimeUtc(path);

        if (Directory.Exists(path))
            return Directory.GetLastWriteTimeUtc(path);

        return DateTime.MinValue;
    }

    private static DateTime Max(DateTime left, DateTime right)
    {
        // On equal values the left argument is returned.
        return left >= right ? left : right;
    }
}
