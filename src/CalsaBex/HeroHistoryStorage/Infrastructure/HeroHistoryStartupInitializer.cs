/*
 * Runs the startup sequence for hero history storage. It creates the shard directory, then opens
 * each shard returned by the resolver so that the factory's one-time schema initialization runs
 * and each shard's path is logged. Last, it asks the repository to delete legacy random-event rows
 * from all shards.
 */
using CalsaBex.DomainServices;
using CalsaBex.HeroHistoryStorage.Routing;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

public class HeroHistoryStartupInitializer
{
    private readonly ShardedHeroHistoryConnectionFactory _connectionFactory;
    private readonly IHeroHistoryRepository _heroHistoryRepository;
    private readonly HeroHistoryShardResolver _shardResolver;
    private readonly ILogger<HeroHistoryStartupInitializer> _logger;

    public HeroHistoryStartupInitializer(
        ShardedHeroHistoryConnectionFactory connectionFactory,
        IHeroHistoryRepository heroHistoryRepository,
        HeroHistoryShardResolver shardResolver,
        ILogger<HeroHistoryStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _heroHistoryRepository = heroHistoryRepository;
        _shardResolver = shardResolver;
        _logger = logger;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The directory must exist before SQLite can create the shard files inside it.
        _connectionFactory.EnsureBaseDirectory();

        foreach (var shardKey in _shardResolver.GetAllShardKeys())
        {
            // The connection is opened only to trigger schema initialization for the shard and is
            // disposed at the end of each iteration.
            await using var connection = await _connectionFactory.OpenConnectionAsync(shardKey, cancellationToken);
            _logger.LogInformation(
                "Hero history shard {ShardKey} is ready at {Path}",
                shardKey,
                _connectionFactory.BuildShardPath(shardKey));
        }

        // Runs after every shard is initialized, so the delete query finds the table in each
        // shard.
        var deletedRandomEventRows = await _heroHistoryRepository.PurgeLegacyRandomEventsAsync(cancellationToken);
        if (deletedRandomEventRows > 0)
        {
            _logger.LogInformation(
                "Purged {Count} legacy Hero random-event history rows during startup initialization",
                deletedRandomEventRows);
        }
    }
}
