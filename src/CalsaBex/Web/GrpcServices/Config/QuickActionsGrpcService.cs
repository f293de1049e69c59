/*
 * Executes quick-action commands and returns the quick-action configuration over gRPC through
 * IQuickActionAppService.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class QuickActionsGrpcService(
    IQuickActionAppService quickActions,
    GrpcMessageMapper mapper) : QuickActionsService.QuickActionsServiceBase
{
    public override async Task<ExecuteQuickActionResponse> ExecuteQuickAction(
        ExecuteQuickActionRequest request, ServerCallContext context)
    {
        // A missing body raises INVALID_REQUEST here, not PCode.Config.RequestBodyRequired; the
        // error table maps both codes to InvalidArgument.
        if (request.Body is null)
        {
            throw new Volo.Abp.BusinessException("INVALID_REQUEST", "Request body is required");
        }

        var command = mapper.ToDto<QuickActionCommandDto>(request.Body);
        var result = await quickActions.ExecuteAsync(command);

        // Only a failed result that carries ErrorDetails becomes a BusinessException, which uses
        // the command's own error code and attaches the correlation id and exit code as data. A
        // failed result whose ErrorDetails is null falls through and is returned as an ordinary
        // response.
        if (!result.Success && result.ErrorDetails is { } error)
        {
            throw new Volo.Abp.BusinessException(error.Code, error.Message)
                .WithData("correlationId", result.CorrelationId)
                .WithData("exitCode", result.ExitCode)
                .WithNullableData("details", error.Details);
        }

        return mapper.ToResponse<ExecuteQuickActionResponse>(result);
    }

    public override async Task<GetQuickActionConfigsResponse> GetQuickActionConfigs(
        GetQuickActionConfigsRequest request, ServerCallContext context)
    {
        try
        {
            var result = await quickActions.GetConfigsAsync();
            return mapper.ToResponse<GetQuickActionConfigsResponse>(result);
        }
        catch (Exception)
        {
            // Any exception while loading the configs is swallowed, and this fallback is returned
            // instead: no commands, a 30-second default timeout and a 1,048,576-byte (1024 × 1024)
            // output limit.
            return mapper.ToResponse<GetQuickActionConfigsResponse>(new QuickActionsConfigDto
            {
                Commands = [],
                DefaultTimeoutSeconds = 30,
                MaxOutputSizeBytes = 1_048_576,
            });
        }
    }
}
