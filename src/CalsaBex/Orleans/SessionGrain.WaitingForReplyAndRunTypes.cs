using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using TallaTia.Libs.Core;
using TallaTia.Libs.Providers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Dlc;
using CalsaBex.Orleans.Models;
using CalsaBex.SignalR;
using CalsaBex.Telemetry;
using DomainSession = CalsaBex.DomainServices.Session;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : global::Orleans.Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private static readonly JsonSerializerOptions ChatImageJsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly string[] InputFileNameKeys = ["file_path", "filePath", "path"];

    private static readonly JsonSerializerOptions ConfigurationJsonOptions = new(JsonSerializerDefaults.Web);

    internal static readonly TimeSpan NotificationTickInterval = TimeSpan.FromSeconds(5);

    internal static void AppendDistinctHeroId(
        ICollection<string> destination,
        ISet<string> seen,
        string? candidateHeroId,
        string? excluded)
    {
        // Blank or whitespace ids, the excluded id (compared trimmed and case-insensitively), and
        // ids already in seen are skipped; the stored value is the trimmed form.
        var trimmed = candidateHeroId?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed)
            || string.Equals(trimmed, excluded?.Trim(), StringComparison.OrdinalIgnoreCase)
            || !seen.Add(trimmed))
        {
            return;
        }

        destination.Add(trimmed);
    }

    /// <summary>
    /// Interval between session heartbeats while one session-owned execution is running.
    /// </summary>
    private static readonly TimeSpan ProcessingHeartbeatInterval = TimeSpan.FromSeconds(15);

    private async Task EndWaitingForReplyAtRunEndAsync(SessionId sessionId)
    {
        if (!_waitingForReplyEntered)
        {
            return;
        }

        // Cleared before the await, so a second call made while the transition runs returns at the
        // check above.
        _waitingForReplyEntered = false;
        // The source-state check makes the transition idempotent when the run end and the
        // last answer race.
        await TransitionWaitingForReplyAsync(
            sessionId,
            status => status == SessionStatus.WaitingForReply,
            session => session.Cancel());
    }

    private async Task EnterWaitingForReplyAfterQuestionPublishedAsync(SessionMessage message)
    {
        // Re-checked after the question was persisted: the answers may have landed in the meantime.
        var stored = MessagePayloadMapper.ReadStoredUserQuestion(message);
        // The state match is exact and case-sensitive; a question still in the pending id set is
        // required too, so one that was answered in the meantime does not put the session into
        // waiting.
        if (stored is null
            || !string.Equals(stored.State, "pending", StringComparison.Ordinal)
            || !_pendingUserQuestionIds.Contains(stored.QuestionId))
        {
            return;
        }

        var run = _activeRun;
        // A run being stopped must not re-enter waiting, since the stop is about to end it.
        if (run is null || run.CancelRequested)
        {
            return;
        }

        await EnterWaitingForReplyAsync(_state.State.SessionId);
    }

    private async Task ResumeWhenNoQuestionIsPendingAsync(bool noQuestionPending)
    {
        // Never resume a session that nothing is running, nor one whose run is being stopped.
        if (!noQuestionPending)
        {
            return;
        }

        var run = _activeRun;
        if (run is null || run.CancelRequested)
        {
            return;
        }

        // Evaluated again inside the gate, so a second close answer cannot overtake the first.
        await ResumeFromWaitingForReplyAsync(_state.State.SessionId, () =>
        {
            // Any question still open keeps the session waiting; the outer flag alone is not
            // trusted here.
            if (_pendingUserQuestionIds.Count != 0)
            {
                return false;
            }

            var run = _activeRun;
            return run is not null && !run.CancelRequested;
        });
    }

    internal async Task InterruptWaitingForReplyAsync(WaitingForReplyInterruptReason reason)
    {
        var sessionId = _state.State.SessionId;
        try
        {
            var status = await _serviceProvider.RunInUoWAsync(
                (SessionGrainDbService dbService) => dbService.FindSessionStatusAsync(sessionId));
            // Only a session whose persisted status is WaitingForReply is interrupted; any other
            // status returns without stopping anything.
            if (status != SessionStatus.WaitingForReply)
            {
                return;
            }

            try
            {
                // A failed stop is logged and the archive cleanup below still runs.
                await CancelSessionAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "Could not stop the run of waiting session {SessionId} before {Reason}; continuing",
                    sessionId.Value,
                    reason);
            }

            // On archive, when no live question index exists, close the leftover pending
            // questions so the history is not left open.
            if (reason == WaitingForReplyInterruptReason.Archive && _userQuestionIndex.Count == 0)
            {
                await CancelLeftoverPendingQuestionsAsync(sessionId);
            }
        }
        catch (Exception ex)
        {
            // Every failure is swallowed, so the caller's operation (for example archive) goes on
            // regardless.
            _logger.LogWarning(
                ex,
                "Could not interrupt waiting session {SessionId} before {Reason}; continuing",
                sessionId.Value,
                reason);
        }
    }

    private async Task CancelLeftoverPendingQuestionsAsync(SessionId sessionId)
    {
        var messages = await _serviceProvider.RunInUoWAsync((SessionGrainDbService dbService) => dbService.GetStructuredSessionMessagesAsync(sessionId));
        foreach (var message in messages)
        {
            var stored = MessagePayloadMapper.ReadStoredUserQuestion(message);
            // Quick pre-filter on the loaded snapshot; the transition predicate re-checks
            // "pending" against the current row, since the state may change between load and
            // transition.
            if (stored is null || !string.Equals(stored.State, "pending", StringComparison.Ordinal))
            {
                continue;
            }

            await TransitionUserQuestionAsync(
                message.Id,
                candidate => string.Equals(candidate.State, "pending", StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Reads the session state, applies <paramref name="transition"/> and broadcasts on success.
    /// </summary>
    /// <param name="transition">
    /// Mutation applied on top of the current state when <c>acceptsStatus</c> accepts it.
    /// </param>
    /// <param name="stillWanted">
    /// Evaluated <b>inside</b> the gate; when it returns false nothing is changed.
    /// </param>
    private async Task<bool> TransitionWaitingForReplyAsync(
        SessionId sessionId,
        Func<SessionStatus, bool> acceptsStatus,
        Action<DomainSession> transition,
        Func<bool>? stillWanted = null)
    {
        // All WaitingForReply transitions go through this one gate, so the stillWanted check, the
        // status check and the save happen as one step for each caller.
        await _waitingForReplyGate.WaitAsync();
        bool transitioned;
        try
        {
            // Checked after the gate is taken, so it sees any change made by the caller that held
            // the gate before.
            if (stillWanted is not null && !stillWanted())
            {
                return false;
            }

            transitioned = await _serviceProvider.RunInUoWAsync(async (SessionGrainDbService dbService) =>
            {
                var session = await dbService.SessionGrainGetAsync(sessionId);
                // The decision uses the persisted status, not grain memory, so a transition
                // already applied by another path turns this call into a no-op.
                if (!acceptsStatus(session.Status))
                {
                    // No state change, so nothing to broadcast.
                    return false;
                }

                await dbService.SetSessionStatusAsync(sessionId, transition);
                return true;
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to change the WaitingForReply state of session {SessionId} while a question changed state",
                sessionId.Value);
            // Failures are logged and reported as false so a question state change is never failed
            // by this bookkeeping.
            return false;
        }
        finally
        {
            _waitingForReplyGate.Release();
        }

        if (!transitioned)
        {
            return false;
        }

        // Runs after the gate is released, and only when a save happened, so broadcasting never
        // holds the gate and unchanged state is never announced.
        await BroadcastSessionUpdatedAsync(sessionId);
        await ReportSessionActivityAsync(sessionId);
        return true;
    }

    /// <summary>One answered question together with its stored row and provider.</summary>
    private sealed class OpenQuestionAnswer
    {
        public OpenQuestionAnswer(int index, SessionQuestionAnswerItem item, StoredUserQuestion stored, string provider)
        {
            Index = index;
            Item = item;
            Stored = stored;
            Provider = provider;
        }

        public int Index { get; }

        public SessionQuestionAnswerItem Item { get; }

        public StoredUserQuestion Stored { get; }

        public string Provider { get; }

        public List<ExecutorUserQuestionAnswer>? Normalized { get; set; }
    }

    internal readonly record struct ProposalPhaseContextTransition(
        SessionId SessionId,
        ProposalStageExecutorKey Phase,
        CessionId OldCessionId,
        CessionId NewCessionId,
        AIProviderType ExecutorType);

    private sealed class SessionSteerRecord
    {
        /// <summary>
        /// Readonly is the default mode until a record is given another one.
        /// </summary>
        public MessageMode Mode { get; set; } = MessageMode.Readonly;
        public string? Content { get; set; }
        public Guid? MessageId { get; set; }
        public SessionSteerOutcome? Outcome { get; set; }
        public bool OutcomeHandled { get; set; }
        public PendingMessage? QueueBoundaryMessage { get; set; }
        public long QueueOrder { get; set; }

        public SessionSteerResult ToResult(SessionSteerOutcome fallback)
        {
            return new SessionSteerResult
            {
                Outcome = Outcome ?? fallback,
                MessageId = MessageId,
            };
        }
    }

    private readonly record struct UserQuestionReference(Guid MessageId, string RunId);

    /// <summary>
    /// One session-owned execution as the mailbox sees it.
    /// </summary>
    private sealed class ActiveRun
    {
        private CancellationTokenSource _cancellationTokenSource;
        private readonly object _gate = new();
        private bool _cancelRequested;
        private bool _sealed; // once sealed, a stop is refused
        private bool _ended;

        public ActiveRun(string runId, CancellationTokenSource cancellationTokenSource)
        {
            RunId = runId;
            _cancellationTokenSource = cancellationTokenSource;
            // Every run starts in Readonly mode; callers override Mode after construction.
            Mode = MessageMode.Readonly;
            Terminal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public string RunId { get; }

        /// <summary>
        /// Which queue mode started this execution.
        /// </summary>
        public MessageMode Mode { get; set; }

        public AIProviderType? ExecutorType { get; set; }

        public CancellationToken Token => _cancellationTokenSource.Token;

        public TaskCompletionSource<bool> Terminal { get; }

        /// <summary>
        /// Explicit slot-owner marker.
        /// </summary>
        public bool SlotHeld { get; set; }

        /// <summary>True once a stop was requested.</summary>
        public bool CancelRequested
        {
            get
            {
                lock (_gate)
                {
                    return _cancelRequested;
                }
            }
        }

        /// <summary>
        /// Requests a stop atomically with <see cref="CancelRequested"/>; refused once the run
        /// is sealed or ended.
        /// </summary>
        public bool TryRequestStop()
        {
            lock (_gate)
            {
                // Stop and seal exclude each other under the same lock: a sealed run refuses a
                // stop, and a run with a stop requested refuses to seal, so exactly one of them
                // wins a race.
                if (_sealed || _ended)
                {
                    return false;
                }

                _cancelRequested = true;
                // Cancelling inside the lock, after the _ended check, means the source is never
                // cancelled after End has disposed it.
                _cancellationTokenSource.Cancel();
                return true;
            }
        }

        public bool TrySeal()
        {
            lock (_gate)
            {
                // Only a recorded stop blocks sealing; Interrupt cancels the token without setting
                // this flag, so an interrupted run can still be sealed.
                if (_cancelRequested)
                {
                    return false;
                }

                _sealed = true;
                return true;
            }
        }

        /// <summary>Cancels the run without ending it.</summary>
        public void Interrupt()
        {
            lock (_gate)
            {
                if (_ended)
                {
                    return;
                }

                // Does not set _cancelRequested, so CancelRequested stays false and callers treat
                // the run as still live.
                _cancellationTokenSource.Cancel();
            }
        }

        public void End()
        {
            lock (_gate)
            {
                // Idempotent: a second End neither disposes the source again nor completes
                // Terminal twice.
                if (_ended)
                {
                    return;
                }

                _ended = true;
                _cancellationTokenSource.Dispose();
            }

            // Completed outside the lock; because Terminal was created with
            // RunContinuationsAsynchronously, awaiting code does not run inline on the thread
            // calling End.
            Terminal.TrySetResult(true);
        }
    }

    /// <summary>
    /// Ends the active run when disposed.
    /// </summary>
    private sealed class ActiveProcessingScope : IDisposable
    {
        private SessionGrain _owner;
        private ActiveRun _run;

        public ActiveProcessingScope(SessionGrain owner, ActiveRun run)
        {
            _owner = owner;
            _run = run;
        }

        public ActiveRun Run => _run;

        public CancellationToken Token =>
            _run.Token;

        public void Dispose()
        {
            // Each Dispose call forwards to EndActiveRun; the scope itself keeps no disposed flag.
            _owner.EndActiveRun(_run);
        }
    }

    /// <summary>
    /// Shared accounting for one running execution: its start instant and the latest
    /// forward-progress tick.
    /// </summary>
    private sealed class SessionExecutionHeartbeatState
    {
        /// <summary>UTC instant the execution started.</summary>
        public DateTimeOffset StartedAtUtc { get; init; }

        /// <summary>
        /// Ticks of the last forward-progress notification.
        /// </summary>
        public long LastProgressUtcTicks;
    }

    internal sealed record ClaudeToolIdentity(string? Name, string Kind, string? Server, string? InputFileName = null);
}
