/*
 * Serves the platform v1 system calls over gRPC. Each call is delegated to the system settings,
 * environment info or hero service, and the result is mapped with GrpcMessageMapper. Hero system
 * settings also pass through HeroModelGrpcCompatibility.Apply, and deployment info is the only
 * call here carrying its own [Authorize].
 */
using GrpcContracts = global::CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using Grpc.Core;
using Microsoft.AspNetCore.Authorization;
using CalsaBex.Application.Contracts;
using CalsaBex.Web.GrpcServices.Hero;
namespace CalsaBex.Web.GrpcServices.Platform;
public sealed class SystemGrpcService(
    ISystemSettingsAppService settings,
    IEnvironmentInfoAppService environmentInfo,
    IHeroAppService heroes,
    GrpcMessageMapper mapper)
    : GrpcContracts.SystemService.SystemServiceBase
{
    public override async Task<GrpcContracts.GetHeroSystemSettingsResponse>
        GetHeroSystemSettings(GrpcContracts.GetHeroSystemSettingsRequest request, ServerCallContext context)
    {
        var v1 = mapper.ToResponse<GrpcContracts.GetHeroSystemSettingsResponse>(
            await heroes.GetHeroSystemSettingsAsync(context.CancellationToken));
        // This compatibility step is what separates the v1 result from the v2 service, which
        // returns the mapped settings as they are.
        HeroModelGrpcCompatibility.Apply(v1.Result);
        return v1;
    }
    /// <summary>
    /// GetContainerSettings is synchronous on the settings service, so the mapped result is wrapped
    /// in a completed task instead of being awaited.
    /// </summary>
    public override Task<GrpcContracts.GetContainerSettingsResponse> GetContainerSettings(
        GrpcContracts.GetContainerSettingsRequest request, ServerCallContext context)
        => Task.FromResult(mapper.ToResponse<GrpcContracts.GetContainerSettingsResponse>(settings.GetContainerSettings()));
    /// <summary>
    /// ASP.NET Core authorization applies this attribute to this method alone; the other calls in
    /// this class carry no attribute of their own.
    /// </summary>
    [Authorize]
    public override async Task<GrpcContracts.GetDeploymentInfoResponse>
        GetDeploymentInfo(GrpcContracts.GetDeploymentInfoRequest request, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.GetDeploymentInfoResponse>(await environmentInfo.GetDeploymentInfoAsync());

    public override async Task<GrpcContracts.GetTipsResponse>
        GetTips(GrpcContracts.GetTipsRequest request, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.GetTipsResponse>(await settings.GetTipsAsync(request.HasLocale ? request.Locale : null));

    public override async Task<GrpcContracts.GetPromotesResponse>
        GetPromotes(GrpcContracts.GetPromotesRequest request, ServerCallContext context)
        => mapper.ToResponse<GrpcContracts.GetPromotesResponse>(await settings.GetPromotesAsync(request.HasLocale ? request.Locale : null, context.CancellationToken));
}
