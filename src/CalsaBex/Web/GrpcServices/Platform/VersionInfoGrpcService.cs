/*
 * Returns version information over gRPC by awaiting the version info app service and converting
 * its DTO with the shared message mapper; the request's fields are not read.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Platform.V1;

namespace CalsaBex.Web.GrpcServices.Platform;

public sealed class VersionInfoGrpcService : GrpcContracts.VersionInfoService.VersionInfoServiceBase
{
    private readonly IVersionInfoAppService _versionInfo;
    private readonly GrpcMessageMapper _mapper;

    public VersionInfoGrpcService(IVersionInfoAppService versionInfo, GrpcMessageMapper mapper)
    {
        _versionInfo = versionInfo;
        _mapper = mapper;
    }

    public override async Task<GrpcContracts.GetVersionInfoResponse> GetVersionInfo(
        GrpcContracts.GetVersionInfoRequest request,
        ServerCallContext context)
    {
        // Any exception from the app service propagates unchanged to the gRPC pipeline.
        var dto = await _versionInfo.GetVersionInfoAsync();
        return _mapper.ToResponse<GrpcContracts.GetVersionInfoResponse>(dto);
    }
}
