using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HistoricalTimeline.Options;

namespace CalsaBex.HistoricalTimeline.Infrastructure;

public sealed class ShardedHistoricalTimelineConnectionFactory
{
    private readonly HistoricalTimelineOptions _options;
    /// <summary>
    /// Keys are compared ignoring case. The Lazy wrapper means only the entry that GetOrAdd stores
    /// ever starts a schema run.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks = new(StringComparer.OrdinalIgnoreCase);
    private readonly ShardedHistoricalTimelineSchemaInitializer _schemaInitializer;
    private readonly ILogger<ShardedHistoricalTimelineConnectionFactory> _logger;

    public ShardedHistoricalTimelineConnectionFactory(
        IOptions<HistoricalTimelineOptions> options,
        ShardedHistoricalTimelineSchemaInitializer schemaInitializer,
        ILogger<ShardedHistoricalTimelineConnectionFactory> logger)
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

    /// <summary>
    /// Opens the shard connection first, so the context is built over an initialized, open
    /// connection.
    /// </summary>
    internal async Task<ShardedHistoricalTimelineDbContext> CreateAsync(string shardKey, CancellationToken cancellationToken = default)
    {
        var connection = await OpenConnectionAsync(shardKey, cancellationToken);
        return new ShardedHistoricalTimelineDbContext(connection);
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
        _logger.LogInformation("Created historical timeline shard directory: {Directory}", _options.DirectoryPath);
    }

    private async Task EnsureInitializedAsync(string connectionString, CancellationToken cancellationToken)
    {
        // The token of the caller that creates the entry is the one passed to the shared run.
        var task = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(() => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            await task.Value;
        }
        catch
        {
            // Dropping a failed or cancelled run lets a later open retry it instead of getting the
            // same exception again. The exception still reaches this caller.
            _initializationTasks.TryRemove(connectionString, out _);
            throw;
        }
    }
}
