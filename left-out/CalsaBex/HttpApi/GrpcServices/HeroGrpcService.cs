/*
 * Serves the hero unlock state over gRPC. The single handler ignores its request, awaits
 * IHeroAppService, and maps the snapshot with HeroGrpcMapper.ToHeroUnlockSnapshotDto. Any failure
 * becomes the exception that HandleAsRpcException returns for the injected mapper.
 */
using System.Security.Claims;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using Grpc.Core;
using CalsaBex.Application.Contracts.IAppServices.Hero;
using CalsaBex.HttpApi.GrpcMappers;
using DrawHeroGachaRequest = CalsaBex.HttpApi.GrpcContracts.Hero.V1.DrawHeroGachaRequest;

namespace CalsaBex.HttpApi.GrpcServices;

public class HeroGrpcService(
    IExceptionToErrorMapper mapper,
    IHeroAppService heroAppService) : HeroService.HeroServiceBase
{
    public override async Task<GetHeroUnlockStateResponse> GetHeroUnlockState(
        GetHeroUnlockState request,
        ServerCallContext context)
    {
        try
        {
            var snapshot = await heroAppService.GetHeroUnlockStateAsync();
            return new GetHeroUnlockStateResponse
            {
                Result = HeroGrpcMapper.ToHeroUnlockSnapshotDto(snapshot)
            };
        }
        catch (Exception ex)
        {
            throw context.HandleAsRpcException(mapper, ex);
        }
    }
}
