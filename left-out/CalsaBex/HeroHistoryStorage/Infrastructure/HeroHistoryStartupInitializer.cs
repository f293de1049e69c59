/*
 * Prepares hero history storage at startup: it creates the base directory, then walks every shard
 * key from the resolver and opens one connection per shard. Opening a shard makes the connection
 * factory create that shard's database file and schema on first use. Each connection is disposed
 * at the end of its loop pass, after the shard path is logged.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroHistoryStorage.Options;
using CalsaBex.HeroHistoryStorage.Routing;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

public class HeroHistoryStartupInitializer
{
    private readonly ShardedHeroHistoryConnectionFactory _connectionFactory;
    private readonly HeroHistoryShardResolver _shardResolver;
    private readonly ILogger<HeroHistoryStartupInitializer> _logger;

    public HeroHistoryStartupInitializer(
        ShardedHeroHistoryConnectionFactory connectionFactory,
        HeroHistoryShardResolver shardResolver,
        ILogger<HeroHistoryStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _shardResolver = shardResolver;
        _logger = logger;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Runs before any shard is opened so that the configured folder exists.
        _connectionFactory.EnsureBaseDirectory();

        foreach (var shardKey in _shardResolver.GetAllShardKeys())
        {
            await using var connection = await _connectionFactory.OpenConnectionAsync(shardKey, cancellationToken);
            _logger.LogInformation(
                "Hero history shard {ShardKey} is ready at {Path}",
                shardKey,
                _connectionFactory.BuildShardPath(shardKey));
        }
    }
}
