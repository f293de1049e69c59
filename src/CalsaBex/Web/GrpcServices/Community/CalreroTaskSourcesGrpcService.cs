/*
 * Serves the task-source management calls over gRPC by handing each one to the sources application
 * service and mapping its result into the protobuf response. Calls that carry a payload first turn
 * the request's Body message into an application DTO through the private Body helper, so a missing
 * body fails before the service is reached. Calls that need only a source id, or nothing at all,
 * read the request directly, and every method takes its cancellation token from the gRPC call
 * context.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Community.V1;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Community;

public sealed class CalreroTaskSourcesGrpcService : CalreroTaskSourcesService.CalreroTaskSourcesServiceBase
{
    private readonly ICalreroTaskSourcesAppService _sources;
    private readonly GrpcMessageMapper _mapper;

    public CalreroTaskSourcesGrpcService(ICalreroTaskSourcesAppService sources, GrpcMessageMapper mapper)
    {
        _sources = sources;
        _mapper = mapper;
    }

    public override async Task<ListCalreroTaskSourcesResponse> ListCalreroTaskSources(ListCalreroTaskSourcesRequest r, ServerCallContext context) =>
        _mapper.ToResponse<ListCalreroTaskSourcesResponse>(await _sources.ListAsync(context.CancellationToken));

    public override async Task<AddCalreroTaskSourceResponse> AddCalreroTaskSource(AddCalreroTaskSourceRequest r, ServerCallContext context) =>
        _mapper.ToResponse<AddCalreroTaskSourceResponse>(await _sources.AddAsync(Body<CalsaBex.Application.Contracts.Dto.AddCalreroTaskSourceRequestDto>(r.Body), context.CancellationToken));

    /// <summary>
    /// Combines two inputs: the source id read from the request message itself and the
    /// enabled-state DTO from its body, which must be present or the call fails before the service
    /// runs.
    /// </summary>
    public override async Task<SetCalreroTaskSourceEnabledResponse> SetCalreroTaskSourceEnabled(SetCalreroTaskSourceEnabledRequest r, ServerCallContext context) =>
        _mapper.ToResponse<SetCalreroTaskSourceEnabledResponse>(await _sources.SetEnabledAsync(r.SourceId, Body<CalsaBex.Application.Contracts.Dto.CalreroTaskSourceEnabledRequestDto>(r.Body), context.CancellationToken));

    public override async Task<RemoveCalreroTaskSourceResponse> RemoveCalreroTaskSource(RemoveCalreroTaskSourceRequest r, ServerCallContext context) =>
        _mapper.ToResponse<RemoveCalreroTaskSourceResponse>(await _sources.RemoveAsync(r.SourceId, context.CancellationToken));

    public override async Task<RefreshCalreroTaskSourcesResponse> RefreshCalreroTaskSources(RefreshCalreroTaskSourcesRequest r, ServerCallContext context) =>
        _mapper.ToResponse<RefreshCalreroTaskSourcesResponse>(await _sources.RefreshAsync(context.CancellationToken));

    public override async Task<UpdateCalreroTaskSourceOrderResponse> UpdateCalreroTaskSourceOrder(UpdateCalreroTaskSourceOrderRequest r, ServerCallContext context) =>
        _mapper.ToResponse<UpdateCalreroTaskSourceOrderResponse>(await _sources.UpdateOrderAsync(Body<CalsaBex.Application.Contracts.Dto.CalreroTaskSourceOrderRequestDto>(r.Body), context.CancellationToken));

    /// <summary>
    /// Throws a BusinessException with the PCode.Config.RequestBodyRequired code when the body is
    /// null; otherwise the mapper converts the message to T.
    /// </summary>
    private T Body<T>(Google.Protobuf.IMessage? body) => _mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
}
