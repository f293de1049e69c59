using CalsaBex.Web.Controllers;

namespace CalsaBex.Web.Services;

/// <summary>
/// Agent templates from the template index: agents/manifest.json lists the types,
/// agents/{type}/index.json lists a type's templates (filtered to the reader's languages), and
/// agents/{type}/{file} holds one template.
/// </summary>
public sealed class AgentTemplateAppService(IndexTemplateProxy proxy) : IAgentTemplateAppService
{
    private const string ErrorPrefix = "agent_template";
    private const string Root = "agents";

    public Task<IndexProxyResult<AgentTemplateManifestResponseDto>> GetManifestAsync(CancellationToken cancellationToken)
        => proxy.GetJsonAsync<AgentTemplateManifestResponseDto>(ErrorPrefix, [Root, "manifest.json"], cancellationToken);

    public async Task<IndexProxyResult<AgentTemplateTypeIndexResponseDto>> GetTypeIndexAsync(
        string templateType,
        string locale,
        CancellationToken cancellationToken)
    {
        var index = await proxy.GetJsonAsync<AgentTemplateTypeIndexResponseDto>(ErrorPrefix, [Root, templateType, "index.json"], cancellationToken);
        return new IndexProxyResult<AgentTemplateTypeIndexResponseDto>(AgentTemplateLanguageFilter.Apply(index.Payload, locale));
    }

    public Task<IndexProxyResult<AgentTemplateDetailResponseDto>> GetTemplateDetailAsync(
        string templateType,
        string templateFileName,
        CancellationToken cancellationToken)
        => proxy.GetJsonAsync<AgentTemplateDetailResponseDto>(ErrorPrefix, [Root, templateType, templateFileName], cancellationToken);
}
