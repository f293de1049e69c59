/*
 * Reads agent templates at three depths: the manifest, one type's index for a locale, and one
 * template's detail by type and file name. Each result comes wrapped in IndexProxyResult.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Web.Controllers;

namespace CalsaBex.Web.Services;

public interface IAgentTemplateAppService
{
    Task<IndexProxyResult<AgentTemplateManifestResponseDto>> GetManifestAsync(CancellationToken cancellationToken);

    Task<IndexProxyResult<AgentTemplateTypeIndexResponseDto>> GetTypeIndexAsync(
        string templateType,
        string locale,
        CancellationToken cancellationToken);

    Task<IndexProxyResult<AgentTemplateDetailResponseDto>> GetTemplateDetailAsync(
        string templateType,
        string templateFileName,
        CancellationToken cancellationToken);
}
