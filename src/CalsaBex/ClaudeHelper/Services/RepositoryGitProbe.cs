/*
 * Shares one Git dirty probe per normalized repository path among concurrent callers, and lets a
 * refresh probe pass its result to one follow-up caller. State lives in two dictionaries guarded
 * by _gate: _inFlight holds the running probe per key, and _handoffs holds conclusive refresh
 * results until HandoffWindow passes. A finishing probe clears its slot only if it still owns it,
 * which is how Invalidate and newer refresh probes displace older ones.
 */
using Microsoft.Extensions.Logging;
using TallaTia.Libs.Git;

namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// Deduplicates concurrent live Git probes for the same repository source.
/// The first caller keeps the short-lived usable result; concurrent callers await the
/// same task and receive an equal result instead of spawning duplicate Git probes.
/// </summary>
public sealed class RepositoryGitProbe
{
    public static readonly TimeSpan HandoffWindow = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Matches path case sensitivity to the platform, so on Windows C:\Repo and c:\repo share one
    /// probe.
    /// </summary>
    private static readonly StringComparer KeyComparer = OperatingSystem.IsWindows()
        ? StringComparer.OrdinalIgnoreCase
        : StringComparer.Ordinal;

    private readonly IGitClient _git;
    private readonly TimeProvider _timeProvider;
    private readonly object _gate = new();
    private readonly Dictionary<string, Entry> _inFlight = new(KeyComparer);
    private readonly Dictionary<string, Handoff> _handoffs = new(KeyComparer);

    public RepositoryGitProbe(IGitClient git, TimeProvider? timeProvider = null)
    {
        _git = git ?? throw new ArgumentNullException(nameof(git));
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public Task<GitResult<GitDirtyProbe>> ProbeAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(repositoryPath);
        var key = NormalizeKey(repositoryPath);

        Entry entry;
        lock (_gate)
        {
            // Joins a running probe if there is one, whether it was started here or by a refresh.
            if (!_inFlight.TryGetValue(key, out entry!))
            {
                entry = Start(repositoryPath, key, keepResult: false);
            }
        }

        // Cancelling stops only this caller's wait; the shared probe keeps running for the other
        // callers.
        return entry.Probe.WaitAsync(cancellationToken);
    }

    public Task<GitResult<GitDirtyProbe>> ProbeForRefreshAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(repositoryPath);
        var key = NormalizeKey(repositoryPath);

        Entry entry;
        lock (_gate)
        {
            // Always starts a fresh probe and replaces any running entry; the replaced probe still
            // completes for its own waiters but stores nothing.
            entry = Start(repositoryPath, key, keepResult: true);
        }

        return entry.Probe.WaitAsync(cancellationToken);
    }

    public Task<GitResult<GitDirtyProbe>> ProbeAfterRefreshAsync(
        string repositoryPath,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(repositoryPath);
        var key = NormalizeKey(repositoryPath);
        lock (_gate)
        {
            // A handoff is consumed once, and it is removed whether or not it has expired.
            // Example: a handoff stored at t with ExpiresAt t+1s is returned at t+0.4s, and a
            // second call then probes Git again.
            if (_handoffs.Remove(key, out var handoff) && _timeProvider.GetUtcNow() < handoff.ExpiresAt)
            {
                return Task.FromResult(handoff.Result);
            }
        }

        return ProbeAsync(repositoryPath, cancellationToken);
    }

    public void Invalidate(string repositoryPath)
    {
        if (string.IsNullOrWhiteSpace(repositoryPath)) return;
        var key = NormalizeKey(repositoryPath);
        lock (_gate)
        {
            // A probe that is still running keeps going, but its Finish no longer finds its entry,
            // so it leaves no handoff and the next caller starts a new probe.
            _inFlight.Remove(key);
            _handoffs.Remove(key);
        }
    }

    private Entry Start(string repositoryPath, string key, bool keepResult)
    {
        var entry = new Entry();
        // The entry is registered before the probe starts. Because lock is re-entrant, a probe
        // that completes synchronously can still enter Finish while Start holds _gate.
        _inFlight[key] = entry;
        entry.Probe = ProbeOnceAsync(repositoryPath, key, entry, keepResult);
        return entry;
    }

    private async Task<GitResult<GitDirtyProbe>> ProbeOnceAsync(
        string repositoryPath,
        string key,
        Entry entry,
        bool keepResult)
    {
        GitResult<GitDirtyProbe> result;
        try
        {
            result = await _git.ProbeDirtyAsync(repositoryPath).ConfigureAwait(false);
        }
        catch
        {
            // A failure never leaves a handoff; the slot is freed so the next caller retries.
            Finish(key, entry, result: null, keepResult: false);
            throw;
        }

        Finish(key, entry, result, keepResult);
        return result;
    }

    private void Finish(
        string key,
        Entry entry,
        GitResult<GitDirtyProbe>? result,
        bool keepResult)
    {
        lock (_gate)
        {
            // A different entry under the same key belongs to a later probe and must be left in
            // place.
            if (!_inFlight.TryGetValue(key, out var current) || !ReferenceEquals(current, entry))
            {
                return;
            }

            _inFlight.Remove(key);
            // Only refresh probes that succeeded with a conclusive value are handed off.
            if (!keepResult || result is not { Success: true, Value: { IsConclusive: true } })
            {
                return;
            }

            var now = _timeProvider.GetUtcNow();
            // Expired handoffs are swept here, because ProbeAfterRefreshAsync removes only the key
            // it is asked for.
            foreach (var stale in _handoffs.Where(pair => now >= pair.Value.ExpiresAt).Select(pair => pair.Key).ToArray())
            {
                _handoffs.Remove(stale);
            }
            _handoffs[key] = new Handoff(result, now + HandoffWindow);
        }
    }

    private static string NormalizeKey(string repositoryPath)
    {
        try
        {
            // Uses the full path without a trailing separator, so "repo/" and "repo" share a key;
            // a path that cannot be resolved is keyed as given.
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(repositoryPath));
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return repositoryPath;
        }
    }

    private sealed class Entry
    {
        public Task<GitResult<GitDirtyProbe>> Probe { get; set; } = null!;
    }

    private sealed record Handoff(GitResult<GitDirtyProbe> Result, DateTimeOffset ExpiresAt);
}
