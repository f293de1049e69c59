using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroHistoryStorage.Options;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

public class ShardedHeroHistoryConnectionFactory
{
    /// <summary>
    /// Keys are compared ignoring case. The Lazy wrapper means only the entry that GetOrAdd
    /// actually stores ever starts a schema run, even when two threads race and both build one.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks = new(StringComparer.OrdinalIgnoreCase);
    private readonly HeroHistoryStorageOptions _options;
    private readonly ILogger<ShardedHeroHistoryConnectionFactory> _logger;
    private readonly ShardedHeroHistorySchemaInitializer _schemaInitializer;

    public ShardedHeroHistoryConnectionFactory(
        IOptions<HeroHistoryStorageOptions> options,
        ShardedHeroHistorySchemaInitializer schemaInitializer,
        ILogger<ShardedHeroHistoryConnectionFactory> logger)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
        _logger = logger;
    }

    public async Task<SqliteConnection> OpenConnectionAsync(string shardKey, CancellationToken cancellationToken = default)
    {
        var connectionString = BuildConnectionString(shardKey);
        await EnsureInitializedAsync(connectionString, cancellationToken);

        var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        await _schemaInitializer.ApplyConnectionPragmasAsync(connection, cancellationToken);
        return connection;
    }

    public string BuildConnectionString(string shardKey)
        => $"Data Source={BuildShardPath(shardKey)}";

    public string BuildShardPath(string shardKey)
        => Path.Combine(_options.DirectoryPath, $"{shardKey}.db");

    public void EnsureBaseDirectory()
    {
        if (Directory.Exists(_options.DirectoryPath))
            return;

        Directory.CreateDirectory(_options.DirectoryPath);
        _logger.LogInformation("Created hero history shard directory: {Directory}", _options.DirectoryPath);
    }

    private async Task EnsureInitializedAsync(string connectionString, CancellationToken cancellationToken)
    {
        // The token of the caller that creates the entry is the one passed to the shared run.
        var task = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(() => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            // A failed or cancelled run is dropped from the cache so the next open retries it.
            // Every caller awaiting that same run still receives the exception.
            await task.Value;
        }
        catch
        {
            _initializationTasks.TryRemove(connectionString, out _);
            throw;
        }
    }
}
