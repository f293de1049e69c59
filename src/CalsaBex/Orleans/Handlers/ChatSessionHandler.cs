/*
 * Runs messages in plain chat sessions. ProcessMessageAsync hands each streamed response to a
 * callback supplied by the caller and counts them. HandleStatusTransitionAsync prepares the
 * session before a message runs, and OnMessageCompletedAsync settles it afterwards and then fires
 * the session-updated callback. Both status methods leave the session untouched for any message
 * whose association type is not None.
 */
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Models;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Orleans.Handlers;

/// <summary>
/// Chat-session message handler that handles plain chat messages (AssociationType = None).
/// </summary>
internal class ChatSessionHandler : ISessionHandler
{
    private readonly ILogger _logger;
    /// <summary>
    /// Awaited with the session id at the end of OnMessageCompletedAsync, only for unassociated
    /// messages.
    /// </summary>
    private readonly Func<SessionId, Task> _onSessionUpdated;

    public ChatSessionHandler(
        ILogger logger,
        Func<SessionId, Task> onSessionUpdated)
    {
        _logger = logger;
        _onSessionUpdated = onSessionUpdated;
    }

    public async Task<int> ProcessMessageAsync(
        PendingMessage message,
        IAsyncEnumerable<SessionMessage> responseStream,
        Func<SessionMessage, Task> processSessionMessageAsync,
        CancellationToken token)
    {
        var totalChunks = 0;
        // The token is handed to the stream's enumerator. The count is returned only if
        // enumeration and every callback finish without throwing.
        await foreach (var sessionMessage in responseStream.WithCancellation(token))
        {
            totalChunks++;
            await processSessionMessageAsync(sessionMessage);
        }
        return totalChunks;
    }

    /// <summary>
    /// Returns false for associated messages and true otherwise, even when no transition method
    /// ran, for example when the session is already Executing.
    /// </summary>
    public Task<bool> HandleStatusTransitionAsync(Session session, PendingMessage message)
    {
        try
        {
            // Chat messages don't have association type - skip if has association
            if (message.AssociationType != MessageAssociationType.None)
            {
                return Task.FromResult(false);
            }

            var oldStatus = session.Status;

            // Transition to Executing
            if (session.Status == SessionStatus.WaitingForReply)
            {
                // Cancel runs before the checks below, so those checks see whatever status Cancel
                // produced rather than WaitingForReply.
                session.Cancel();
            }
            if (session.Status == SessionStatus.Archived || session.Status == SessionStatus.Completed)
            {
                session.StartNewExecution();
            }
            else if (session.Status == SessionStatus.Drafting || session.Status == SessionStatus.Reviewing)
            {
                session.SetExecuting();
            }

            _logger.LogInformation("Chat session {SessionId} transitioned from {OldStatus} to Executing", session.Id.Value, oldStatus);

            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            // Exceptions from the session's transition methods come back as a faulted task rather
            // than being thrown before the caller awaits.
            return Task.FromException<bool>(ex);
        }
    }

    /// <summary>
    /// Always returns true. For unassociated messages the update callback is awaited even when the
    /// status was neither Executing nor WaitingForReply and nothing changed.
    /// </summary>
    public async Task<bool> OnMessageCompletedAsync(
        Session session,
        PendingMessage message,
        int totalChunks)
    {
        // Messages with an association are not handled here
        if (message.AssociationType != MessageAssociationType.None)
        {
            return true;
        }

        // Chat sessions leave Executing or WaitingForReply when the run ends
        if (session.Status is SessionStatus.Executing or SessionStatus.WaitingForReply)
        {
            var oldStatus = session.Status;
            if (oldStatus == SessionStatus.WaitingForReply)
            {
                session.Cancel();
            }
            else
            {
                session.SetExecutionCompleted();
            }
            
            _logger.LogInformation(
                "Chat session {SessionId} transitioned from {OldStatus} to {NewStatus}",
                session.Id.Value,
                oldStatus,
                session.Status);
        }

        await _onSessionUpdated(session.Id);
        return true;
    }
}
