/*
 * Serves the server's current time over gRPC by reading it from the server-time application
 * service and converting it with the shared message mapper.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Platform.V1;

namespace CalsaBex.Web.GrpcServices.Platform;

public sealed class TimeGrpcService : GrpcContracts.TimeService.TimeServiceBase
{
    private readonly IServerTimeAppService _serverTime;
    private readonly GrpcMessageMapper _mapper;

    public TimeGrpcService(IServerTimeAppService serverTime, GrpcMessageMapper mapper)
    {
        _serverTime = serverTime;
        _mapper = mapper;
    }

    public override Task<GrpcContracts.GetServerTimeResponse> GetServerTime(
        GrpcContracts.GetServerTimeRequest request,
        ServerCallContext context)
    {
        // The app service call is synchronous, so its result is wrapped in an already completed
        // task; no field of the request is read.
        return Task.FromResult(_mapper.ToResponse<GrpcContracts.GetServerTimeResponse>(_serverTime.GetServerTime()));
    }
}
