using Microsoft.Extensions.Logging;

namespace CalsaBex.HeroExecutionStatistics.Infrastructure;

public class HeroExecutionStatisticsStartupInitializer
{
    /// <summary>
    /// The shard keys "0" through "9" that the shard resolver and the battle report reader use.
    /// </summary>
    private static readonly string[] ShardKeys = Enumerable.Range(0, 10).Select(index => index.ToString()).ToArray();

    private readonly ShardedHeroExecutionStatisticsConnectionFactory _connectionFactory;
    private readonly ILogger<HeroExecutionStatisticsStartupInitializer> _logger;

    public HeroExecutionStatisticsStartupInitializer(
        ShardedHeroExecutionStatisticsConnectionFactory connectionFactory,
        ILogger<HeroExecutionStatisticsStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    /// <summary>
    /// Opens each shard once so that every file and its schema exist before the first request.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        _connectionFactory.EnsureBaseDirectory();

        foreach (var shardKey in ShardKeys)
        {
            await using var connection = await _connectionFactory.OpenConnectionAsync(shardKey, cancellationToken);
            _logger.LogInformation(
                "Hero execution statistics shard {ShardKey} is ready at {Path}",
                shardKey,
                _connectionFactory.BuildShardPath(shardKey));
        }
    }
}
