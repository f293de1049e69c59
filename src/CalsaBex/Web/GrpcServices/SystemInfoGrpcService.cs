/*
 * Serves GetSystemInfo by calling the system-info application service with true and the call's
 * cancellation token, then converting the returned DTO with SystemInfoGrpcMapper; the request
 * message itself is not read.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.HttpApi.GrpcContracts.SystemInfo.V1;
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices;

public sealed class SystemInfoGrpcService : SystemInfoService.SystemInfoServiceBase
{
    private readonly ISystemInfoAppService systemInfoAppService;

    public SystemInfoGrpcService(ISystemInfoAppService systemInfoAppService)
    {
        this.systemInfoAppService = systemInfoAppService;
    }

    public override async Task<GetSystemInfoResponse> GetSystemInfo(GetSystemInfoRequest request, ServerCallContext context)
    {
        var result = await systemInfoAppService.GetSystemInfoAsync(true, context.CancellationToken);
        return SystemInfoGrpcMapper.ToResponse(result);
    }
}
