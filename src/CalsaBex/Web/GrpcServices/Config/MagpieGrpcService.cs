/*
 * Exposes Magpie configuration, connection tests and per-executor agent information over gRPC,
 * splitting the work across four application services. The settings service reads and saves
 * configuration, the probe runs connection tests, and the status and model-catalog services are
 * keyed by executor id. Saving turns user-facing errors into a business error with the
 * PCode.Grpc.Http400 code. The status and catalog calls run their service first and then pass the
 * result through RequireSupported, so an executor without a Magpie Agent mapping yields a
 * PCode.Grpc.Http404 error instead of a response.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using Volo.Abp;
using SaveMagpieServiceConfigurationDto = CalsaBex.Application.Contracts.Dto.SaveMagpieServiceConfigurationDto;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class MagpieGrpcService : MagpieService.MagpieServiceBase
{
    private readonly MagpieServiceSettingsService _settings;
    private readonly MagpieConnectionProbeService _probe;
    private readonly MagpieAgentStatusService _status;
    private readonly MagpieAgentModelCatalogService _catalogs;
    private readonly GrpcMessageMapper _mapper;

    public MagpieGrpcService(
        MagpieServiceSettingsService settings,
        MagpieConnectionProbeService probe,
        MagpieAgentStatusService status,
        MagpieAgentModelCatalogService catalogs,
        GrpcMessageMapper mapper)
    {
        _settings = settings;
        _probe = probe;
        _status = status;
        _catalogs = catalogs;
        _mapper = mapper;
    }

    public override async Task<GetMagpieConfigurationResponse> GetMagpieConfiguration(GetMagpieConfigurationRequest request, ServerCallContext context)
    {
        var result = await _settings.GetConfigurationAsync(context.CancellationToken);
        return _mapper.ToResponse<GetMagpieConfigurationResponse>(result);
    }

    public override async Task<SaveMagpieConfigurationResponse> SaveMagpieConfiguration(SaveMagpieConfigurationRequest request, ServerCallContext context)
    {
        // Uses the mapper's conversion that rejects unknown fields, unlike the plain ToDto in the
        // other services. A null body fails with the request-body-required error before any
        // conversion happens.
        var body = _mapper.ToDtoRejectingUnknownFields<CalsaBex.Application.Contracts.Dto.SaveMagpieServiceConfigurationDto>(request.Body ??
                                                                                          throw new BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
        try
        {
            var result = await _settings.SaveConfigurationAsync(body, context.CancellationToken);
            return _mapper.ToResponse<SaveMagpieConfigurationResponse>(result);
        }
        catch (UserFriendlyException exception)
        {
            throw new BusinessException("PCode.Grpc.Http400", exception.Message);
        }
    }

    public override async Task<TestMagpieConnectionResponse> TestMagpieConnection(TestMagpieConnectionRequest request, ServerCallContext context)
    {
        var result = await _probe.TestConnectionAsync(context.CancellationToken);
        return _mapper.ToResponse<TestMagpieConnectionResponse>(result);
    }

    public override async Task<GetMagpieStatusResponse> GetMagpieStatus(GetMagpieStatusRequest request, ServerCallContext context)
    {
        var result = await _status.GetStatusAsync(request.ExecutorId, context.CancellationToken);
        RequireSupported(result.Supported, result);
        return _mapper.ToResponse<GetMagpieStatusResponse>(result);
    }

    public override async Task<GetMagpieCatalogResponse> GetMagpieCatalog(GetMagpieCatalogRequest request, ServerCallContext context)
    {
        var result = await _catalogs.GetCatalogAsync(
            request.ExecutorId,
            request.HasSelectedModelId ? request.SelectedModelId : null,
            context.CancellationToken);
        RequireSupported(result.Supported, result);
        return _mapper.ToResponse<GetMagpieCatalogResponse>(result);
    }

    public override async Task<RefreshMagpieCatalogResponse> RefreshMagpieCatalog(RefreshMagpieCatalogRequest request, ServerCallContext context)
    {
        var result = await _catalogs.RefreshAsync(
            request.ExecutorId,
            request.Body != null && request.Body.HasSelectedModelId ? request.Body.SelectedModelId : null,
            context.CancellationToken);
        RequireSupported(result.Supported, result);
        return _mapper.ToResponse<RefreshMagpieCatalogResponse>(result);
    }

    /// <summary>
    /// Attaches the whole service result to the exception under the key "result", so the error
    /// still carries what the service returned.
    /// </summary>
    private static void RequireSupported(bool supported, object result)
    {
        if (!supported)
        {
            throw new BusinessException("PCode.Grpc.Http404", "Executor has no Magpie Agent mapping.")
                .WithData("result", result);
        }
    }
}
