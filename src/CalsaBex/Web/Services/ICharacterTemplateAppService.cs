/*
 * Reads the character template manifest and one template's detail by file name; there is no
 * per-type or locale index here.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Web.Controllers;

namespace CalsaBex.Web.Services;

public interface ICharacterTemplateAppService
{
    Task<IndexProxyResult<CharacterTemplateManifestResponseDto>> GetManifestAsync(CancellationToken cancellationToken);

    Task<IndexProxyResult<CharacterTemplateDetailResponseDto>> GetTemplateDetailAsync(
        string templateFileName,
        CancellationToken cancellationToken);
}
