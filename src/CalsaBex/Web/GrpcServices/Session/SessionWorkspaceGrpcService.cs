/*
 * Exposes session workspace and code-server operations over gRPC, forwarding each call either to
 * the workspace application service or to the VS Code server application service. Handlers parse
 * the session id with ParseGuid and turn optional fields or the protobuf body into arguments. They
 * then await the service and map its result into the typed response through the shared
 * GrpcMessageMapper. OpenSessionLocalPath is the exception: it returns a freshly built empty
 * response without using the mapper. Invalid session ids and missing bodies fail with a
 * BusinessException before any service call.
 */
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Grpc.Core;
using CalsaBex.HttpApi;
using CorrectProposalNameRequestDto = CalsaBex.Application.Contracts.Dto.CorrectProposalNameRequestDto;

namespace CalsaBex.Web.GrpcServices.Session;

public sealed class SessionWorkspaceGrpcService : global::CalsaBex.HttpApi.GrpcContracts.Session.V1.SessionWorkspaceService.SessionWorkspaceServiceBase
{
    private readonly GrpcMessageMapper _mapper;
    private readonly ISessionWorkspaceAppService _workspace;
    /// <summary>
    /// Serves the two handlers that open a session in the code server or on a local path; the other
    /// three handlers go to _workspace.
    /// </summary>
    private readonly ISessionVsCodeServerAppService _vsCodeServer;

    public SessionWorkspaceGrpcService(GrpcMessageMapper mapper, ISessionWorkspaceAppService workspace, ISessionVsCodeServerAppService vsCodeServer)
    {
        _mapper = mapper;
        _workspace = workspace;
        _vsCodeServer = vsCodeServer;
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionInCodeServerResponse> OpenSessionInCodeServer(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionInCodeServerRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // Each of target, path and current_interface_language becomes null when its optional field
        // is unset. The service therefore receives null rather than the protobuf default empty
        // string.
        var result = await this._vsCodeServer.OpenInCodeServer(ParseGuid(request.SessionId, "session_id"), request.HasTarget ? request.Target : null, request.HasPath ? request.Path : null, request.HasCurrentInterfaceLanguage ? request.CurrentInterfaceLanguage : null);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionInCodeServerResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionLocalPathResponse> OpenSessionLocalPath(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionLocalPathRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // Path and Mode are forwarded without presence checks or validation, and the last argument
        // is the constant true.
        await this._vsCodeServer.OpenLocalPathOnHost(ParseGuid(request.SessionId, "session_id"), request.Path, request.Mode, true);
        // The reply carries no data; success is signalled only by the call completing without an
        // exception.
        return new global::CalsaBex.HttpApi.GrpcContracts.Session.V1.OpenSessionLocalPathResponse();
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionOpenSpecFileResponse> GetSessionOpenSpecFile(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionOpenSpecFileRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // The relative path is forwarded as received; this handler does not validate or normalise
        // it.
        var result = await this._workspace.GetOpenSpecFile(ParseGuid(request.SessionId, "session_id"), request.RelativePath);
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.GetSessionOpenSpecFileResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.UpdateCessionIdResponse> UpdateCessionId(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.UpdateCessionIdRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // Only the session id is taken from the request; no other field is read.
        var result = await this._workspace.UpdateCessionId(ParseGuid(request.SessionId, "session_id"));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.UpdateCessionIdResponse>(result);
    }

    public override async global::System.Threading.Tasks.Task<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CorrectProposalNameResponse> CorrectProposalName(global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CorrectProposalNameRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var cancellationToken = context.CancellationToken;
        var mapper = this._mapper;
        // The session id is parsed before the body is checked, so a malformed id is reported even
        // when the body is also missing.
        var result = await this._workspace.CorrectProposalName(ParseGuid(request.SessionId, "session_id"), this.Body<CorrectProposalNameRequestDto>(request.Body));
        return mapper.ToResponse<global::CalsaBex.HttpApi.GrpcContracts.Session.V1.CorrectProposalNameResponse>(result);
    }

    private T Body<T>(global::Google.Protobuf.IMessage body)
    {
        // A null body throws the RequestBodyRequired BusinessException at Warning level. The ??
        // throw runs before ToDto, so the mapper is never handed null.
        return _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning));
    }

    private static global::System.Guid? ParseOptionalGuid(string value, string field)
        => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);

    private static string Require(string value, string message)
        => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    private static T Check<T>(T value, global::System.Func<T, string> field, string message)
        => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message, null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning) : value;

    private static global::System.Guid ParseGuid(string value, string field)
    {
        // Accepts any format Guid.TryParse accepts. A null, empty or malformed value throws a
        // BusinessException that quotes the raw value and the field name. For example, "x1" for
        // session_id gives "The value 'x1' is not valid for session_id.".
        return global::System.Guid.TryParse(value, out var parsed) ? parsed : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.", null, null, global::Microsoft.Extensions.Logging.LogLevel.Warning);
    }
}
