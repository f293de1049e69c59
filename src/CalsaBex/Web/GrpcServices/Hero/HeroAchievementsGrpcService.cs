/*
 * Serves hero achievement and point queries over gRPC. Each method takes the call's cancellation
 * token, awaits the matching IHeroAppService method and turns the returned DTO into the protobuf
 * response with GrpcMessageMapper. Only IngestAchievementEvent reads its request. It converts the
 * Body message to an AchievementEventRequestDto through Body, which rejects a missing body before
 * the app service is reached. The four read methods ignore their request messages entirely.
 */
#pragma warning disable CS1591
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Microsoft.Extensions.Logging;
namespace CalsaBex.Web.GrpcServices.Hero;

public sealed class HeroAchievementsGrpcService:GrpcContracts.HeroAchievementsService.HeroAchievementsServiceBase
{
    /// <summary>
    /// Both dependencies are set once in the constructor and only read afterwards.
    /// </summary>
    private IHeroAppService _hero;
    private GrpcMessageMapper _mapper;
    public HeroAchievementsGrpcService(IHeroAppService hero, GrpcMessageMapper mapper)
    {
        _hero=hero;
        _mapper=mapper;
    }
    public override async Task<GrpcContracts.GetDailyAchievementsResponse> GetDailyAchievements(GrpcContracts.GetDailyAchievementsRequest request, ServerCallContext context)
    {
        // Passing the call's token lets a client cancellation or deadline stop the app-service
        // work instead of letting it run on after the caller is gone.
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetDailyAchievementSnapshotAsync(cancellationToken);
        return _mapper.ToResponse<GrpcContracts.GetDailyAchievementsResponse>(result);
    }
    public override async Task<GrpcContracts.IngestAchievementEventResponse> IngestAchievementEvent(GrpcContracts.IngestAchievementEventRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        // Body is evaluated before the service call, so a request without a body fails with a
        // business error and nothing is ingested.
        var result=await _hero.IngestAchievementEventAsync(Body<AchievementEventRequestDto>(request.Body),cancellationToken);
        return _mapper.ToResponse<GrpcContracts.IngestAchievementEventResponse>(result);
    }
    public override async Task<GrpcContracts.GetGlobalAchievementsResponse> GetGlobalAchievements(GrpcContracts.GetGlobalAchievementsRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetGlobalAchievementSnapshotAsync(cancellationToken);
        return _mapper.ToResponse<GrpcContracts.GetGlobalAchievementsResponse>(result);
    }
    public override async Task<GrpcContracts.GetQuavazoStatusResponse> GetQuavazoStatus(GrpcContracts.GetQuavazoStatusRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetQuavazoStatusAsync(cancellationToken);
        return _mapper.ToResponse<GrpcContracts.GetQuavazoStatusResponse>(result);
    }
    public override async Task<GrpcContracts.GetUserPointsResponse> GetUserPoints(GrpcContracts.GetUserPointsRequest request, ServerCallContext context)
    {
        var cancellationToken=context.CancellationToken;
        var result=await _hero.GetUserPointsSnapshotAsync(cancellationToken);
        return _mapper.ToResponse<GrpcContracts.GetUserPointsResponse>(result);
    }
    /// <summary>
    /// Throws BusinessException "PCode.Config.RequestBodyRequired" when the message is null, and
    /// otherwise lets the mapper convert the protobuf message into the DTO type T.
    /// </summary>
    private T Body<T>(IMessage body)
    {
        return _mapper.ToDto<T>(body??throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required."));
    }
}
