using CalsaBex.Web.Controllers;

namespace CalsaBex.Web.Services;

/// <summary>
/// Character templates from the template index: characters/manifest.json lists them and
/// characters/{file} holds one template.
/// </summary>
public sealed class CharacterTemplateAppService(IndexTemplateProxy proxy) : ICharacterTemplateAppService
{
    private const string ErrorPrefix = "character_template";
    private const string Root = "characters";

    public Task<IndexProxyResult<CharacterTemplateManifestResponseDto>> GetManifestAsync(CancellationToken cancellationToken)
        => proxy.GetJsonAsync<CharacterTemplateManifestResponseDto>(ErrorPrefix, [Root, "manifest.json"], cancellationToken);

    public Task<IndexProxyResult<CharacterTemplateDetailResponseDto>> GetTemplateDetailAsync(
        string templateFileName,
        CancellationToken cancellationToken)
        => proxy.GetJsonAsync<CharacterTemplateDetailResponseDto>(ErrorPrefix, [Root, templateFileName], cancellationToken);
}
