/*
 * Routes gRPC requests about a session's proposal lifecycle, its validation checks and a project's
 * OpenSpec changes onto two app services, and maps each result back into its protobuf response.
 * Every handler first turns a text id into a Guid with ParseGuid, may turn the request body into a
 * DTO through the shared GrpcMessageMapper, awaits exactly one service call, then passes the
 * result to mapper.ToResponse for the matching response type. Session handlers read session_id,
 * while the four project handlers read project_id. A malformed id, or a null body where Body<T> is
 * used, throws a BusinessException before any service is reached.
 */
using System.Linq;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Grpc.Core;
using CalsaBex.HttpApi;
using OptimizeProposalRequest = CalsaBex.Application.Contracts.Sessions.OptimizeProposalRequest;
using GenerateProposalRequestDto = CalsaBex.Application.Contracts.Dto.GenerateProposalRequestDto;
using ArchiveSessionRequestDto = CalsaBex.Application.Contracts.Dto.ArchiveSessionRequestDto;
using ExecuteProposalRequestDto = CalsaBex.Application.Contracts.Dto.ExecuteProposalRequestDto;

namespace CalsaBex.Web.GrpcServices.Session;

/// <summary>
/// Adapts gRPC calls onto the proposal and validation app services, for work on one session and on
/// project-wide unlinked change listings.
/// </summary>
public sealed class SessionProposalGrpcService : global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionProposalService.SessionProposalServiceBase
{
    /// <summary>
    /// One mapper serves both directions for every handler: protobuf bodies become DTOs through
    /// ToDto, and service results become responses through ToResponse&lt;T&gt;.
    /// </summary>
    private readonly GrpcMessageMapper _mapper;
    /// <summary>
    /// Backs the optimize, generate, archive, execute and complete calls on a session, plus the
    /// four project-scoped OpenSpec change calls.
    /// </summary>
    private readonly ISessionProposalAppService _proposal;
    /// <summary>
    /// Used only by the three Validate* handlers below.
    /// </summary>
    private readonly ISessionValidationAppService _validation;

    /// <summary>
    /// The three references are set once here, and the class keeps no other state between calls.
    /// </summary>
    public SessionProposalGrpcService(GrpcMessageMapper mapper, ISessionProposalAppService proposal, ISessionValidationAppService validation)
    {
        _mapper = mapper;
        _proposal = proposal;
        _validation = validation;
    }

    /// <summary>
    /// C# evaluates arguments left to right, so an invalid session_id throws before the body is
    /// checked, and a null body then raises RequestBodyRequired before OptimizeProposal runs.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OptimizeSessionProposalResponse> OptimizeSessionProposal(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OptimizeSessionProposalRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // The HTTP trace identifier is passed along when an HttpContext is reachable from the
        // call, and null otherwise.
        var result = await this._proposal.OptimizeProposal(ParseGuid(request.SessionId, "session_id"), this.Body<OptimizeProposalRequest>(request.Body), context.GetHttpContext()?.TraceIdentifier);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OptimizeSessionProposalResponse>(result);
    }

    /// <summary>
    /// The id is parsed before the body is looked at, so a bad session_id fails even when no body
    /// was sent.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GenerateProposalResponse> GenerateProposal(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GenerateProposalRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // The body is optional here, unlike calls that use Body<T>: a missing body reaches the
        // service as a null DTO instead of raising RequestBodyRequired.
        var result = await this._proposal.GenerateProposal(ParseGuid(request.SessionId, "session_id"), request.Body is null ? null : this._mapper.ToDto<GenerateProposalRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GenerateProposalResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ArchiveSessionResponse> ArchiveSession(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ArchiveSessionRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // As in GenerateProposal, a missing body is passed as null rather than rejected.
        var result = await this._proposal.ArchiveSession(ParseGuid(request.SessionId, "session_id"), request.Body is null ? null : this._mapper.ToDto<ArchiveSessionRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ArchiveSessionResponse>(result);
    }

    /// <summary>
    /// A null body here is passed on rather than rejected, so whatever rule applies to an execute
    /// without a body belongs to ExecuteProposal.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ExecuteProposalResponse> ExecuteProposal(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ExecuteProposalRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // As in GenerateProposal, a missing body is passed as null rather than rejected.
        var result = await this._proposal.ExecuteProposal(ParseGuid(request.SessionId, "session_id"), request.Body is null ? null : this._mapper.ToDto<ExecuteProposalRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ExecuteProposalResponse>(result);
    }

    /// <summary>
    /// Only session_id is read from the request, and the service result goes to the mapper
    /// unchanged.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CompleteSessionResponse> CompleteSession(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CompleteSessionRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._proposal.CompleteSession(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CompleteSessionResponse>(result);
    }

    /// <summary>
    /// The three validation calls need only the session id and read no body.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionExecuteResponse> ValidateSessionExecute(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionExecuteRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._validation.ValidateExecute(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionExecuteResponse>(result);
    }

    /// <summary>
    /// Built like ValidateSessionExecute, differing only in the validation method it calls and the
    /// response type it maps to.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionStartResponse> ValidateSessionStart(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionStartRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._validation.ValidateStart(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionStartResponse>(result);
    }

    /// <summary>
    /// A ParseGuid failure here carries the same code and message shape as in the other handlers,
    /// naming session_id.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionArchiveResponse> ValidateSessionArchive(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionArchiveRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        var result = await this._validation.ValidateArchive(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ValidateSessionArchiveResponse>(result);
    }

    /// <summary>
    /// The project-scoped calls parse project_id, not session_id, so a bad value is reported under
    /// the name project_id.
    /// </summary>
    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ListUnlinkedOpenSpecChangesResponse> ListUnlinkedOpenSpecChanges(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ListUnlinkedOpenSpecChangesRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // Unlike the session handlers, the four project handlers never read the call context.
        var mapper = this._mapper;
        var result = await this._proposal.ListUnlinkedOpenSpecChanges(ParseGuid(request.ProjectId, "project_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ListUnlinkedOpenSpecChangesResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CountUnlinkedOpenSpecChangesResponse> CountUnlinkedOpenSpecChanges(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CountUnlinkedOpenSpecChangesRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var mapper = this._mapper;
        // The count comes from its own service call rather than from the list call above, so the
        // two answers are fetched separately.
        var result = await this._proposal.CountUnlinkedOpenSpecChanges(ParseGuid(request.ProjectId, "project_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CountUnlinkedOpenSpecChangesResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetUnlinkedOpenSpecChangeFileResponse> GetUnlinkedOpenSpecChangeFile(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetUnlinkedOpenSpecChangeFileRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // Only project_id goes through ParseGuid; the other two strings are never checked in this
        // class.
        var mapper = this._mapper;
        // The change name and file path go through exactly as sent, so empty strings are not
        // rejected here.
        var result = await this._proposal.GetUnlinkedOpenSpecChangeFile(ParseGuid(request.ProjectId, "project_id"), request.ChangeName, request.FilePath);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetUnlinkedOpenSpecChangeFileResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ImportOpenSpecChangesResponse> ImportOpenSpecChanges(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ImportOpenSpecChangesRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // Each name in the repeated field is copied in order, so duplicates in the request stay in
        // the list the service receives.
        var mapper = this._mapper;
        // The repeated field is copied into a List so the service receives an IReadOnlyList. An
        // empty list is passed on as is.
        var result = await this._proposal.ImportOpenSpecChanges(ParseGuid(request.ProjectId, "project_id"), (global::System.Collections.Generic.IReadOnlyList<global::System.String>)request.ChangeNames.ToList());
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.ImportOpenSpecChangesResponse>(result);
    }

    /// <summary>
    /// Same null-body guard as in the messaging service, with the same error code.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body)
    {
        // An unset message field arrives as null on the generated protobuf class, so the throw
        // expression fires and ToDto is never called; for example, an OptimizeSessionProposal with
        // a valid session_id and no body ends here with RequestBodyRequired at Warning level.
        return _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning));
    }

    private static global::System.Guid? ParseOptionalGuid(string value, string field)
        => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);

    private static string Require(string value, string message)
        => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    private static T Check<T>(T value, global::System.Func<T, string> field, string message)
        => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    /// <summary>
    /// Same parsing rule and error text as in the other session services.
    /// </summary>
    private static global::System.Guid ParseGuid(string value, string field)
    {
        // Tracing two inputs: for "12345", TryParse returns false, the out value is discarded, and
        // the message reads "The value '12345' is not valid for session_id."; for a null string
        // TryParse also returns false and the quoted value is empty, giving "The value '' is not
        // valid for project_id." when called for a project. Hyphenated, braced and unhyphenated
        // 32-digit forms all parse.
        return global::System.Guid.TryParse(value, out var parsed) ? parsed : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning);
    }
}
