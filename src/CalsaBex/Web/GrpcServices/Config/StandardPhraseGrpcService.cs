/*
 * Reads and updates the standard phrase configuration over gRPC. Each call forwards its
 * cancellation token to IStandardPhraseConfigurationAppService and maps DTOs both ways with
 * GrpcMessageMapper.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class StandardPhraseGrpcService(
    IStandardPhraseConfigurationAppService standardPhrases,
    GrpcMessageMapper mapper) : StandardPhraseService.StandardPhraseServiceBase
{
    public override async Task<GetStandardPhrasesResponse> GetStandardPhrases(
        GetStandardPhrasesRequest request, ServerCallContext context)
    {
        var result = await standardPhrases.GetAsync(context.CancellationToken);
        return mapper.ToResponse<GetStandardPhrasesResponse>(result);
    }

    public override async Task<UpdateStandardPhrasesResponse> UpdateStandardPhrases(
        UpdateStandardPhrasesRequest request, ServerCallContext context)
    {
        // The body is null-checked and mapped outside the try block. A missing body therefore
        // surfaces as PCode.Config.RequestBodyRequired, and a mapping error is never turned into a
        // phrase validation error.
        var input = mapper.ToDto<StandardPhraseConfigurationDto>(
            request.Body
            ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));

        try
        {
            var result = await standardPhrases.UpdateAsync(input, context.CancellationToken);
            return mapper.ToResponse<UpdateStandardPhrasesResponse>(result);
        }
        catch (StandardPhraseValidationException ex)
        {
            // Only StandardPhraseValidationException is converted. It becomes
            // PCode.StandardPhrase.Invalid, which the error table maps to InvalidArgument, is
            // logged at Warning and carries the validation errors under "errors".
            throw new Volo.Abp.BusinessException(
                    "PCode.StandardPhrase.Invalid",
                    ex.Message,
                    logLevel: Microsoft.Extensions.Logging.LogLevel.Warning)
                .WithData("errors", ex.Errors);
        }
    }
}
