/*
 * Wraps the Steam application service for gRPC. Every call runs inside HandleAsync, which converts
 * the service's SteamWebApiException into a BusinessException carrying the same error code and
 * message while letting other exceptions through. Sync and UpdateConfig first check the body with
 * RequireBody, then map it to the application DTO, call the service with the call's cancellation
 * token, and map the result back.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;

namespace CalsaBex.Web.GrpcServices.Platform;

/// <summary>
/// gRPC adapter for Steam configuration, synchronization, and achievement queries.
/// </summary>
public sealed class SteamGrpcService(ISteamAppService steam, GrpcMessageMapper mapper) : SteamService.SteamServiceBase
{
    public override Task<ListAchievementsResponse> ListAchievements(
        ListAchievementsRequest request,
        ServerCallContext context)
    {
        return HandleAsync(async () =>
        {
            var result = await steam.ListAchievementsAsync(context.CancellationToken);
            return mapper.ToResponse<ListAchievementsResponse>(result);
        });
    }

    public override Task<SyncResponse> Sync(
        SyncRequest request,
        ServerCallContext context)
    {
        return HandleAsync(async () =>
        {
            // RequireBody runs inside the handler lambda, so its BusinessException is thrown
            // within the try; because it is not a SteamWebApiException, it passes through
            // unchanged.
            var dto = mapper.ToDto<CalsaBex.Application.Contracts.Dto.SteamSyncRequestDto>(RequireBody(request.Body));
            var result = await steam.SyncAsync(dto, context.CancellationToken);
            return mapper.ToResponse<SyncResponse>(result);
        });
    }

    public override Task<UpdateConfigResponse> UpdateConfig(
        UpdateConfigRequest request,
        ServerCallContext context)
    {
        return HandleAsync(async () =>
        {
            var dto = mapper.ToDto<CalsaBex.Application.Contracts.Dto.UpdateSteamConfigRequestDto>(RequireBody(request.Body));
            var result = await steam.UpdateConfigAsync(dto, context.CancellationToken);
            return mapper.ToResponse<UpdateConfigResponse>(result);
        });
    }

    /// <summary>
    /// The missing-body error carries the CalsaBex.Steam.Validation code, unlike the uncoded errors
    /// of the other services.
    /// </summary>
    private static T RequireBody<T>(T? body) where T : class
    {
        return body
               ?? throw new Volo.Abp.BusinessException(
                   code: "CalsaBex.Steam.Validation",
                   message: "Request body is required.");
    }

    /// <summary>
    /// The action is awaited inside the try so that faults from the asynchronous service call are
    /// caught here, with ErrorCode becoming the BusinessException code.
    /// </summary>
    private static async Task<T> HandleAsync<T>(Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (CalsaBex.Application.SteamWebApiException ex)
        {
            throw new Volo.Abp.BusinessException(ex.ErrorCode, ex.Message);
        }
    }
}
