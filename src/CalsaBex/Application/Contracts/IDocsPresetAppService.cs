/*
 * Fetches the docs preset index, and one provider preset by preset type and file name, each
 * wrapped in a proxy-result envelope.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IDocsPresetAppService
{
    Task<DocsPresetProxyResult<DocsPresetIndexResponseDto>> GetIndexAsync(
        CancellationToken cancellationToken);

    Task<DocsPresetProxyResult<DocsProviderPresetResponseDto>> GetProviderPresetAsync(
        string presetType,
        string providerFileName,
        CancellationToken cancellationToken);
}
