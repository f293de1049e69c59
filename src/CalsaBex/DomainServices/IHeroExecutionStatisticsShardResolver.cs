/*
 * Maps a hero id to its shard, as a numeric index or a string key.
 */
namespace CalsaBex.DomainServices
{
    public interface IHeroExecutionStatisticsShardResolver
    {
        int ResolveShardIndex(string heroId);

        string ResolveShardKey(string heroId);
    }
}
