/*
 * Declares the session subscription operations that ISubscriptionServiceHandler's delegates run.
 * They cover subscribing, unsubscribing, verifying a subscription, and answering one or several
 * session questions.
 */
using CalsaBex.Models;

namespace CalsaBex.SignalR.Hubs
{
    public interface ISubscriptionDomainService
    {
        /// <summary>
        /// Subscribe returns SessionSubscriptionData, whereas unsubscribe returns a response whose
        /// type IMessageClient.UnsubscriptionConfirmed takes.
        /// </summary>
        Task<SessionSubscriptionData> SubscribeToSessionAsync(SessionId sessionId, string requestId, string mode, DateTime requestTimestamp);
        Task<UnsubscriptionConfirmedResponse> UnsubscribeFromSessionAsync(SessionId sessionId, string requestId, string mode, DateTime requestTimestamp);
        Task<SessionSubscriptionVerificationResponse> VerifySessionSubscriptionAsync(SessionId sessionId);
        Task<AnswerSessionQuestionResultResponse> AnswerSessionQuestionAsync(AnswerSessionQuestionRequest request);
        Task<AnswerSessionQuestionsResultResponse> AnswerSessionQuestionsAsync(
            AnswerSessionQuestionsRequest request);
    }
}
