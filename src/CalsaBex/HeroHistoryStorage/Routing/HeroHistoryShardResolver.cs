/*
 * Routes hero IDs to ten shards keyed "0" through "9" and lists all of those keys so that startup
 * code can prepare each shard.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace CalsaBex.HeroHistoryStorage.Routing;

public class HeroHistoryShardResolver
{
    private readonly ILogger<HeroHistoryShardResolver> _logger;

    public const int ShardCount = 10;

    public HeroHistoryShardResolver(ILogger<HeroHistoryShardResolver> logger)
    {
        _logger = logger;
    }

    public int ResolveShardIndex(string heroId)
    {
        if (string.IsNullOrWhiteSpace(heroId))
        {
            _logger.LogWarning("Hero history shard resolver received an empty HeroId; routing to shard 0");
            return 0;
        }

        var normalizedId = heroId.Trim();
        var lastChar = normalizedId[^1];

        // Uses the character's UTF-16 code. For "hero-17" the last char '7' is 55, and 55 % 10
        // gives shard 5. "abc" ends in 'c' (99), which gives shard 9.
        return lastChar % ShardCount;
    }

    public string ResolveShardKey(string heroId)
        => ResolveShardIndex(heroId).ToString(CultureInfo.InvariantCulture);

    public IReadOnlyList<string> GetAllShardKeys()
        => Enumerable.Range(0, ShardCount)
            .Select(index => index.ToString(CultureInfo.InvariantCulture))
            .ToArray();
}
