using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;
using CalsaBex.HeroHistoryStorage.Options;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

public class ShardedHeroHistoryConnectionFactory
{
    private readonly HeroHistoryStorageOptions _options;
    private readonly ILogger<ShardedHeroHistoryConnectionFactory> _logger;
    private readonly ShardedHeroHistorySchemaInitializer _schemaInitializer;
    /// <summary>
    /// Keys are connection strings compared without regard to case. Wrapping each task in Lazy
    /// makes sure that only one initialization starts, even if GetOrAdd runs its value factory
    /// twice during a race.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks =
        new(StringComparer.OrdinalIgnoreCase);

    public ShardedHeroHistoryConnectionFactory(
        IOptions<HeroHistoryStorageOptions> options,
        ShardedHeroHistorySchemaInitializer schemaInitializer,
        ILogger<ShardedHeroHistoryConnectionFactory> logger)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
        _logger = logger;
    }

    public async Task<SqliteConnection> OpenConnectionAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        var connectionString = BuildConnectionString(shardKey);
        await EnsureInitializedAsync(connectionString, cancellationToken);

        var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        await _schemaInitializer.ApplyConnectionPragmasAsync(connection, cancellationToken);

        return connection;
    }

    internal async Task<ShardedHeroHistoryDbContext> CreateAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        var connection = await OpenConnectionAsync(shardKey, cancellationToken);
        return new ShardedHeroHistoryDbContext(connection);
    }

    public string BuildConnectionString(string shardKey)
    {
        return $"Data Source={BuildShardPath(shardKey)}";
    }

    public string BuildShardPath(string shardKey)
    {
        // For example, the default directory with shard key "a3" gives
        // "./data/hero-history/a3.db", using the platform's path separator.
        return Path.Combine(_options.DirectoryPath, $"{shardKey}.db");
    }

    public void EnsureBaseDirectory()
    {
        if (Directory.Exists(_options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(_options.DirectoryPath);
        _logger.LogInformation("Created hero history shard directory: {Directory}", _options.DirectoryPath);
    }

    private async Task EnsureInitializedAsync(string connectionString, CancellationToken cancellationToken)
    {
        // The Lazy captures the cancellation token of the first caller. Later callers await that
        // same task, whatever token they pass.
        var lazyTask = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(() => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            await lazyTask.Value;
        }
        catch
        {
            // Removing the cached task lets the next OpenConnectionAsync call start a new
            // initialization instead of rethrowing the stored failure.
            _initializationTasks.TryRemove(connectionString, out _);
            throw;
        }
    }
}
