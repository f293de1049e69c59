using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;

namespace CalsaBex.Application.Contracts;

public interface ISessionMessagingAppService
{
    /// <summary>
    /// historyScope and order are free strings, so unknown values are left to the implementation to
    /// reject.
    /// </summary>
    Task<MessageListResponseDto> GetMessages(Guid sessionId, int page, int pageSize, string historyScope, string order);

    Task<Sessions.CancelSessionResponseDto> CancelSession(Guid sessionId);

    Task<ProcessingStatusDto> GetProcessingStatus(Guid sessionId);

    /// <summary>
    /// Pending messages are addressed by queue position, so an index can refer to a different
    /// message once the queue has shifted.
    /// </summary>
    Task<CancelPendingMessageDto> CancelPendingMessage(Guid sessionId, int queueIndex);

    /// <summary>
    /// Scheduled messages are addressed by a stable Guid, unlike pending ones.
    /// </summary>
    Task<CancelScheduledMessageDto> CancelScheduledMessage(Guid sessionId, Guid scheduledMessageId);

    Task<SessionSteerResponseDto> SteerSession(Guid sessionId, SessionSteerRequestDto request);

    Task<QueuedMessageSteerResponseDto> SteerQueuedMessage(Guid sessionId, int queueIndex, QueuedMessageSteerRequestDto request);

    Task<PostMessageResponseDto> PostMessage(Guid sessionId, PostMessageRequest request);

    Task<ConvertToProposalCalreroSkillPromptResponseDto> GetConvertToProposalCalreroSkillPrompt(
        Guid sessionId,
        string locale);

    /// <summary>
    /// Persists draft annotations and queues a structured review prompt on the shared message pipeline.
    /// The request <see cref="AnnotationSubmissionDto.Submit"/> flag only asks an online waiter to route;
    /// otherwise the user can still continue the session by typing.
    /// </summary>
    Task<AnnotationSubmissionResponseDto> SubmitAnnotations(
        Guid sessionId,
        AnnotationSubmissionDto request);
}
