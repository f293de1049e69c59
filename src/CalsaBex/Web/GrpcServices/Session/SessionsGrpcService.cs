/*
 * Exposes session operations over gRPC. Each call turns the protobuf request into arguments for
 * one of four application services, awaits that service, and converts the returned DTO into the
 * matching protobuf response through the shared mapper. Request bodies pass through Body, which
 * rejects a missing body before conversion. Identifier strings go through ParseGuid or
 * ParseOptionalGuid where the service takes a Guid. Input errors are raised as BusinessException
 * carrying a code string rather than as gRPC exceptions.
 */
using Google.Protobuf;
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp;
using CreateChatSessionRequest = CalsaBex.Application.Contracts.Sessions.CreateChatSessionRequest;
using CreateSessionRequest = CalsaBex.Application.Contracts.Sessions.CreateSessionRequest;
using UpdateSessionRequest = CalsaBex.Application.Contracts.Sessions.UpdateSessionRequest;
using SwitchStoppedSessionAgentRequest = CalsaBex.Application.Contracts.Sessions.SwitchStoppedSessionAgentRequest;
using CreateCalreroTaskSessionRequest = CalsaBex.Application.Contracts.Sessions.CreateCalreroTaskSessionRequest;

namespace CalsaBex.Web.GrpcServices.Session;

public sealed class SessionsGrpcService : SessionsService.SessionsServiceBase
{
    /// <summary>
    /// Converts in both directions: protobuf bodies into application DTOs through ToDto, and
    /// service results into protobuf responses through ToResponse.
    /// </summary>
    private readonly GrpcMessageMapper mapper;
    private readonly ISessionCrudAppService crud;
    private readonly ISessionChatAppService chat;
    private readonly ISessionAgentSwitchAppService agentSwitch;
    private readonly ISessionCalreroTaskAppService calreroTask;
    public SessionsGrpcService(GrpcMessageMapper mapper, ISessionCrudAppService crud, ISessionChatAppService chat, ISessionAgentSwitchAppService agentSwitch, ISessionCalreroTaskAppService calreroTask)
    {
        this.mapper = mapper;
        this.crud = crud;
        this.chat = chat;
        this.agentSwitch = agentSwitch;
        this.calreroTask = calreroTask;
    }

    public override async Task<OpenChatSessionResponse> OpenChatSession(OpenChatSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // Only the CalreroTask calls forward ct; the other calls cannot be cancelled by the client.
        return mapper.ToResponse<OpenChatSessionResponse>(await crud.CreateChatSession(Body<CreateChatSessionRequest>(r.Body)));
    }
    public override async Task<OpenSessionResponse> OpenSession(OpenSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // The client origin comes from the X-Calrero-Client header; with no HttpContext the argument
        // is null, and TryParse receives whatever the header holds, including nothing.
        return mapper.ToResponse<OpenSessionResponse>(await crud.CreateSession(Body<CreateSessionRequest>(r.Body), SessionClientOrigin.TryParse(context.GetHttpContext()?.Request.Headers["X-Calrero-Client"].ToArray())));
    }

    public override async Task<GetSessionResponse> GetSession(GetSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<GetSessionResponse>(await crud.GetSession(r.SessionId));
    }
    public override async Task<SaveSessionResponse> SaveSession(SaveSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<SaveSessionResponse>(await crud.UpdateSession(r.SessionId, Body<UpdateSessionRequest>(r.Body)));
    }
    public override async Task<AddSessionUserMetadataResponse> AddSessionUserMetadata(AddSessionUserMetadataRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<AddSessionUserMetadataResponse>(await crud.AddSessionUserMetadata(r.SessionId, r.Entries));
    }
    public override async Task<ListSessionsResponse> ListSessions(ListSessionsRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // The HasX checks turn unset optional fields into null, so an omitted ActiveOnly or
        // IncludeArchived reaches the service as null rather than false. ProjectId is parsed only
        // when it is set and non-blank, and text that is not a Guid is rejected with an
        // InvalidRequest error naming project_id.
        return mapper.ToResponse<ListSessionsResponse>(await crud.GetSessions(GrpcParams.Enum<SessionType>(r.HasType ? r.Type : null), r.HasActiveOnly ? r.ActiveOnly : null, r.HasIncludeArchived ? r.IncludeArchived : null, ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null, "project_id"), GrpcParams.Guids(r.ProjectIds.ToList()), r.UserMetadata));
    }
    public override async Task<DeleteSessionResponse> DeleteSession(DeleteSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // DeleteFiles has no presence check, so an omitted value arrives as false.
        return mapper.ToResponse<DeleteSessionResponse>(await crud.DeleteSession(r.SessionId, r.DeleteFiles));
    }
    /// <summary>
    /// Unlike the other calls that take a session id, this one parses it into a Guid first. A value
    /// such as "abc" fails here with "The value 'abc' is not valid for session_id." before the chat
    /// service is called.
    /// </summary>
    public override async Task<ArchiveChatSessionResponse> ArchiveChatSession(ArchiveChatSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<ArchiveChatSessionResponse>(await chat.ArchiveChatSession(ParseGuid(r.SessionId, "session_id")));
    }
    public override async Task<SwitchStoppedAgentResponse> SwitchStoppedAgent(SwitchStoppedAgentRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<SwitchStoppedAgentResponse>(await agentSwitch.SwitchStoppedAgent(r.SessionId, Body<SwitchStoppedSessionAgentRequest>(r.Body)));
    }
    /// <summary>
    /// Both task entry points convert the body to the same CreateCalreroTaskSessionRequest DTO and
    /// differ only in the service method they call.
    /// </summary>
    public override async Task<StartCalreroTaskSessionResponse> StartCalreroTaskSession(StartCalreroTaskSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<StartCalreroTaskSessionResponse>(await calreroTask.CreateCalreroTask(Body<CreateCalreroTaskSessionRequest>(r.Body), ct));
    }
    public override async Task<StartLegacyCalreroTaskSessionResponse> StartLegacyCalreroTaskSession(StartLegacyCalreroTaskSessionRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        return mapper.ToResponse<StartLegacyCalreroTaskSessionResponse>(await calreroTask.CreateLegacyCalreroTask(Body<CreateCalreroTaskSessionRequest>(r.Body), ct));
    }

    /// <summary>
    /// Converts a request body to the DTO type T. A null body is rejected first with
    /// PCode.Config.RequestBodyRequired, so the mapper never receives null.
    /// </summary>
    private T Body<T>(IMessage? body) => mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    /// <summary>
    /// Null, empty or whitespace-only input counts as absent and yields null; any other text must
    /// parse as a Guid.
    /// </summary>
    private static Guid? ParseOptionalGuid(string? value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    /// <summary>
    /// Returns the value unchanged unless it is null or whitespace, in which case it throws
    /// InvalidRequest with the caller's message.
    /// </summary>
    private static string Require(string? value, string message) => string.IsNullOrWhiteSpace(value) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// Applies the same rule as Require to a string taken from value by the field selector, and
    /// returns value itself when that string is non-blank.
    /// </summary>
    private static T Check<T>(T value, Func<T, string?> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    /// <summary>
    /// On a parse failure the message quotes the raw value and the field name supplied by the
    /// caller.
    /// </summary>
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
