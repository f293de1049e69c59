using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroExecutionStatistics.Options;

namespace CalsaBex.HeroExecutionStatistics.Infrastructure;

public class ShardedHeroExecutionStatisticsConnectionFactory
{
    private readonly HeroExecutionStatisticsOptions _options;
    private readonly ShardedHeroExecutionStatisticsSchemaInitializer _schemaInitializer;
    private readonly ILogger<ShardedHeroExecutionStatisticsConnectionFactory> _logger;
    /// <summary>
    /// One schema-setup task per connection string, so concurrent first opens of a shard set it up
    /// only once.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks = new(StringComparer.OrdinalIgnoreCase);

    public ShardedHeroExecutionStatisticsConnectionFactory(
        IOptions<HeroExecutionStatisticsOptions> options,
        ShardedHeroExecutionStatisticsSchemaInitializer schemaInitializer,
        ILogger<ShardedHeroExecutionStatisticsConnectionFactory> logger)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
        _logger = logger;
    }

    public async Task<SqliteConnection> OpenConnectionAsync(string shardKey, CancellationToken cancellationToken = default)
    {
        var connectionString = BuildConnectionString(shardKey);
        // Setup is awaited before this connection opens, so the table and indexes exist by the
        // time the caller queries.
        await EnsureInitializedAsync(connectionString, cancellationToken);

        var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        // Settings such as busy_timeout last only for one connection, so they are applied on every
        // open and not just during setup.
        await _schemaInitializer.ApplyConnectionPragmasAsync(connection, cancellationToken);
        return connection;
    }

    internal async Task<ShardedHeroExecutionStatisticsDbContext> CreateAsync(string shardKey, CancellationToken cancellationToken = default)
    {
        var connection = await OpenConnectionAsync(shardKey, cancellationToken);
        return new ShardedHeroExecutionStatisticsDbContext(connection);
    }

    public string BuildConnectionString(string shardKey)
        => $"Data Source={BuildShardPath(shardKey)}";

    /// <summary>
    /// Example: with the default directory, key "3" gives
    /// ./saves/save0/data/hero-execution-statistics/3.db. The key is inserted as given, so it has
    /// to be usable as a file name.
    /// </summary>
    public string BuildShardPath(string shardKey)
        => Path.Combine(_options.DirectoryPath, $"{shardKey}.db");

    public void EnsureBaseDirectory()
    {
        // Returns early when the directory exists, so the log line appears only when the directory
        // is actually created.
        if (Directory.Exists(_options.DirectoryPath))
            return;

        Directory.CreateDirectory(_options.DirectoryPath);
        _logger.LogInformation("Created hero execution statistics shard directory: {Directory}", _options.DirectoryPath);
    }

    private async Task EnsureInitializedAsync(string connectionString, CancellationToken cancellationToken)
    {
        // Under a race GetOrAdd may build more than one Lazy, but only one is stored, and its
        // Value starts the setup once. The cancellation token captured is the first caller's, so
        // cancelling that caller fails the shared task for everyone awaiting it.
        var task = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(() => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            // Once setup has succeeded, later opens await a finished task and continue at once.
            await task.Value;
        }
        catch
        {
            // A failed setup is removed so the next open tries it again.
            _initializationTasks.TryRemove(connectionString, out _);
            // A bare rethrow keeps the original exception and stack trace for the caller.
            throw;
        }
    }
}
