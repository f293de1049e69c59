/*
 * Declares reading container settings synchronously and fetching tips and promotes for a locale.
 * Only the promotes call accepts a cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ISystemSettingsAppService
{
    ContainerSettingsDto GetContainerSettings();
    Task<TipsResponseDto> GetTipsAsync(string locale);
    Task<PromotesResponseDto> GetPromotesAsync(string locale, CancellationToken cancellationToken = default);
}
