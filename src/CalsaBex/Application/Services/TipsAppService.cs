using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Serves the tips of a locale from the tips cache grain, which refreshes them from the tips index.
/// </summary>
public sealed class TipsAppService(IGrainFactory grainFactory) : ITipsAppService
{
    public Task<TipsResponseDto> GetTipsAsync(string locale) => grainFactory.GetTipsCacheGrain().GetTipsAsync(locale);
}
