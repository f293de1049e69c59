/*
 * Session commands run through RunAsync, which gives the subscription service handler this
 * connection's context, clients and groups, and turns any exception into an ErrorOccurred push
 * followed by a HubException. The remote voice input commands never reach that handler: they work
 * directly on the hub's groups and clients. Execute and Report are paired through a static
 * dictionary keyed by request id, which outlives the hub instances SignalR creates for each
 * invocation. A result can only be reported after its command was executed, and a disconnect
 * discards the commands that connection sent.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.SignalR.Hubs;

/// <summary>
/// The hub at /hubs/message. Clients invoke commands under their CommandTypes names; each command
/// runs in ISubscriptionServiceHandler with this connection's context, clients and groups, and a
/// failure is reported to the caller as ErrorOccurred before the invocation fails.
/// The remote voice input commands relay between the connections of the one voice input group:
/// dictated text and commands go to the other connections, a command's result back to the
/// connection that asked for it.
/// </summary>
[AutoConstructor]
public partial class MessageHub : Hub<IMessageClient>
{
    private readonly ISubscriptionServiceHandler _subscriptionServiceHandler;
    private readonly ILogger<MessageHub> _logger;

    /// <summary>
    /// Commands relayed and not yet reported, by request id.
    /// </summary>
    private static readonly ConcurrentDictionary<string, RemoteVoiceInputCommandRequestedDto> PendingRemoteVoiceInputCommands = new();

    /// <summary>
    /// Only the ConfirmationResponse part of the service result goes back to the caller.
    /// </summary>
    [HubMethodName(CommandTypes.SUBSCRIBE_TO_SESSION)]
    public async Task<SubscriptionConfirmedResponse> SubscribeToSession(
        SessionId sessionId,
        string? requestId,
        string? mode,
        DateTime requestTimestamp)
    {
        // Passing the client's requestId lets an ErrorOccurred raised by RunAsync carry it back.
        var data = await RunAsync(requestId, service =>
            service.SubscribeToSessionAsync(sessionId, requestId, mode, requestTimestamp));
        return data.ConfirmationResponse;
    }

    [HubMethodName(CommandTypes.UNSUBSCRIBE_FROM_SESSION)]
    public Task<UnsubscriptionConfirmedResponse> UnsubscribeFromSession(
        SessionId sessionId,
        string? requestId,
        string? mode,
        DateTime requestTimestamp)
    {
        return RunAsync(requestId, service =>
            service.UnsubscribeFromSessionAsync(sessionId, requestId, mode, requestTimestamp));
    }

    /// <summary>
    /// With no HubMethodName attribute, clients invoke this under the method name itself, and
    /// errors carry an empty RequestId.
    /// </summary>
    public Task<SessionSubscriptionVerificationResponse> VerifySessionSubscription(SessionId sessionId)
    {
        return RunAsync(null, service => service.VerifySessionSubscriptionAsync(sessionId));
    }

    [HubMethodName(CommandTypes.ANSWER_SESSION_QUESTION)]
    public Task<AnswerSessionQuestionResultResponse> AnswerSessionQuestion(AnswerSessionQuestionRequest request)
    {
        return RunAsync(null, service => service.AnswerSessionQuestionAsync(request));
    }

    [HubMethodName(CommandTypes.ANSWER_SESSION_QUESTIONS)]
    public Task<AnswerSessionQuestionsResultResponse> AnswerSessionQuestions(AnswerSessionQuestionsRequest request)
    {
        return RunAsync(null, service => service.AnswerSessionQuestionsAsync(request));
    }

    [HubMethodName(CommandTypes.JOIN_REMOTE_VOICE_INPUT)]
    public async Task<RemoteVoiceInputSubscriptionConfirmedResponse> JoinRemoteVoiceInput(string? requestId, string? inputInstanceId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, RemoteVoiceInputGroup.GetGroupName());
        var response = new RemoteVoiceInputSubscriptionConfirmedResponse
        {
            RequestId = requestId ?? string.Empty,
            InputInstanceId = inputInstanceId ?? string.Empty
        };
        // The confirmation is both pushed to the caller as an event and returned as the invocation
        // result, so either channel can observe it.
        await Clients.Caller.RemoteVoiceInputSubscriptionConfirmed(response);
        return response;
    }

    [HubMethodName(CommandTypes.LEAVE_REMOTE_VOICE_INPUT)]
    public async Task<RemoteVoiceInputUnsubscriptionConfirmedResponse> LeaveRemoteVoiceInput(string? requestId, string? inputInstanceId)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, RemoteVoiceInputGroup.GetGroupName());
        var response = new RemoteVoiceInputUnsubscriptionConfirmedResponse
        {
            RequestId = requestId ?? string.Empty,
            InputInstanceId = inputInstanceId
        };
        await Clients.Caller.RemoteVoiceInputUnsubscriptionConfirmed(response);
        return response;
    }

    [HubMethodName(CommandTypes.SEND_REMOTE_VOICE_INPUT)]
    public async Task<RemoteVoiceInputSendAcceptedResponse> SendRemoteVoiceInput(
        string text,
        bool confirmAfterInsert,
        string? requestId,
        string? inputInstanceId)
    {
        // OthersInGroup excludes the sender, so a connection never receives its own dictation;
        // SenderConnectionId tells receivers where the text came from.
        await Clients.OthersInGroup(RemoteVoiceInputGroup.GetGroupName()).RemoteVoiceInputReceived(new RemoteVoiceInputReceivedDto
        {
            Text = text,
            ConfirmAfterInsert = confirmAfterInsert,
            RequestId = requestId ?? string.Empty,
            SenderConnectionId = Context.ConnectionId,
            InputInstanceId = inputInstanceId ?? string.Empty
        });
        var response = new RemoteVoiceInputSendAcceptedResponse
        {
            RequestId = requestId ?? string.Empty,
            InputInstanceId = inputInstanceId ?? string.Empty
        };
        await Clients.Caller.RemoteVoiceInputSendAccepted(response);
        return response;
    }

    [HubMethodName(CommandTypes.EXECUTE_REMOTE_VOICE_INPUT_COMMAND)]
    public async Task<RemoteVoiceInputCommandRequestedDto> ExecuteRemoteVoiceInputCommand(
        string commandId,
        string text,
        long receiverRevision,
        string requestId,
        string? inputInstanceId)
    {
        var requested = new RemoteVoiceInputCommandRequestedDto
        {
            RequestId = requestId,
            Text = text,
            CommandId = commandId,
            ReceiverRevision = receiverRevision,
            SenderConnectionId = Context.ConnectionId,
            InputInstanceId = inputInstanceId ?? string.Empty
        };
        // The entry is stored before the broadcast so a fast receiver's report finds it. A
        // repeated requestId overwrites the earlier entry, and its result then goes to the later
        // sender.
        PendingRemoteVoiceInputCommands[requestId] = requested;
        await Clients.OthersInGroup(RemoteVoiceInputGroup.GetGroupName()).RemoteVoiceInputCommandRequested(requested);
        return requested;
    }

    [HubMethodName(CommandTypes.REPORT_REMOTE_VOICE_INPUT_COMMAND_RESULT)]
    public async Task<RemoteVoiceInputCommandResultDto> ReportRemoteVoiceInputCommandResult(RemoteVoiceInputCommandResultRequest request)
    {
        // TryRemove lets each request id be reported once; a second report, or one for a
        // never-executed or already-discarded command, takes this error path.
        if (!PendingRemoteVoiceInputCommands.TryRemove(request.RequestId, out var requested))
        {
            var message = $"No remote voice input command {request.RequestId} is waiting for its result";
            await Clients.Caller.ErrorOccurred(new ErrorResponse
            {
                RequestId = request.RequestId,
                Code = RemoteVoiceInputErrorCodes.UnknownCommandRequest,
                Message = message
            });
            // Throwing after the push fails the invocation too, so the caller sees both the error
            // event and a failed call.
            throw new HubException(message);
        }

        // Revision and instance id come from the stored request, not the reporter, so the sender
        // gets back the values it sent.
        var result = new RemoteVoiceInputCommandResultDto
        {
            RequestId = request.RequestId,
            CommandId = request.CommandId,
            Status = request.Status,
            Message = request.Message,
            ErrorCode = request.ErrorCode,
            ReceiverConnectionId = Context.ConnectionId,
            InputInstanceId = requested.InputInstanceId,
            ReceiverRevision = requested.ReceiverRevision
        };
        // The result goes only to the connection that executed the command, not to the group.
        await Clients.Client(requested.SenderConnectionId).RemoteVoiceInputCommandResult(result);
        return result;
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        // ConcurrentDictionary allows removal while it is being enumerated, so entries can be
        // removed inside this loop without copying the matches first.
        foreach (var pending in PendingRemoteVoiceInputCommands.Where(pending => pending.Value.SenderConnectionId == Context.ConnectionId))
        {
            PendingRemoteVoiceInputCommands.TryRemove(pending.Key, out _);
        }
        // The return value is the number of session subscriptions dropped for this connection,
        // which is logged below.
        var removed = SubscriptionDomainService.CleanupConnectionSubscriptions(Context.ConnectionId);
        _logger.LogInformation(
            "Connection {ConnectionId} disconnected; dropped {SubscriptionCount} session subscriptions",
            Context.ConnectionId,
            removed);
        await base.OnDisconnectedAsync(exception);
    }

    private async Task<TResult> RunAsync<TResult>(
        string? requestId,
        Func<ISubscriptionDomainService, Task<TResult>> operation)
    {
        try
        {
            // The operation receives the domain service from the handler, which also gets this
            // connection's context, clients and groups.
            return await _subscriptionServiceHandler.InvokeAsync(Context, Clients, Groups, operation);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hub command failed on connection {ConnectionId}", Context.ConnectionId);
            await Clients.Caller.ErrorOccurred(new ErrorResponse
            {
                RequestId = requestId ?? string.Empty,
                Code = ex is KeyNotFoundException ? "SESSION_NOT_FOUND" : "COMMAND_FAILED",
                Message = ex.Message
            });
            // HubException messages reach the client, so the caller's invocation fails with the
            // same text as the ErrorOccurred push.
            throw new HubException(ex.Message);
        }
    }
}
