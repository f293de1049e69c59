/*
 * Exposes the hero achievement gRPC endpoints. Each one forwards the call to
 * IHeroAchievementAppService and wraps the mapped result in the response's Result field. Every
 * handler has the same shape: it awaits the application service, converts the result with
 * HeroGrpcMapper, and on any exception throws whatever context.HandleAsRpcException builds from
 * the injected error mapper. Only IngestAchievementEvent reads its request; the other handlers
 * call service methods that take no arguments.
 */
using System.Security.Claims;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using Grpc.Core;
using CalsaBex.Application.Contracts.IAppServices.Hero;
using CalsaBex.HttpApi.GrpcMappers;
using IExceptionToErrorMapper = CalsaBex.HttpApi.GrpcMappers.IExceptionToErrorMapper;

namespace CalsaBex.HttpApi.GrpcServices;

public class HeroAchievementsGrpcService(
    IExceptionToErrorMapper mapper,
    IHeroAchievementAppService heroAchievementAppService) : HeroAchievementsService.HeroAchievementsServiceBase
{
    public override async Task<GetDailyAchievementsResponse> GetDailyAchievements(GetDailyAchievementsRequest request, ServerCallContext context)
    {
        try
        {
            var result = await heroAchievementAppService.GetDailyAsync();
            return new GetDailyAchievementsResponse { Result = HeroGrpcMapper.ToDailyAchievementSnapshotDto(result) };
        }
        catch (Exception ex)
        {
            // Catches every exception type, including cancellations, and throws the exception that
            // HandleAsRpcException returns for it.
            throw context.HandleAsRpcException(mapper, ex);
        }
    }

    public override async Task<IngestAchievementEventResponse> IngestAchievementEvent(IngestAchievementEventRequest request, ServerCallContext context)
    {
        try
        {
            // A missing Body is rejected with InvalidArgument before any ingestion. This
            // RpcException is thrown inside the try, so it also passes through
            // HandleAsRpcException, and the status the client finally sees depends on that mapper.
            var body = request.Body == null
                            ? throw new RpcException(new Status(StatusCode.InvalidArgument, "Body is required."))
                            : GrpcDtoMapper.FromAchievementEventRequestDto(request.Body);
            // One ingested event returns both the daily and the global snapshot, and the two are
            // mapped together by ToAchievementEventIngestionResult.
            var result = await heroAchievementAppService.IngestEventAsync(body);
            return new IngestAchievementEventResponse { Result = HeroGrpcMapper.ToAchievementEventIngestionResult(result) };
        }
        catch (Exception ex)
        {
            throw context.HandleAsRpcException(mapper, ex);
        }
    }

    public override async Task<GetGlobalAchievementsResponse> GetGlobalAchievements(GetGlobalAchievementsRequest request, ServerCallContext context)
    {
        try
        {
            var result = await heroAchievementAppService.GetGlobalAsync();
            return new GetGlobalAchievementsResponse { Result = HeroGrpcMapper.ToGlobalAchievementSnapshotDto(result) };
        }
        catch (Exception ex)
        {
            throw context.HandleAsRpcException(mapper, ex);
        }
    }

    public override async Task<GetQuavazoStatusResponse> GetQuavazoStatus(GetQuavazoStatusRequest request, ServerCallContext context)
    {
        try
        {
            var result = await heroAchievementAppService.GetQuavazoStatusAsync();
            return new GetQuavazoStatusResponse { Result = HeroGrpcMapper.ToQuavazoStatusDto(result) };
        }
        catch (Exception ex)
        {
            throw context.HandleAsRpcException(mapper, ex);
        }
    }

    public override async Task<GetUserPointsResponse> GetUserPoints(GetUserPointsRequest request, ServerCallContext context)
    {
        try
        {
            var result = await heroAchievementAppService.GetUserPointsAsync();
            return new GetUserPointsResponse { Result = HeroGrpcMapper.ToUserPointsSnapshotDto(result) };
        }
        catch (Exception ex)
        {
            throw context.HandleAsRpcException(mapper, ex);
        }
    }
}
