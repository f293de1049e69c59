/*
 * Declares fetching tips for a locale string, with no cancellation token.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ITipsAppService
{
    Task<TipsResponseDto> GetTipsAsync(string locale);
}
