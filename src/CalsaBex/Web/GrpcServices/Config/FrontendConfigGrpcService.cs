/*
 * Exposes the frontend configuration over gRPC with read, update and notification-reset calls.
 * Each call forwards its cancellation token to IFrontendConfigAppService and maps the returned DTO
 * into the matching response.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class FrontendConfigGrpcService(
    IFrontendConfigAppService frontendConfig,
    GrpcMessageMapper mapper) : FrontendConfigService.FrontendConfigServiceBase
{
    public override async Task<GetFrontendConfigResponse> GetFrontendConfig(
        GetFrontendConfigRequest request, ServerCallContext context)
    {
        var result = await frontendConfig.GetAsync(context.CancellationToken);
        return mapper.ToResponse<GetFrontendConfigResponse>(result);
    }

    public override async Task<UpdateFrontendConfigResponse> UpdateFrontendConfig(
        UpdateFrontendConfigRequest request, ServerCallContext context)
    {
        // Update maps its body with ToDtoRejectingUnknownFields, not ToDto. A null body throws
        // PCode.Config.RequestBodyRequired before any mapping or service call happens.
        var input = mapper.ToDtoRejectingUnknownFields<CalsaBex.Application.Contracts.Dto.UpdateFrontendConfigRequestDto>(
            request.Body
            ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));

        var result = await frontendConfig.UpdateAsync(input, context.CancellationToken);
        return mapper.ToResponse<UpdateFrontendConfigResponse>(result);
    }

    public override async Task<ResetNotificationSettingsResponse> ResetNotificationSettings(
        ResetNotificationSettingsRequest request, ServerCallContext context)
    {
        // The reset reads nothing from the request; the response carries whatever the service
        // returns after resetting.
        var result = await frontendConfig.ResetNotificationsAsync(context.CancellationToken);
        return mapper.ToResponse<ResetNotificationSettingsResponse>(result);
    }
}
