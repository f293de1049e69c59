/*
 * Declares a string-keyed Orleans grain contract that applies hero game rewards and exposes an
 * explicit flush call.
 */
using Orleans;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.IHeroGameGrain")]
    public interface IHeroGameGrain : IGrainWithStringKey
    {
        [Alias("ApplyRewardAsync")]
        Task<HeroGameRewardResult> ApplyRewardAsync(
            HeroGameRewardRequest request);

        [Alias("FlushAsync")]
        Task FlushAsync();
    }
}
