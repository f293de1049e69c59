/*
 * Exposes session messaging operations over gRPC. Each handler translates a call into an
 * application or subscription service call, then translates the result back. It parses the string
 * identifiers in the request into Guids and turns protobuf bodies or optional fields into DTOs or
 * nulls. It then awaits the delegate service and hands the result to the shared GrpcMessageMapper
 * to build the typed reply. Question answers go through the subscription domain service, and every
 * other operation goes through the messaging application service. Malformed identifiers, blank
 * question ids and missing bodies are rejected with a BusinessException before any service is
 * called.
 */
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using Grpc.Core;
using CalsaBex.HttpApi;

using Microsoft.AspNetCore.Http;
using PostMessageRequest = CalsaBex.Application.Contracts.Sessions.PostMessageRequest;
using AnnotationSubmissionDto = CalsaBex.Application.Contracts.Dto.AnnotationSubmissionDto;
using MessageListResponseDto = CalsaBex.Application.Contracts.Dto.MessageListResponseDto;
using SessionSteerRequestDto = CalsaBex.Application.Contracts.Dto.SessionSteerRequestDto;
using QueuedMessageSteerRequestDto = CalsaBex.Application.Contracts.Dto.QueuedMessageSteerRequestDto;
namespace CalsaBex.Web.GrpcServices.Session;

public sealed class SessionMessagingGrpcService : global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionMessagingService.SessionMessagingServiceBase
{
    /// <summary>
    /// Works in both directions: ToDto turns protobuf messages into DTOs, and ToResponse turns
    /// service results into the gRPC response type named by its type argument.
    /// </summary>
    private readonly GrpcMessageMapper _mapper;
    private readonly ISessionMessagingAppService _messaging;
    /// <summary>
    /// Used only by the two question-answering handlers; every other handler goes through
    /// _messaging.
    /// </summary>
    private readonly global::CalsaBex.SignalR.Hubs.ISubscriptionDomainService _subscriptions;

    public SessionMessagingGrpcService(GrpcMessageMapper mapper, ISessionMessagingAppService messaging, global::CalsaBex.SignalR.Hubs.ISubscriptionDomainService subscriptions)
    {
        _mapper = mapper;
        _messaging = messaging;
        _subscriptions = subscriptions;
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionMessagesResponse> GetSessionMessages(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionMessagesRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var service = this._messaging;
        var sessionId = ParseGuid(request.SessionId, "session_id");
        // Unset optional fields fall back to page 1, page size 50, no history scope and order
        // "desc". For example, a request carrying only page_size = 20 calls GetMessages(id, 1, 20,
        // null, "desc"). The fallbacks apply only when a field is absent, so an order that is
        // explicitly set to an empty string is forwarded as an empty string.
        MessageListResponseDto result = await service.GetMessages(sessionId, (request.HasPage ? (global::System.Int32?)request.Page : (global::System.Int32?)null) ?? 1, (request.HasPageSize ? (global::System.Int32?)request.PageSize : (global::System.Int32?)null) ?? 50, request.HasHistoryScope ? request.HistoryScope : null, (request.HasOrder ? request.Order : null) ?? "desc");
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionMessagesResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelSessionResponse> CancelSession(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelSessionRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._messaging.CancelSession(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelSessionResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionProcessingStatusResponse> GetSessionProcessingStatus(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionProcessingStatusRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._messaging.GetProcessingStatus(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionProcessingStatusResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelPendingMessageResponse> CancelPendingMessage(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelPendingMessageRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // queue_index is forwarded exactly as received; this handler applies no range check to it.
        var result = await this._messaging.CancelPendingMessage(ParseGuid(request.SessionId, "session_id"), request.QueueIndex);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelPendingMessageResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelScheduledMessageResponse> CancelScheduledMessage(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelScheduledMessageRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // Arguments are evaluated left to right, so when both ids are malformed the error names
        // session_id, not scheduled_message_id.
        var result = await this._messaging.CancelScheduledMessage(ParseGuid(request.SessionId, "session_id"), ParseGuid(request.ScheduledMessageId, "scheduled_message_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CancelScheduledMessageResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerSessionResponse> SteerSession(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerSessionRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // A missing body throws inside Body before SteerSession is invoked, so the messaging
        // service never sees a null DTO.
        var result = await this._messaging.SteerSession(ParseGuid(request.SessionId, "session_id"), this.Body<SessionSteerRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerSessionResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerQueuedMessageResponse> SteerQueuedMessage(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerQueuedMessageRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // The session id is parsed first, then the body is checked, so a bad id is reported even
        // when the body is also missing.
        var result = await this._messaging.SteerQueuedMessage(ParseGuid(request.SessionId, "session_id"), request.QueueIndex, this.Body<QueuedMessageSteerRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SteerQueuedMessageResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.PostSessionMessageResponse> PostSessionMessage(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.PostSessionMessageRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        // Only a BadHttpRequestException with status 400 is translated, into an RpcException with
        // InvalidArgument and the same message text. Other status codes and other exception types
        // propagate unchanged, including the BusinessException raised by ParseGuid or Body.
        try
        {
            var mapper = this._mapper;
            var result = await this._messaging.PostMessage(ParseGuid(request.SessionId, "session_id"), this.Body<PostMessageRequest>(request.Body));
            return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.PostSessionMessageResponse>(result);
        }
        catch (BadHttpRequestException ex) when (ex.StatusCode == 400)
        {
            throw new RpcException(new Grpc.Core.Status(StatusCode.InvalidArgument, ex.Message));
        }
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetConvertToProposalCalreroSkillPromptResponse> GetConvertToProposalCalreroSkillPrompt(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetConvertToProposalCalreroSkillPromptRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // An unset locale is passed as null instead of the protobuf default string.
        var result = await this._messaging.GetConvertToProposalCalreroSkillPrompt(ParseGuid(request.SessionId, "session_id"), request.HasLocale ? request.Locale : null);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetConvertToProposalCalreroSkillPromptResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SubmitSessionAnnotationsResponse> SubmitSessionAnnotations(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SubmitSessionAnnotationsRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._messaging.SubmitAnnotations(ParseGuid(request.SessionId, "session_id"), this.Body<AnnotationSubmissionDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SubmitSessionAnnotationsResponse>(result);
    }

    /// <summary>
    /// Answers go the way the hub sends them: through the subscription domain service to the
    /// session grain, which resolves the pending question.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionResponse> AnswerSessionQuestion(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // The initializer validates session_id, then message_id, then question_id. The first
        // invalid field is the one reported, and AnswerSessionQuestionAsync is not called. The
        // parsed session Guid goes through SessionId.New to build the model's session id.
        var result = await this._subscriptions.AnswerSessionQuestionAsync(new global::CalsaBex.Models.AnswerSessionQuestionRequest
        {
            SessionId = global::CalsaBex.Models.SessionId.New(ParseGuid(request.SessionId, "session_id")),
            MessageId = ParseGuid(request.MessageId, "message_id"),
            QuestionId = Require(request.QuestionId, "question_id is required."),
            Answers = this.Answers(request.Answers)
        });
        return this._mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionsResponse> AnswerSessionQuestions(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionsRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // ToList runs the per-item mapping eagerly while the request object is being built. Any
        // item with a bad message_id or blank question_id therefore throws before
        // AnswerSessionQuestionsAsync is called, and no answers from the batch are sent. An empty
        // Items list yields an empty list in the request.
        var result = await this._subscriptions.AnswerSessionQuestionsAsync(new global::CalsaBex.Models.AnswerSessionQuestionsRequest
        {
            SessionId = global::CalsaBex.Models.SessionId.New(ParseGuid(request.SessionId, "session_id")),
            Items = request.Items.Select(item => new global::CalsaBex.Models.AnswerSessionQuestionItem
            {
                MessageId = ParseGuid(item.MessageId, "message_id"),
                QuestionId = Require(item.QuestionId, "question_id is required."),
                Answers = this.Answers(item.Answers)
            }).ToList()
        });
        return this._mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.AnswerSessionQuestionsResponse>(result);
    }

    /// <summary>
    /// Converts each protobuf answer into the model answer type through the mapper, keeping the
    /// input order; an empty sequence gives an empty list.
    /// </summary>
    private global::System.Collections.Generic.List<global::CalsaBex.Models.MessageUserQuestionAnswerDto> Answers(global::System.Collections.Generic.IEnumerable<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.MessageUserQuestionAnswerDto> answers)
        => answers.Select(answer => this._mapper.ToDto<global::CalsaBex.Models.MessageUserQuestionAnswerDto>(answer)).ToList();

    /// <summary>
    /// A null body throws the RequestBodyRequired BusinessException at Warning level. The ?? throw
    /// runs before ToDto, so the mapper is never handed null.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body)
    {
        return _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning));
    }

    private static global::System.Guid? ParseOptionalGuid(string value, string field)
        => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);

    /// <summary>
    /// Null, empty and whitespace-only values throw with the caller's message. Any other value is
    /// returned exactly as given, without trimming, so " q1 " stays " q1 ".
    /// </summary>
    private static string Require(string value, string message)
        => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    private static T Check<T>(T value, global::System.Func<T, string> field, string message)
        => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    /// <summary>
    /// Accepts any format Guid.TryParse accepts. A null, empty or malformed value throws a
    /// BusinessException whose message quotes the raw value and the field name. For example, "abc"
    /// for session_id gives "The value 'abc' is not valid for session_id.".
    /// </summary>
    private static global::System.Guid ParseGuid(string value, string field)
    {
        return global::System.Guid.TryParse(value, out var parsed) ? parsed : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning);
    }
}
