/*
 * Handles a hub connection's session subscriptions (subscribe, unsubscribe, verify) and forwards
 * answers to session questions to the session grain. Subscription state lives in a static,
 * process-wide map from connection id to per-session entries. Each entry holds the mode and the
 * latest subscribe timestamp, so the short-lived instances built for each call all see the same
 * state. Subscribe loads the session, records the entry, joins the session group on the first
 * subscription, and in legacy-replay mode sends filtered history to the caller in batches of 25.
 * It then sends a confirmation and an agent-work snapshot. Unsubscribe compares its timestamp with
 * the latest subscribe to ignore stale requests, and CleanupConnectionSubscriptions drops all of a
 * connection's entries at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;

namespace CalsaBex.SignalR.Hubs;

/// <summary>
/// Domain service for session subscription operations of a hub connection.
/// </summary>
[AutoConstructor]
public partial class SubscriptionDomainService : ISubscriptionDomainService
{
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<SubscriptionDomainService> _logger;
    private readonly ISessionRepository _sessionRepository;
    /// <summary>
    /// Context of the current hub call; its ConnectionId is the outer key of the tracking map and
    /// the target of every direct send.
    /// </summary>
    private readonly HubCallerContext _context;
    private readonly IHubClients<IMessageClient> _clients;
    private readonly IGroupManager _groups;
    private readonly IHistoricalMessageFilter _historicalMessageFilter;

    /// <summary>
    /// Static, so it outlives any one instance; outer key is the connection id, inner key is the
    /// session id's string form.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, TrackedSessionSubscription>>
        ConnectionSubscriptions = new();

    /// <summary>
    /// Per-session tracking entry; LastSubscribeRequestedAt is what an unsubscribe's timestamp is
    /// compared against to decide whether it is stale.
    /// </summary>
    private sealed class TrackedSessionSubscription
    {
        public string Mode { get; set; } = "legacy-replay";

        public DateTime LastSubscribeRequestedAt { get; set; }
    }

    public async Task<SessionSubscriptionData> SubscribeToSessionAsync(
        SessionId sessionId,
        string? requestId,
        string? mode,
        DateTime requestTimestamp)
    {
        var connectionId = _context.ConnectionId;
        var normalizedMode = SessionSubscriptionMode.Normalize(mode);

        _logger.LogInformation("Client {ConnectionId} subscribing to session {SessionId}", connectionId, sessionId);

        // 1. Load the session; active and inactive sessions are both allowed
        var session = await _sessionRepository.FindAsync(sessionId);
        // Inactive sessions still pass this check; only a missing session fails the subscribe,
        // with KeyNotFoundException.
        if (session == null)
            throw new KeyNotFoundException($"Session {sessionId} not found");

        var accessState = session.IsActive ? "active" : "inactive-readable";

        // 2. Subscribe to session group for real-time broadcasts
        var sessionGroup = SignalRDtoBase.GetSessionGroupName(sessionId);
        var sessionKey = sessionId.ToString();
        // Creates the per-connection map on the connection's first subscribe to any session.
        var connectionSessions = ConnectionSubscriptions.GetOrAdd(
            connectionId,
            _ => new ConcurrentDictionary<string, TrackedSessionSubscription>());
        var trackedSubscription = new TrackedSessionSubscription
        {
            Mode = normalizedMode,
            LastSubscribeRequestedAt = requestTimestamp
        };
        // TryAdd both records the entry and decides whether this is the first subscription for
        // this connection and session; a repeat leaves the stored entry in place and updates it
        // below.
        var isFirstSubscription = connectionSessions.TryAdd(sessionKey, trackedSubscription);
        if (!isFirstSubscription && connectionSessions.TryGetValue(sessionKey, out var existingSubscription))
        {
            // The mode always takes the newest request's value, but the timestamp only moves
            // forward. Example: a stored 10:00:05 with a request stamped 10:00:03 keeps 10:00:05,
            // so a late, older subscribe cannot let an earlier unsubscribe through.
            existingSubscription.Mode = normalizedMode;

            if (requestTimestamp >= existingSubscription.LastSubscribeRequestedAt)
                existingSubscription.LastSubscribeRequestedAt = requestTimestamp;
        }

        // 3. Send historical messages only on the first subscription in legacy replay mode.
        var messages = new List<SessionMessage>();
        var totalChunks = 0;

        // Group membership is added once per tracked entry; repeat subscribes skip it.
        if (isFirstSubscription)
        {
            await _groups.AddToGroupAsync(connectionId, sessionGroup);
        }

        // History is replayed only for a first subscription in legacy-replay mode; any other mode,
        // or a repeat subscribe, leaves messages empty and reports zero counts.
        if (normalizedMode == "legacy-replay" && isFirstSubscription)
        {
            var sessionMessages = (await _grainFactory.GetMessageBucketGrain(sessionId).GetMessagesAsync())
                .Select(snapshot => snapshot.ToSessionMessage())
                .ToList();

            _logger.LogInformation(
                "Loaded {MessageCount} messages for session {SessionId}",
                sessionMessages.Count,
                sessionId);

            messages = HistoricalMessageFilter.SelectVisibleHistory(session.Type, sessionMessages);
            _logger.LogInformation(
                "Prepared {FilteredCount} historical messages for session {SessionId} (type: {SessionType}, original: {OriginalCount})",
                messages.Count,
                sessionId,
                session.Type,
                sessionMessages.Count);

            // Historical messages go to this connection directly, not through the session group.
            var toolUses = MessagePayloadMapper.IndexToolUses(messages);
            // Pairs each message with its position so the grouping below can use index / 25.
            // Example: 60 messages give groups 0, 1 and 2 of sizes 25, 25 and 10.
            var indexedMessagesAll = messages
                .Select((message, index) => new { message, index });
            var chunks = indexedMessagesAll
                .GroupBy(x => x.index / 25)
                .Select(g => g.Select(x => x.message).ToList())
                .ToList();
            foreach (var batch in chunks)
            {
                var batchDto = new MessageStreamingDto
                {
                    Messages = batch
                        .Select(message => MessagePayloadMapper.ToMessageResponseDto(message, toolUses))
                        .ToList(),
                    Target = $"session:{sessionId}"
                };
                // Sums batch sizes, so after the loop it equals messages.Count; that total goes
                // into the completion message.
                totalChunks += batch.Count;

                await _clients.Client(_context.ConnectionId)
                    .ReceiveMessage(batchDto);
                _logger.LogInformation(
                    "Sent batch of {BatchSize} messages to client {ConnectionId}",
                    batch.Count,
                    connectionId);
            }

            // Sent after every batch, even when there were none (count 0), and flagged historical.
            var completionDto = MessageCompletedDto.Create(sessionId, totalChunks, null);
            completionDto.IsHistorical = true;
            await _clients.Client(_context.ConnectionId)
                .ReceiveMessage(completionDto);
        }
        else if (!isFirstSubscription)
        {
            _logger.LogInformation(
                "Connection {ConnectionId} already subscribed to session {SessionId}; returning idempotent confirmation in mode {Mode}",
                connectionId,
                sessionId,
                normalizedMode);
        }

        // live-only reports http-bootstrap as history transport with HistoryReplayCompleted false.
        // Every other mode reports signalr-replay and true, including a repeat subscribe where no
        // history was sent.
        var confirmationResponse = new SubscriptionConfirmedResponse
        {
            SessionId = sessionId,
            RequestId = requestId,
            Mode = normalizedMode,
            HistoryTransport = normalizedMode == "live-only"
                ? "http-bootstrap"
                : "signalr-replay",
            SubscribedAt = DateTime.UtcNow,
            MessageCount = messages.Count,
            AccessState = accessState,
            HistoryReplayCompleted = normalizedMode != "live-only",
            HistoryMessageCount = messages.Count
        };
        // Sent after the history batches and their completion, so the caller receives the replay
        // before the confirmation.
        await _clients.Client(_context.ConnectionId)
            .SubscriptionConfirmed(confirmationResponse);

        // Send the current agent-work snapshot to the newly joined connection.
        await ReplayAgentWorkSnapshotAsync(sessionId, connectionId);

        _logger.LogInformation(
            "Connection {ConnectionId} subscribed to session {SessionId} with {MessageCount} historical messages (type: {SessionType}, firstSubscription: {IsFirstSubscription})",
            connectionId,
            sessionId,
            messages.Count,
            session.Type,
            isFirstSubscription);

        return new SessionSubscriptionData
        {
            Exists = true,
            AccessState = accessState,
            Messages = messages,
            ConfirmationResponse = confirmationResponse
        };
    }

    /// <summary>
    /// Sends the session's current agent-work snapshot to exactly one connection.
    /// Best effort: a missing snapshot or a transport failure must never fail the subscribe itself.
    /// </summary>
    private async Task ReplayAgentWorkSnapshotAsync(SessionId sessionId, string connectionId)
    {
        try
        {
            var snapshot = await _grainFactory
                .GetSessionGrain(sessionId)
                .GetAgentWorkSnapshotAsync();

            // No snapshot means nothing is sent to the connection.
            if (snapshot == null)
                return;

            await _clients.Client(connectionId)
                .SessionAgentWorkUpdated(snapshot);
        }
        catch (Exception ex)
        {
            // Logged and swallowed, so a snapshot failure does not reach the caller's unit of work
            // and roll back the subscribe.
            _logger.LogWarning(
                ex,
                "Failed to replay the agent work snapshot of session {SessionId} to {ConnectionId}",
                sessionId,
                connectionId);
        }
    }

    public async Task<UnsubscriptionConfirmedResponse> UnsubscribeFromSessionAsync(
        SessionId sessionId,
        string? requestId,
        string? mode,
        DateTime requestTimestamp)
    {
        var connectionId = _context.ConnectionId;
        var normalizedMode = SessionSubscriptionMode.Normalize(mode);
        var sessionGroup = SignalRDtoBase.GetSessionGroupName(sessionId);
        // Defaults to true, so an unsubscribe for a session this connection never tracked still
        // leaves the group and gets confirmed.
        var shouldPerformRemoval = true;

        if (ConnectionSubscriptions.TryGetValue(connectionId, out var connectionSessions) &&
            connectionSessions.TryGetValue(sessionId.ToString(), out var trackedSubscription))
        {
            // The response reports the tracked mode, not the mode given in the unsubscribe
            // request.
            normalizedMode = trackedSubscription.Mode;
            // Ties remove. Example: with a tracked subscribe stamped 10:00:05, an unsubscribe
            // stamped 10:00:04 is ignored, while one stamped 10:00:05 or later removes.
            shouldPerformRemoval = requestTimestamp >= trackedSubscription.LastSubscribeRequestedAt;

            if (!shouldPerformRemoval)
            {
                _logger.LogInformation(
                    "Ignoring stale unsubscribe for session {SessionId} on connection {ConnectionId}; newer subscribe at {SubscribedAt} superseded request at {RequestAt}",
                    sessionId,
                    connectionId,
                    trackedSubscription.LastSubscribeRequestedAt.ToString("o"),
                    requestTimestamp.ToString("o"));
            }
        }

        if (shouldPerformRemoval)
        {
            _logger.LogInformation("Connection {ConnectionId} unsubscribed from session {SessionId}", connectionId, sessionId);

            await _groups.RemoveFromGroupAsync(connectionId, sessionGroup);
            // The group is left first, then the tracking entry is dropped.
            RemoveTrackedSubscription(connectionId, sessionId);
        }

        var response = new UnsubscriptionConfirmedResponse
        {
            SessionId = sessionId,
            RequestId = requestId,
            Mode = normalizedMode
        };

        // A confirmation is sent whether or not removal happened.
        await _clients.Client(_context.ConnectionId)
            .UnsubscriptionConfirmed(response);

        return response;
    }

    public async Task<SessionSubscriptionVerificationResponse> VerifySessionSubscriptionAsync(SessionId sessionId)
    {
        // Checks run in order: missing session, tracked subscription, inactive session, otherwise
        // not subscribed. A tracked subscription reports active even for an inactive session. Only
        // the in-memory tracking map is consulted, not actual group membership.
        var session = await _sessionRepository.FindAsync(sessionId);
        if (session == null)
        {
            return new SessionSubscriptionVerificationResponse
            {
                SessionId = sessionId,
                IsActive = false,
                VerificationState = "missing",
                Reason = "SESSION_NOT_FOUND"
            };
        }

        if (ConnectionSubscriptions.TryGetValue(_context.ConnectionId, out var connectionSessions) &&
            connectionSessions.ContainsKey(sessionId.ToString()))
        {
            return new SessionSubscriptionVerificationResponse
            {
                SessionId = sessionId,
                IsActive = true,
                VerificationState = "active",
                GroupName = SignalRDtoBase.GetSessionGroupName(sessionId)
            };
        }

        if (!session.IsActive)
        {
            return new SessionSubscriptionVerificationResponse
            {
                SessionId = sessionId,
                IsActive = false,
                VerificationState = "inactive-readable",
                GroupName = SignalRDtoBase.GetSessionGroupName(sessionId),
                Reason = "SESSION_INACTIVE_READABLE"
            };
        }

        return new SessionSubscriptionVerificationResponse
        {
            SessionId = sessionId,
            IsActive = false,
            VerificationState = "not-subscribed",
            GroupName = SignalRDtoBase.GetSessionGroupName(sessionId)
        };
    }

    public async Task<AnswerSessionQuestionResultResponse> AnswerSessionQuestionAsync(
        AnswerSessionQuestionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var session = await _sessionRepository.FindAsync(request.SessionId);
        if (session == null)
            throw new KeyNotFoundException($"Session {request.SessionId} not found");

        // A null Answers list becomes an empty one, and a null Values becomes an empty list, so
        // the grain never receives nulls there.
        var answers = (request.Answers ?? new List<MessageUserQuestionAnswerDto>())
            .Select(answer => new ExecutorUserQuestionAnswer
            {
                Question = answer.Question,
                Values = answer.Values?.ToList() ?? new List<string>(),
                Rejected = answer.Rejected
            })
            .ToList();

        // The grain decides the outcome; this method only maps it into the response.
        var result = await _grainFactory
            .GetSessionGrain(request.SessionId)
            .AnswerQuestionAsync(
                request.MessageId,
                request.QuestionId,
                answers);

        _logger.LogInformation(
            "Answer for question {QuestionId} of session {SessionId} resolved as {Outcome}",
            request.QuestionId,
            request.SessionId,
            result.Outcome);

        return new AnswerSessionQuestionResultResponse
        {
            RequestId = request.RequestId,
            Outcome = result.Outcome,
            State = result.State,
            Reason = result.Reason
        };
    }

    public async Task<AnswerSessionQuestionsResultResponse> AnswerSessionQuestionsAsync(
        AnswerSessionQuestionsRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var session = await _sessionRepository.FindAsync(request.SessionId);
        if (session == null)
            throw new KeyNotFoundException($"Session {request.SessionId} not found");

        // Each item is mapped like the single-answer case, with null lists replaced by empty ones;
        // item order is kept, which InvalidItemIndex in the result refers to.
        var items = (request.Items ?? new List<AnswerSessionQuestionItem>())
            .Select(item => new SessionQuestionAnswerItem
            {
                MessageId = item.MessageId,
                QuestionId = item.QuestionId,
                Answers = (item.Answers ?? new List<MessageUserQuestionAnswerDto>())
                    .Select(answer => new ExecutorUserQuestionAnswer
                    {
                        Question = answer.Question,
                        Values = answer.Values?.ToList() ?? new List<string>(),
                        Rejected = answer.Rejected
                    })
                    .ToList()
            })
            .ToList();

        var result = await _grainFactory
            .GetSessionGrain(request.SessionId)
            .AnswerQuestionsAsync(items);

        _logger.LogInformation(
            "Batch answer of {Count} questions of session {SessionId} resolved as {Status}",
            items.Count,
            request.SessionId,
            result.Status);

        return new AnswerSessionQuestionsResultResponse
        {
            RequestId = request.RequestId,
            Status = result.Status,
            Items = result.Items.Select(item => new AnswerSessionQuestionItemResult
            {
                MessageId = item.MessageId,
                QuestionId = item.QuestionId,
                Outcome = item.Outcome,
                State = item.State,
                Reason = item.Reason
            }).ToList(),
            InvalidItemIndex = result.InvalidItemIndex,
            Reason = result.Reason
        };
    }

    /// <summary>
    /// Returns the number of sessions the connection had tracked, or 0 if none. Only the tracking
    /// map changes; group membership is not touched here.
    /// </summary>
    public static int CleanupConnectionSubscriptions(string connectionId)
    {
        if (ConnectionSubscriptions.TryRemove(connectionId, out var connectionSessions))
        {
            return connectionSessions.Count;
        }

        return 0;
    }

    private static void RemoveTrackedSubscription(string connectionId, SessionId sessionId)
    {
        if (!ConnectionSubscriptions.TryGetValue(connectionId, out var connectionSessions))
            return;

        // Removing a session that is not present is a no-op.
        connectionSessions.TryRemove(sessionId.ToString(), out _);

        // Drops the connection's map once its last session is gone, so idle connections leave no
        // empty entries behind.
        if (connectionSessions.IsEmpty)
            ConnectionSubscriptions.TryRemove(connectionId, out _);
    }
}
