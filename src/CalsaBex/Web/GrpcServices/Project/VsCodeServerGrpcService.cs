/*
 * Serves VS Code server settings and instance management over gRPC. Settings reads and updates go
 * to VsCodeServerSettingsService, and instance listing and shutdown go to
 * IVsCodeServerInstanceAppService. Each call runs inside ProjectGrpcFailures.RunAsync with the
 * call's cancellation token. Results are mapped into proto responses through GrpcMessageMapper,
 * except shutdown, which returns an empty response.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Project.V1;
using Grpc.Core;
using Google.Protobuf;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class VsCodeServerGrpcService : VsCodeServerService.VsCodeServerServiceBase
{
    private readonly CalsaBex.Application.Services.VsCodeServerSettingsService _settings;
    private readonly CalsaBex.Application.Services.IVsCodeServerInstanceAppService _instances;
    private readonly GrpcMessageMapper _mapper;
    public VsCodeServerGrpcService(CalsaBex.Application.Services.VsCodeServerSettingsService settings, CalsaBex.Application.Services.IVsCodeServerInstanceAppService instances, GrpcMessageMapper mapper) { _settings = settings; _instances = instances; _mapper = mapper; }
    public override async Task<GetVsCodeServerSettingsResponse> GetVsCodeServerSettings(GetVsCodeServerSettingsRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        var data = await ProjectGrpcFailures.RunAsync(() => _settings.GetSettingsAsync(ct));
        return _mapper.ToResponse<GetVsCodeServerSettingsResponse>(data);
    }
    public override async Task<UpdateVsCodeServerSettingsResponse> UpdateVsCodeServerSettings(UpdateVsCodeServerSettingsRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // The body is mapped to UpdateVsCodeServerSettingsDto inside the lambda, so a null body
        // fails with PCode.Config.RequestBodyRequired before any update is attempted.
        var data = await ProjectGrpcFailures.RunAsync(() => _settings.UpdateSettingsAsync(Body<UpdateVsCodeServerSettingsDto>(r.Body), ct));
        return _mapper.ToResponse<UpdateVsCodeServerSettingsResponse>(data);
    }
    public override async Task<ListVsCodeServerInstancesResponse> ListVsCodeServerInstances(ListVsCodeServerInstancesRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        var data = await ProjectGrpcFailures.RunAsync(() => _instances.ListAsync(ct));
        return _mapper.ToResponse<ListVsCodeServerInstancesResponse>(data);
    }
    public override async Task<ShutdownVsCodeServerInstanceResponse> ShutdownVsCodeServerInstance(ShutdownVsCodeServerInstanceRequest r, ServerCallContext context)
    {
        var ct = context.CancellationToken;
        // RunAsync needs a Task<T>, so the lambda returns a throwaway true to send ShutdownAsync
        // through the same error translation. The instance id is forwarded exactly as received.
        await ProjectGrpcFailures.RunAsync(async () => { await _instances.ShutdownAsync(r.InstanceId, ct); return true; });
        // A successful shutdown reports nothing beyond the empty message; failures surface only as
        // exceptions.
        return new ShutdownVsCodeServerInstanceResponse();
    }
    /// <summary>
    /// These helpers raise BusinessException: PCode.Config.RequestBodyRequired for a null body, and
    /// PCode.Grpc.InvalidRequest for blank required values or unparseable Guids. ParseOptionalGuid
    /// turns blank input into null instead of failing.
    /// </summary>
    private T Body<T>(global::Google.Protobuf.IMessage body) => _mapper.ToDto<T>(body ?? throw new global::Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    private static Guid? ParseOptionalGuid(string value, string field) => string.IsNullOrWhiteSpace(value) ? null : ParseGuid(value, field);
    private static string Require(string value, string message) => string.IsNullOrWhiteSpace(value) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value)) ? throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message) : value;
    private static Guid ParseGuid(string value, string field) => Guid.TryParse(value, out var id) ? id : throw new global::Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
