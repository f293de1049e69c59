/*
 * Prepares historical timeline storage at startup by creating only the base directory. No shard
 * database is opened here, so each shard file and its schema are created later, the first time the
 * connection factory opens that shard.
 */
using Microsoft.Extensions.Logging;

namespace CalsaBex.HistoricalTimeline.Infrastructure;

public sealed class HistoricalTimelineStartupInitializer
{
    private readonly ShardedHistoricalTimelineConnectionFactory _connectionFactory;
    private readonly ILogger<HistoricalTimelineStartupInitializer> _logger;

    public HistoricalTimelineStartupInitializer(
        ShardedHistoricalTimelineConnectionFactory connectionFactory,
        ILogger<HistoricalTimelineStartupInitializer> logger)
    {
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        _connectionFactory.EnsureBaseDirectory();
        _logger.LogInformation("Historical timeline shard storage base directory is ready");
        return Task.CompletedTask;
    }
}
