/*
 * Serves agent and character templates over gRPC through two separate app services. Agent
 * templates have a manifest, a per-type index and per-file detail; character templates have only a
 * manifest and per-file detail. Each service result wraps its data in Payload, and only Payload is
 * mapped into the response, so anything else on the result is dropped here.
 */
using Grpc.Core;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.Web.Services;

namespace CalsaBex.Web.GrpcServices.Config;

public sealed class TemplatesGrpcService(
    IAgentTemplateAppService agentTemplates,
    ICharacterTemplateAppService characterTemplates,
    GrpcMessageMapper mapper) : TemplatesService.TemplatesServiceBase
{
    public override async Task<GetAgentTemplateManifestResponse> GetAgentTemplateManifest(
        GetAgentTemplateManifestRequest request, ServerCallContext context)
    {
        var result = await agentTemplates.GetManifestAsync(context.CancellationToken);
        return mapper.ToResponse<GetAgentTemplateManifestResponse>(result.Payload);
    }

    public override async Task<GetAgentTemplateTypeIndexResponse> GetAgentTemplateTypeIndex(
        GetAgentTemplateTypeIndexRequest request, ServerCallContext context)
    {
        // Locale is a presence-tracked field. When the client leaves it unset, the service
        // receives null, which is distinct from any locale value the client actually sends.
        // TemplateType is passed exactly as received.
        var result = await agentTemplates.GetTypeIndexAsync(
            request.TemplateType,
            request.HasLocale ? request.Locale : null,
            context.CancellationToken);
        return mapper.ToResponse<GetAgentTemplateTypeIndexResponse>(result.Payload);
    }

    public override async Task<GetAgentTemplateDetailResponse> GetAgentTemplateDetail(
        GetAgentTemplateDetailRequest request, ServerCallContext context)
    {
        // The template type and file name go to the service unchecked, so any path or name
        // validation is left to IAgentTemplateAppService.
        var result = await agentTemplates.GetTemplateDetailAsync(
            request.TemplateType,
            request.TemplateFileName,
            context.CancellationToken);
        return mapper.ToResponse<GetAgentTemplateDetailResponse>(result.Payload);
    }

    public override async Task<GetCharacterTemplateManifestResponse> GetCharacterTemplateManifest(
        GetCharacterTemplateManifestRequest request, ServerCallContext context)
    {
        var result = await characterTemplates.GetManifestAsync(context.CancellationToken);
        return mapper.ToResponse<GetCharacterTemplateManifestResponse>(result.Payload);
    }

    public override async Task<GetCharacterTemplateDetailResponse> GetCharacterTemplateDetail(
        GetCharacterTemplateDetailRequest request, ServerCallContext context)
    {
        var result = await characterTemplates.GetTemplateDetailAsync(request.TemplateFileName, context.CancellationToken);
        return mapper.ToResponse<GetCharacterTemplateDetailResponse>(result.Payload);
    }
}
