/*
 * Exposes the OmniRoute settings operations over gRPC as a thin adapter. Each RPC makes a single
 * call into OmniRouteSettingsService with the call's cancellation token, then maps the returned
 * DTO into its response message through GrpcMessageMapper. No RPC keeps state between calls: the
 * only fields are the injected service and mapper. Only TestOmniRouteConnection and
 * GetOmniRouteStatusSummary read anything from the request.
 */
using CalsaBex.Application.Services;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using TestOmniRouteConnectionDto = CalsaBex.Application.Contracts.Dto.TestOmniRouteConnectionDto;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class OmniRouteGrpcService : OmniRouteService.OmniRouteServiceBase
{
    private readonly OmniRouteSettingsService _omniRoute;
    private readonly GrpcMessageMapper _mapper;

    public OmniRouteGrpcService(OmniRouteSettingsService omniRoute, GrpcMessageMapper mapper)
    {
        _omniRoute = omniRoute;
        _mapper = mapper;
    }

    public override async Task<GetOmniRouteSettingsResponse> GetOmniRouteSettings(
        GetOmniRouteSettingsRequest request,
        ServerCallContext context)
    {
        var response = await _omniRoute.GetSettingsAsync(context.CancellationToken);
        return _mapper.ToResponse<GetOmniRouteSettingsResponse>(response);
    }

    public override async Task<TestOmniRouteConnectionResponse> TestOmniRouteConnection(
        TestOmniRouteConnectionRequest request,
        ServerCallContext context)
    {
        // A missing Body is rejected before the service is reached, with a BusinessException
        // carrying the code PCode.Config.RequestBodyRequired and the Warning log level. Otherwise
        // the body is mapped to the application's connection-test DTO, which the alias above
        // selects over the message type of the same name.
        var response = await _omniRoute.TestConnectionAsync(
            _mapper.ToDto<TestOmniRouteConnectionDto>(request.Body ?? throw new BusinessException(
                "PCode.Config.RequestBodyRequired",
                "Request body is required.",
                null,
                null,
                LogLevel.Warning)),
            context.CancellationToken);
        return _mapper.ToResponse<TestOmniRouteConnectionResponse>(response);
    }

    public override async Task<GetOmniRouteStatusSummaryResponse> GetOmniRouteStatusSummary(
        GetOmniRouteStatusSummaryRequest request,
        ServerCallContext context)
    {
        // ForceRefresh is passed straight through, and its effect is decided inside the settings
        // service.
        var response = await _omniRoute.GetStatusSummaryAsync(request.ForceRefresh, context.CancellationToken);
        return _mapper.ToResponse<GetOmniRouteStatusSummaryResponse>(response);
    }

    public override async Task<ReconnectOmniRouteResponse> ReconnectOmniRoute(
        ReconnectOmniRouteRequest request,
        ServerCallContext context)
    {
        var response = await _omniRoute.ReconnectAsync(context.CancellationToken);
        return _mapper.ToResponse<ReconnectOmniRouteResponse>(response);
    }

    public override async Task<RefreshOmniRouteModelsResponse> RefreshOmniRouteModels(
        RefreshOmniRouteModelsRequest request,
        ServerCallContext context)
    {
        var response = await _omniRoute.RefreshModelCatalogAsync(context.CancellationToken);
        return _mapper.ToResponse<RefreshOmniRouteModelsResponse>(response);
    }
}
