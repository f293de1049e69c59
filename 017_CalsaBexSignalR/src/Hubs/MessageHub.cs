using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.SignalR.Hubs;

/// <summary>
/// The hub at /hubs/message. Clients invoke commands under their CommandTypes names; each command
/// runs in ISubscriptionServiceHandler with this connection's context, clients and groups, and a
/// failure is reported to the caller as ErrorOccurred before the invocation fails.
/// </summary>
[AutoConstructor]
public partial class MessageHub : Hub<IMessageClient>
{
    private readonly ISubscriptionServiceHandler _subscriptionServiceHandler;
    private readonly ILogger<MessageHub> _logger;

    [HubMethodName(CommandTypes.SUBSCRIBE_TO_SESSION)]
    public async Task<SubscriptionConfirmedResponse> SubscribeToSession(
        SessionId sessionId,
        string? requestId,
        string? mode,
        DateTime requestTimestamp)
    {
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

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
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
            throw new HubException(ex.Message);
        }
    }
}
