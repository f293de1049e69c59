/*
 * Serves the platform v2 GetHeroSystemSettings call, mapping the hero service's settings straight
 * into the v2 response with the token forwarded; unlike the v1 service, it applies no
 * HeroModelGrpcCompatibility step.
 */
using GrpcContracts = global::CalsaBex.HttpApi.GrpcContracts.Platform.V2;
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Web.GrpcServices.Hero;
namespace CalsaBex.Web.GrpcServices.Platform;

public sealed class SystemV2GrpcService(
    IHeroAppService heroes,
    GrpcMessageMapper mapper)
    : GrpcContracts.SystemService.SystemServiceBase
{
    public override async Task<GrpcContracts.GetHeroSystemSettingsResponse>
        GetHeroSystemSettings(GrpcContracts.GetHeroSystemSettingsRequest request, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.GetHeroSystemSettingsResponse>(await heroes.GetHeroSystemSettingsAsync(context.CancellationToken));
}
