/*
 * Serves preset task catalog, requirement-check and schema lookups over gRPC through the preset
 * task application service. The three lookup calls pass on the caller's accept-language headers,
 * combined by GrpcAcceptLanguage. The requirement check instead needs a request body, which the
 * Body helper either converts to a DTO or rejects when it is absent.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class PresetTasksGrpcService : PresetTasksService.PresetTasksServiceBase
{
    private readonly IPresetTaskAppService _presetTasks;
    private readonly GrpcMessageMapper _mapper;

    public PresetTasksGrpcService(IPresetTaskAppService presetTasks, GrpcMessageMapper mapper)
    {
        _presetTasks = presetTasks;
        _mapper = mapper;
    }

    public override async Task<GetPresetTaskCatalogResponse> GetPresetTaskCatalog(GetPresetTaskCatalogRequest r, ServerCallContext context) =>
        _mapper.ToResponse<GetPresetTaskCatalogResponse>(await _presetTasks.GetCatalogAsync(GrpcAcceptLanguage.Of(context), context.CancellationToken));

    /// <summary>
    /// If the client omitted the body, this fails with the request-body-required business error
    /// before the service runs.
    /// </summary>
    public override async Task<CheckPresetTaskRequirementsResponse> CheckPresetTaskRequirements(CheckPresetTaskRequirementsRequest r, ServerCallContext context) =>
        _mapper.ToResponse<CheckPresetTaskRequirementsResponse>(await _presetTasks.CheckRequirementsAsync(Body<CalsaBex.Application.Contracts.Dto.PresetTaskRequirementCheckRequestDto>(r.Body), context.CancellationToken));

    public override async Task<ListPresetTaskSchemasResponse> ListPresetTaskSchemas(ListPresetTaskSchemasRequest r, ServerCallContext context) =>
        _mapper.ToResponse<ListPresetTaskSchemasResponse>(await _presetTasks.ListSchemasAsync(GrpcAcceptLanguage.Of(context), context.CancellationToken));

    /// <summary>
    /// The language is null when no accept-language header was sent, and the service receives that
    /// null as it is.
    /// </summary>
    public override async Task<GetPresetTaskSchemaResponse> GetPresetTaskSchema(GetPresetTaskSchemaRequest r, ServerCallContext context) =>
        _mapper.ToResponse<GetPresetTaskSchemaResponse>(await _presetTasks.GetSchemaAsync(r.PresetTaskId, GrpcAcceptLanguage.Of(context), context.CancellationToken));
    private T Body<T>(Google.Protobuf.IMessage? body) => _mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
}
