/*
 * Keeps a persisted, newest-first list of at most eight repositories, keyed by normalized remote
 * URL, and pushes that list to clients whenever a change is recorded. RecordAsync normalizes the
 * incoming remote, puts it at the front, drops any older entry for the same URL, and trims the
 * tail. It then writes state and only afterwards logs and broadcasts. Both GetAsync and the
 * broadcast hand out fresh copies rather than the stored entries.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

internal sealed class RecentChangedRepoGrain : Grain, IRecentChangedRepoGrain
{
    private const int MaxEntries = 8;

    private readonly ILogger<RecentChangedRepoGrain> _logger;
    private readonly IPersistentState<RecentChangedRepoState> _state;
    private readonly IMessageService _messageService;
    private readonly TimeProvider _timeProvider;

    public RecentChangedRepoGrain(
        ILogger<RecentChangedRepoGrain> logger,
        [PersistentState("recent-changed-repo", "Default")] IPersistentState<RecentChangedRepoState> state,
        IMessageService messageService,
        TimeProvider? timeProvider = null)
    {
        _logger = logger;
        _state = state;
        _messageService = messageService;
        // When no clock is supplied, the system clock is used.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    public async Task RecordAsync(RecentChangedRepoEntry change)
    {
        ArgumentNullException.ThrowIfNull(change);

        // Changes whose remote URL cannot be normalized are logged and dropped, with no state
        // write and no broadcast.
        if (!GitRemoteUrlNormalizer.TryNormalize(change.RemoteUrl, out var remote))
        {
            _logger.LogInformation(
                "Ignoring recent change without a browsable remote URL. ProjectId={ProjectId} RepositoryPath={RepositoryPath}",
                change.ProjectId,
                change.RepositoryPath);
            return;
        }

        var entries = _state.State.Entries;
        var lastChangedAtUtc = _timeProvider.GetUtcNow().UtcDateTime;
        // The new timestamp is never earlier than the current head, so the list stays ordered even
        // if the clock steps back. For example, if the head is stamped 10:05 and the clock reads
        // 10:03, the new entry also gets 10:05.
        if (entries.Count > 0 && entries[0].LastChangedAtUtc > lastChangedAtUtc)
        {
            lastChangedAtUtc = entries[0].LastChangedAtUtc;
        }

        var next = new List<RecentChangedRepoEntry>(MaxEntries + 1)
        {
            new()
            {
                RemoteUrl = remote.Url,
                DisplayName = string.IsNullOrWhiteSpace(change.DisplayName) ? remote.Url : change.DisplayName.Trim(),
                Host = remote.Host,
                IsGitHub = remote.IsGitHub,
                LastChangedAtUtc = lastChangedAtUtc,
                ProjectId = change.ProjectId,
                RepositoryPath = change.RepositoryPath ?? string.Empty
            }
        };

        // Ordinal match on the normalized URL removes any previous entry for this remote, so
        // recording it again moves it to the front instead of duplicating it.
        next.AddRange(entries.Where(entry => !string.Equals(entry.RemoteUrl, remote.Url, StringComparison.Ordinal)));
        // With eight distinct old entries plus the new one, the count is nine, and the oldest
        // entry is cut.
        if (next.Count > MaxEntries)
        {
            next.RemoveRange(MaxEntries, next.Count - MaxEntries);
        }

        _state.State.Entries = next;
        try
        {
            await _state.WriteStateAsync();
        }
        catch
        {
            // On a failed write, the old list is restored so memory matches what is persisted, and
            // the exception propagates without a broadcast.
            _state.State.Entries = entries;
            throw;
        }

        // These values are computed from the pre-change list and are used only for the log line.
        var wasRefresh = entries.Any(entry => string.Equals(entry.RemoteUrl, remote.Url, StringComparison.Ordinal));
        var evictedRemoteUrls = entries
            .Where(entry => !next.Any(kept => string.Equals(kept.RemoteUrl, entry.RemoteUrl, StringComparison.Ordinal)))
            .Select(entry => entry.RemoteUrl)
            .ToList();

        _logger.LogInformation(
            "Recorded recently changed remote. Action={Action} RemoteUrl={RemoteUrl} ProjectId={ProjectId} RepositoryPath={RepositoryPath} EntryCount={EntryCount} Evicted={Evicted}",
            wasRefresh ? "refreshed" : "added",
            remote.Url,
            change.ProjectId,
            change.RepositoryPath,
            next.Count,
            evictedRemoteUrls.Count == 0 ? "none" : string.Join(", ", evictedRemoteUrls));

        await BroadcastAsync();
    }

    public Task<List<RecentChangedRepoEntry>> GetAsync() => Task.FromResult(CopyEntries());

    private async Task BroadcastAsync()
    {
        // Broadcast errors are logged and swallowed, so a recorded change that was persisted is
        // not reported to the caller as a failure.
        try
        {
            await _messageService.SendRecentChangedRemotesUpdatedAsync(CopyEntries());
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to broadcast the recently changed remotes list.");
        }
    }

    /// <summary>
    /// Each entry is cloned so callers cannot mutate grain state, and Take limits the result to the
    /// cap.
    /// </summary>
    private List<RecentChangedRepoEntry> CopyEntries()
    {
        return _state.State.Entries
            .Take(MaxEntries)
            .Select(entry => new RecentChangedRepoEntry
            {
                RemoteUrl = entry.RemoteUrl,
                DisplayName = entry.DisplayName,
                Host = entry.Host,
                IsGitHub = entry.IsGitHub,
                LastChangedAtUtc = entry.LastChangedAtUtc,
                ProjectId = entry.ProjectId,
                RepositoryPath = entry.RepositoryPath
            })
            .ToList();
    }
}
