/*
 * Keeps an in-memory view of session activity and broadcasts a summary of it through the message
 * service. Reports and failure notices update two concurrent dictionaries and mark the state
 * dirty. ScheduleBroadcast then sends at once or arms a one-shot trailing timer, so at most one
 * summary goes out per 500 ms window. A signature comparison drops summaries whose counts and
 * entries have not changed. On activation, and every 60 seconds while anything is running or
 * queued, the session repository is read to correct entries whose reports never arrived.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Grains;
using CalsaBex.SignalR;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.Orleans;

/// <summary>
/// Reentrant lets calls and timer callbacks interleave at awaits, so the shared flags below are
/// read and written through Interlocked and Volatile, and the maps are concurrent dictionaries.
/// </summary>
[Reentrant]
public class SessionActivityAggregateGrain : Grain, ISessionActivityAggregateGrain
{
    private readonly ILogger<SessionActivityAggregateGrain> _logger;
    private readonly IMessageService _messageService;
    private readonly ISessionRepository _sessionRepository;

    /// <summary>
    /// Failures older than this are dropped from the dictionary the next time a summary is built.
    /// </summary>
    private static readonly TimeSpan FailureWindow = TimeSpan.FromMinutes(10);
    private const int MaxFailureEntries = 20;
    /// <summary>
    /// Minimum spacing between broadcasts; reports arriving sooner are folded into one trailing
    /// broadcast.
    /// </summary>
    private static readonly TimeSpan CoalesceWindow = TimeSpan.FromMilliseconds(500);
    /// <summary>
    ///     Periodic reconcile so an active session whose stow report never arrived (a
    ///     service reboot mid-run) cannot pin the running count forever.
    /// </summary>
    private static readonly TimeSpan ReconcileInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// A new value is created for each activation and sent with every summary, alongside a revision
    /// that restarts from 0.
    /// </summary>
    private readonly string _streamId;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<SessionId, SessionState> _sessions;
    /// <summary>
    /// The byte value is unused; the dictionary serves as a concurrent set keyed by session and
    /// time.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<FailureKey, byte> _failures;

    /// <summary>
    /// Revision of the last summary that passed the signature check; GetSummaryAsync returns it
    /// without incrementing it.
    /// </summary>
    private long _revision;
    private string? _lastSignature;
    private long _lastBroadcastTicks;
    /// <summary>
    /// 0 or 1 flags driven by CompareExchange: _broadcastInFlight guards BroadcastNowAsync, _dirty
    /// marks state that has not yet been sent, and _trailingArmed allows only one pending trailing
    /// timer.
    /// </summary>
    private int _broadcastInFlight;
    private int _dirty;
    private int _trailingArmed;
    private IGrainTimer? _trailingTimer;
    private IGrainTimer? _reconcileTimer;

    public SessionActivityAggregateGrain(
        ILogger<SessionActivityAggregateGrain> logger,
        IMessageService messageService,
        ISessionRepository sessionRepository)
    {
        _logger = logger;
        _messageService = messageService;
        _sessionRepository = sessionRepository;
        _streamId = Guid.NewGuid().ToString("N");
        _sessions = new System.Collections.Concurrent.ConcurrentDictionary<SessionId, SessionState>();
        _failures = new System.Collections.Concurrent.ConcurrentDictionary<FailureKey, byte>();
        // MinValue makes the first ScheduleBroadcast see the window as long elapsed, so it
        // broadcasts at once.
        _lastBroadcastTicks = DateTime.MinValue.Ticks;
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Activating SessionActivityAggregateGrain (stream {StreamId})", _streamId);

        // If the rebuild throws, any sessions it added before the exception stay in the map.
        try
        {
            await RebuildFromRepositoryAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to rebuild session activity summary on activation; starting empty.");
        }

        // The timer is registered after the rebuild, so the first reconcile tick works from the
        // rebuilt map.
        _reconcileTimer = this.RegisterGrainTimer(ReconcileCallback, ReconcileInterval, ReconcileInterval);

        await BroadcastNowAsync();
        await base.OnActivateAsync(cancellationToken);
    }

    public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Exchange with null matches OnTrailingTimer, so only one of the two paths disposes a
        // given timer.
        Interlocked.Exchange(ref _trailingTimer, null)?.Dispose();
        _reconcileTimer?.Dispose();

        _logger.LogInformation("Deactivating SessionActivityAggregateGrain (stream {StreamId})", _streamId);
        return base.OnDeactivateAsync(reason, cancellationToken);
    }

    /// <summary>
    /// OneWay callers do not wait, so failures are only logged and the method always returns a
    /// completed task.
    /// </summary>
    [OneWay]
    public Task ReportSessionAsync(SessionActivityReport report)
    {
        try
        {
            // ApplyReport returns true whenever it stores a new state, even if the category stays
            // the same; repeats are then absorbed by the signature check.
            if (ApplyReport(report))
            {
                ScheduleBroadcast();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to apply session activity report for {SessionId}", report.SessionId);
        }

        return Task.CompletedTask;
    }

    [OneWay]
    public Task ReportFailureAsync(SessionId sessionId, DateTime occurredAt)
    {
        try
        {
            // A (session, time) pair that is already recorded makes TryAdd return false, so
            // duplicate failure reports schedule nothing.
            if (RecordFailure(sessionId, occurredAt))
            {
                ScheduleBroadcast();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to record session activity failure for {SessionId}", sessionId);
        }

        return Task.CompletedTask;
    }

    public Task<SessionActivitySummaryUpdatedDto> GetSummaryAsync()
    {
        // Builds from current state without advancing the revision, so the result can differ from
        // the last broadcast that carried the same revision.
        return Task.FromResult(
            BuildSummary(Volatile.Read(ref _revision), DateTime.UtcNow));
    }

    /// <returns>
    ///     True when the observed status changed the session's category and a fresh
    ///     summary should be broadcast.
    /// </returns>
    private bool ApplyReport(SessionActivityReport report, bool fromRepository = false)
    {
        while (true)
        {
            if (_sessions.TryGetValue(report.SessionId, out var existing))
            {
                // A delayed message from before a release restart must not clobber the
                // newer view the reconcile pass built from the session store.
                if (report.ReportedAt < existing.LastReportedAt)
                {
                    return false;
                }

                var updated = CreateState(report, existing, fromRepository);
                if (_sessions.TryUpdate(report.SessionId, updated, existing))
                {
                    return true;
                }

                // A concurrent update raced us; re-read and decide against the fresh
                // state so the LastReportedAt gate is never blindly overwritten.
                continue;
            }

            // If TryAdd loses a race to another writer, the loop runs again and takes the update
            // path.
            if (_sessions.TryAdd(report.SessionId, CreateState(report, null, fromRepository)))
            {
                return true;
            }
        }
    }

    private static SessionState CreateState(SessionActivityReport report, SessionState? existing, bool fromRepository)
    {
        var category = Classify(report.IsActive, report.Status, report.PendingMessageCount);
        // The start time is kept from the previous state while the session stays Running, and
        // cleared once it leaves that category. A report without a start time that first enters
        // Running uses its own ReportedAt.
        DateTime? runStartedAt = category == Category.Running
            ? (report.RunStartedAt ?? existing?.RunStartedAt ?? report.ReportedAt)
            : null;

        return new SessionState(
            report.IsActive,
            report.Status,
            report.PendingMessageCount,
            report.ReportedAt,
            runStartedAt,
            fromRepository);
    }

    private bool RecordFailure(SessionId sessionId, DateTime occurredAt)
    {
        return _failures.TryAdd(new FailureKey(sessionId, occurredAt), 0);
    }

    private void ScheduleBroadcast()
    {
        // Marking dirty before the in-flight check ensures that the finally block of a running
        // broadcast sees this change.
        Interlocked.Exchange(ref _dirty, 1);

        // A broadcast is already in flight; its completion handler picks up the dirty
        // flag and schedules the next one, so the latest state is never dropped.
        if (Volatile.Read(ref _broadcastInFlight) == 1)
        {
            return;
        }

        // Example: the last broadcast was 200 ms ago, so untilWindow is 300 ms and a trailing
        // timer is armed for 300 ms. At 600 ms it is negative, and the broadcast starts now
        // without being awaited.
        var elapsed = DateTime.UtcNow - new DateTime(Volatile.Read(ref _lastBroadcastTicks));
        var untilWindow = CoalesceWindow - elapsed;

        if (untilWindow <= TimeSpan.Zero)
        {
            _ = BroadcastNowAsync();
        }
        else
        {
            ArmTrailingTimer(untilWindow);
        }
    }

    private void ArmTrailingTimer(TimeSpan due)
    {
        // If a timer is already armed, it will send the latest state anyway, so a second one is
        // not needed.
        if (Interlocked.CompareExchange(ref _trailingArmed, 1, 0) != 0)
        {
            return;
        }

        try
        {
            // A period of -1 ms means the timer fires once and does not repeat.
            _trailingTimer = this.RegisterGrainTimer(OnTrailingTimer, due, TimeSpan.FromMilliseconds(-1));
        }
        catch
        {
            // The flag is reset before rethrowing, so a failed registration does not block every
            // later trailing timer.
            Volatile.Write(ref _trailingArmed, 0);
            throw;
        }
    }

    private async Task OnTrailingTimer(CancellationToken token)
    {
        Interlocked.Exchange(ref _trailingTimer, null)?.Dispose();
        // The armed flag is cleared before broadcasting, so reports arriving during the send can
        // arm the next timer.
        Volatile.Write(ref _trailingArmed, 0);

        if (Volatile.Read(ref _dirty) == 1)
        {
            await BroadcastNowAsync();
        }
    }

    private async Task BroadcastNowAsync()
    {
        // If another broadcast holds the flag, this call only marks dirty; that broadcast's
        // finally block then arms a follow-up.
        if (Interlocked.CompareExchange(ref _broadcastInFlight, 1, 0) != 0)
        {
            Interlocked.Exchange(ref _dirty, 1);
            return;
        }

        try
        {
            // Dirty is cleared before the summary is built, so a report arriving during the build
            // or the send sets it again and triggers a follow-up.
            Interlocked.Exchange(ref _dirty, 0);

            var generatedAt = DateTime.UtcNow;
            var revision = Volatile.Read(ref _revision) + 1;
            var dto = BuildSummary(revision, generatedAt);
            var signature = ComputeSignature(dto);

            // When the signature is unchanged nothing is sent and the revision stays; the finally
            // block still updates the last-broadcast time.
            if (string.Equals(signature, Volatile.Read(ref _lastSignature)))
            {
                return;
            }

            // The revision is stored before sending, but the signature only after a successful
            // send. If the send fails, the next attempt does not match and is retried with a
            // higher revision.
            Volatile.Write(ref _revision, revision);

            await _messageService.SendSessionActivitySummaryUpdatedAsync(dto);

            Volatile.Write(ref _lastSignature, signature);
            _logger.LogDebug(
                "Broadcast session activity summary rev {Revision}: running={Running} queued={Queued} awaiting={Awaiting} failures={Failures}",
                dto.Revision,
                dto.RunningCount,
                dto.QueuedCount,
                dto.AwaitingInputCount,
                dto.RecentFailures.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to broadcast session activity summary");
        }
        finally
        {
            // The time is recorded even for suppressed or failed broadcasts, so ScheduleBroadcast
            // measures the window from this point.
            Volatile.Write(ref _lastBroadcastTicks, DateTime.UtcNow.Ticks);
            Interlocked.Exchange(ref _broadcastInFlight, 0);

            if (Volatile.Read(ref _dirty) == 1)
            {
                // Trailing-edge delivery: arm a window-sized timer instead of
                // broadcasting immediately, so a rapid burst of reports spanning a
                // window boundary collapses into one extra would-be message.
                try
                {
                    ArmTrailingTimer(CoalesceWindow);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not arm the trailing session activity broadcast");
                }
            }
        }
    }

    private async Task ReconcileCallback(CancellationToken _)
    {
        try
        {
            // No known active sessions means nothing can be stale, so skip the
            // repository round-trip — the common case on an idle cluster.
            if (CountRunning() == 0 && CountQueued() == 0)
            {
                return;
            }

            var observedAt = DateTime.UtcNow;
            // Each stored session is reapplied with ReportedAt set to now and a null start time,
            // so a Running session keeps its earlier start time. GetPendingMessageCount gives 0,
            // so each session seen here is written with a count of 0.
            var sessions = await _sessionRepository.GetListAsync();
            var present = new HashSet<SessionId>(sessions.Select(s => s.Id));
            var changed = false;

            foreach (var session in sessions)
            {
                var report = SessionActivityReport.Create(
                    session.Id,
                    session.IsActive,
                    session.Status,
                    GetPendingMessageCount(session),
                    observedAt,
                    null);

                if (ApplyReport(report, fromRepository: true))
                {
                    changed = true;
                }
            }

            foreach (var kvp in _sessions)
            {
                // FromRepository reflects the last writer of the entry, so a report received after
                // a reconcile takes the entry out of pruning.
                if (!kvp.Value.FromRepository || present.Contains(kvp.Key))
                {
                    // Reports are authoritative for sessions they named; only prune
                    // repository-sourced entries that the store no longer knows about.
                    continue;
                }

                // The KeyValuePair overload removes the entry only if its value still equals the
                // one enumerated, so a report applied during this loop is not removed.
                if (_sessions.TryRemove(kvp))
                {
                    changed = true;
                }
            }

            if (changed)
            {
                ScheduleBroadcast();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Session activity reconciliation failed");
        }
    }

    private async Task RebuildFromRepositoryAsync()
    {
        var observedAt = DateTime.UtcNow;
        var sessions = await _sessionRepository.GetListAsync();

        foreach (var session in sessions)
        {
            // Only sessions that count as running are loaded; the rest appear only once reports or
            // reconciles name them.
            if (!SessionRuntimeState.IsActiveForSummary(session))
            {
                continue;
            }

            // The store gives no start time here, so the observation time stands in as both
            // LastReportedAt and RunStartedAt.
            _sessions[session.Id] = new SessionState(
                session.IsActive,
                session.Status,
                GetPendingMessageCount(session),
                observedAt,
                observedAt,
                FromRepository: true);
        }

        // Failures are only ever known from reports, so the rebuild starts with an empty failure
        // list.
        _failures.Clear();
    }

    private SessionActivitySummaryUpdatedDto BuildSummary(long revision, DateTime generatedAt)
    {
        var running = new List<SessionActivityRunningSessionEntry>();
        var runningCount = 0;
        var queued = 0;
        var awaiting = 0;

        foreach (var (sessionId, state) in _sessions)
        {
            // Sessions classified as None are stored but not counted in any category.
            switch (Classify(state.IsActive, state.Status, state.PendingMessageCount))
            {
                case Category.Running:
                    runningCount++;
                    // A running session may not have observed a started-at yet; skip
                    // the entry (but not the count) rather than emit DateTime.MinValue.
                    if (state.RunStartedAt is { } startedAt)
                    {
                        running.Add(new SessionActivityRunningSessionEntry
                        {
                            SessionId = sessionId,
                            StartedAt = startedAt
                        });
                    }

                    break;
                case Category.Queued:
                    queued++;
                    break;
                case Category.AwaitingInput:
                    awaiting++;
                    break;
            }
        }

        // Pruning uses the current time rather than generatedAt, and it also removes expired
        // entries from the shared dictionary as a side effect.
        var failures = PruneFailures(DateTime.UtcNow)
            .Select(f => new SessionActivityFailureEntry
            {
                SessionId = f.SessionId,
                OccurredAt = f.OccurredAt
            })
            .ToList();

        return SessionActivitySummaryUpdatedDto.Create(
            _streamId,
            revision,
            generatedAt,
            runningCount: runningCount,
            queuedCount: queued,
            awaitingInputCount: awaiting,
            runningSessions: running,
            recentFailures: failures);
    }

    private List<FailureKey> PruneFailures(DateTime now)
    {
        var cutoff = now - FailureWindow;
        var live = new List<FailureKey>();

        foreach (var key in _failures.Keys)
        {
            if (key.OccurredAt < cutoff)
            {
                _failures.TryRemove(key, out _);
            }
            else
            {
                live.Add(key);
            }
        }

        // Sorted newest first, so the cap below keeps the most recent failures.
        live.Sort((a, b) => b.OccurredAt.CompareTo(a.OccurredAt));

        // Bound the resident dictionary: drop anything past the reported cap so a burst
        // of failures inside the window cannot grow it without limit.
        for (var i = MaxFailureEntries; i < live.Count; i++)
        {
            _failures.TryRemove(live[i], out _);
        }

        if (live.Count > MaxFailureEntries)
        {
            live.RemoveRange(MaxFailureEntries, live.Count - MaxFailureEntries);
        }

        return live;
    }

    /// <summary>
    ///     Order-independent fingerprint of the load-bearing counts and entries, excluding
    ///     the changing revision/time, used to suppress no-op broadcasts.
    /// </summary>
    private static string ComputeSignature(SessionActivitySummaryUpdatedDto dto)
    {
        // Entries are sorted by session id text, and failures then by time, so map enumeration
        // order cannot change the signature. The result looks like "3|1|0|<running>|<failures>".
        var runningHash = string.Join(",", dto.RunningSessions
            .OrderBy(e => e.SessionId.ToString())
            .Select(e => $"{e.SessionId}:{e.StartedAt:O}"));
        var failureHash = string.Join(",", dto.RecentFailures
            .OrderBy(e => e.SessionId.ToString())
            .ThenBy(e => e.OccurredAt)
            .Select(e => $"{e.SessionId}:{e.OccurredAt:O}"));
        return $"{dto.RunningCount}|{dto.QueuedCount}|{dto.AwaitingInputCount}|{runningHash}|{failureHash}";
    }

    private static Category Classify(bool isActive, SessionStatus status, int pendingMessageCount)
    {
        // Checks run in order, so a running session with pending messages counts as Running, and a
        // Completed session with pending messages counts as Queued.
        if (SessionRuntimeState.IsActiveForSummary(isActive, status))
        {
            return Category.Running;
        }

        if (pendingMessageCount > 0)
        {
            return Category.Queued;
        }

        // Completed sessions count as awaiting input, as well as WaitingForReply.
        if (status is SessionStatus.Completed or SessionStatus.WaitingForReply)
        {
            return Category.AwaitingInput;
        }

        return Category.None;
    }

    private int CountRunning()
    {
        return CountCategory(Category.Running);
    }

    private int CountQueued()
    {
        return CountCategory(Category.Queued);
    }

    /// <summary>
    /// Each call classifies every stored session, so the idle check in ReconcileCallback makes two
    /// full passes.
    /// </summary>
    private int CountCategory(Category category)
    {
        var count = 0;
        foreach (var (_, state) in _sessions)
        {
            if (Classify(state.IsActive, state.Status, state.PendingMessageCount) == category)
            {
                count++;
            }
        }

        return count;
    }

    private static int GetPendingMessageCount(Session session)
    {
        // Queued sessions must be kept live by reports because Session has no queue-count
        // column today.
        return 0;
    }

    /// <summary>
    /// LastReportedAt gates out-of-order reports in ApplyReport, and FromRepository marks entries
    /// that reconcile may prune.
    /// </summary>
    private sealed record SessionState(
        bool IsActive,
        SessionStatus Status,
        int PendingMessageCount,
        DateTime LastReportedAt,
        DateTime? RunStartedAt,
        bool FromRepository);

    /// <summary>
    /// Record-struct equality on both fields lets the same session hold several failures at
    /// different times.
    /// </summary>
    private readonly record struct FailureKey(SessionId SessionId, DateTime OccurredAt);

    private enum Category
    {
        None = 0,
        Running = 1,
        Queued = 2,
        AwaitingInput = 3
    }
}
