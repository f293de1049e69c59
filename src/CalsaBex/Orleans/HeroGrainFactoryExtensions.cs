namespace CalsaBex.Orleans;

/// <summary>
/// Grain lookups for the hero progression, history and play grains.
/// </summary>
public static class HeroGrainFactoryExtensions
{
    public const string HeroProgressionGrainKey = "hero-progression";

    public const string HeroHistoryGrainKey = "hero-history";

    /// <summary>
    /// One progression grain holds the experience of every hero, so all callers share one key.
    /// </summary>
    public static IHeroProgressionGrain GetHeroProgressionGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<IHeroProgressionGrain>(HeroProgressionGrainKey);

    /// <summary>
    /// One history grain batches the history records of every hero.
    /// </summary>
    public static IHeroHistoryGrain GetHeroHistoryGrain(this IGrainFactory grainFactory) =>
        grainFactory.GetGrain<IHeroHistoryGrain>(HeroHistoryGrainKey);

    /// <summary>
    /// Each hero plays in its own grain, keyed by the hero id.
    /// </summary>
    public static IHeroGamePlayGrain GetHeroGamePlayGrain(this IGrainFactory grainFactory, string heroId) =>
        grainFactory.GetGrain<IHeroGamePlayGrain>(heroId);
}
