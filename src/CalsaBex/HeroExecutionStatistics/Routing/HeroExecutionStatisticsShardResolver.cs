/*
 * Maps a hero ID to one of ten shards by the character code of its last non-blank character modulo
 * 10. Blank or null IDs go to shard 0.
 */
using CalsaBex.DomainServices;

namespace CalsaBex.HeroExecutionStatistics.Routing;

public class HeroExecutionStatisticsShardResolver : IHeroExecutionStatisticsShardResolver
{
    private const int ShardCount = 10;

    public int ResolveShardIndex(string heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
            return 0;

        var normalizedId = heroId.Trim();
        return normalizedId[^1] % ShardCount;
    }

    public string ResolveShardKey(string heroId)
        => ResolveShardIndex(heroId).ToString();
}
