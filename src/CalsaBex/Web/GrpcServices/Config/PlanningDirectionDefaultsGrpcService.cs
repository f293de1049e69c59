/*
 * Reads and updates the proposal planning-direction defaults over gRPC. Each app-service call runs
 * through Translate, so the service's two domain exceptions reach the client as config-area
 * business errors. The body null check and the DTO mapping happen before Translate runs, so
 * failures there are not translated.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class PlanningDirectionDefaultsGrpcService(
    IProposalPlanningDirectionDefaultsAppService defaults,
    GrpcMessageMapper mapper) : PlanningDirectionDefaultsService.PlanningDirectionDefaultsServiceBase
{
    public override async Task<GetPlanningDirectionDefaultsResponse> GetPlanningDirectionDefaults(
        GetPlanningDirectionDefaultsRequest request, ServerCallContext context)
    {
        var result = await Translate(() => defaults.GetAsync(context.CancellationToken));
        return mapper.ToResponse<GetPlanningDirectionDefaultsResponse>(result);
    }

    public override async Task<UpdatePlanningDirectionDefaultsResponse> UpdatePlanningDirectionDefaults(
        UpdatePlanningDirectionDefaultsRequest request, ServerCallContext context)
    {
        var input = mapper.ToDto<ProposalPlanningDirectionDefaultsDto>(
            request.Body
            ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
        var result = await Translate(() => defaults.UpdateAsync(input, context.CancellationToken));
        return mapper.ToResponse<UpdatePlanningDirectionDefaultsResponse>(result);
    }

    /// <summary>
    /// Awaits the action and converts only two exception types; any other exception propagates
    /// unchanged. A validation failure becomes PCode.PlanningDirection.Invalid with its error list
    /// attached as "errors" data, and the error table maps it to InvalidArgument. An
    /// invalid-configuration failure becomes PCode.PlanningDirection.InvalidConfiguration with no
    /// extra data, mapped to Internal. Both are logged at Warning level.
    /// </summary>
    private static async Task<T> Translate<T>(Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (ProposalPlanningDirectionDefaultsValidationException ex)
        {
            throw new Volo.Abp.BusinessException(
                    "PCode.PlanningDirection.Invalid",
                    ex.Message,
                    logLevel: Microsoft.Extensions.Logging.LogLevel.Warning)
                .WithData("errors", ex.Errors);
        }
        catch (ProposalPlanningDirectionDefaultsInvalidConfigurationException ex)
        {
            throw new Volo.Abp.BusinessException(
                    "PCode.PlanningDirection.InvalidConfiguration",
                    ex.Message,
                    logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);
        }
    }
}
