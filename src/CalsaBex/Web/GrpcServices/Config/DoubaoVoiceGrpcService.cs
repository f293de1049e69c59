/*
 * Runs a voice connection test over gRPC. The request body is mapped to ClientConfigDto and passed
 * to the connection-test service, and the service's Success and Message are copied by hand into
 * the response, so the test outcome travels in the response body rather than as a gRPC status.
 */
using Grpc.Core;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;
using CalsaBex.Web.Services;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class DoubaoVoiceGrpcService(
    IDoubaoConnectionTestAppService connectionTest,
    GrpcMessageMapper mapper) : DoubaoVoiceService.DoubaoVoiceServiceBase
{
    public override async Task<TestDoubaoConnectionResponse> TestDoubaoConnection(
        TestDoubaoConnectionRequest request, ServerCallContext context)
    {
        // A missing body throws PCode.Config.RequestBodyRequired, which the config error table
        // maps to InvalidArgument.
        var input = mapper.ToDto<ClientConfigDto>(request.Body
            ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
        var result = await connectionTest.TestAsync(input);
        return new TestDoubaoConnectionResponse
        {
            Result = new CalsaBex.HttpApi.GrpcContracts.Config.V1.DoubaoConnectionTestResult
            {
                Success = result.Success,
                Message = result.Message,
            },
        };
    }
}
