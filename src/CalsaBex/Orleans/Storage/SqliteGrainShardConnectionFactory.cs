using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Creates LinqToDB connections for Orleans SQLite grain shards.
/// </summary>
public class SqliteGrainShardConnectionFactory
{
    /// <summary>
    /// Keyed by connection string, so one entry per shard; case-insensitive so paths differing only
    /// in case share a single initialization.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly SqliteGrainShardLayoutGuard _layoutGuard;
    private readonly ILogger<SqliteGrainShardConnectionFactory> _logger;
    private readonly SqliteGrainStorageOptions _options;
    private readonly SqliteGrainShardSchemaInitializer _schemaInitializer;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqliteGrainShardConnectionFactory"/> class.
    /// </summary>
    /// <param name="options">Orleans grain storage options.</param>
    /// <param name="schemaInitializer">Grain shard schema initializer.</param>
    /// <param name="layoutGuard">Grain shard layout guard.</param>
    /// <param name="logger">Logger.</param>
    public SqliteGrainShardConnectionFactory(
        IOptions<SqliteGrainStorageOptions> options,
        SqliteGrainShardSchemaInitializer schemaInitializer,
        SqliteGrainShardLayoutGuard layoutGuard,
        ILogger<SqliteGrainShardConnectionFactory> logger)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
        _layoutGuard = layoutGuard;
        _logger = logger;
    }

    /// <summary>
    /// Initializes all configured shard databases.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task representing the initialization operation.</returns>
    public async Task InitializeAllAsync(CancellationToken cancellationToken = default)
    {
        EnsureBaseDirectory();
        _layoutGuard.EnsureCurrentLayout();

        // Clamps to at least one worker and never more than the shard count; for example 4 shards
        // with a limit of 16 gives 4, and a limit of 0 gives 1.
        var maxConcurrency = Math.Min(
            _options.ShardCount,
            Math.Max(1, _options.InitializationMaxConcurrency));

        // Bounded parallelism keeps a large configured shard count from opening too many sqlite handles.
        await Parallel.ForEachAsync(
            Enumerable.Range(0, _options.ShardCount),
            new ParallelOptions
            {
                MaxDegreeOfParallelism = maxConcurrency,
                CancellationToken = cancellationToken
            },
            async (shardIndex, token) => { await EnsureShardInitializedAsync(shardIndex, token); });
    }

    /// <summary>
    /// Creates a LinqToDB data context for a shard.
    /// </summary>
    /// <param name="shardIndex">Shard index.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The shard data context.</returns>
    internal async Task<SqliteGrainDbContext> CreateAsync(
        int shardIndex,
        CancellationToken cancellationToken = default)
    {
        await EnsureShardInitializedAsync(shardIndex, cancellationToken);
        return new SqliteGrainDbContext(BuildConnectionString(shardIndex));
    }

    /// <summary>
    /// Builds the connection string for a shard.
    /// </summary>
    /// <param name="shardIndex">Shard index.</param>
    /// <returns>The connection string.</returns>
    public string BuildConnectionString(int shardIndex)
    {
        return $"Data Source={BuildShardPath(shardIndex)}";
    }

    /// <summary>
    /// Builds the shard database file path.
    /// </summary>
    /// <param name="shardIndex">Shard index.</param>
    /// <returns>The shard database path.</returns>
    public string BuildShardPath(int shardIndex)
    {
        ValidateShardIndex(shardIndex);
        // For 1000 shards, index 7 becomes grains-007.db inside ShardRootPath.
        return Path.Combine(
            _options.ShardRootPath,
            $"grains-{FormatShardKey(shardIndex)}.db");
    }

    /// <summary>
    /// Ensures the shard root directory exists.
    /// </summary>
    public void EnsureBaseDirectory()
    {
        if (!Directory.Exists(_options.ShardRootPath))
        {
            Directory.CreateDirectory(_options.ShardRootPath);

            _logger.LogInformation(
                "Created Orleans grain shard directory: {Directory}",
                _options.ShardRootPath);
        }
    }

    private async Task EnsureShardInitializedAsync(int shardIndex, CancellationToken cancellationToken)
    {
        // Repeated here because CreateAsync may be reached without InitializeAllAsync; the layout
        // guard only reads the manifest once, so later calls cost little.
        EnsureBaseDirectory();
        _layoutGuard.EnsureCurrentLayout();

        var connectionString = BuildConnectionString(shardIndex);

        // One initialization task per shard avoids concurrent WAL/schema setup against the same sqlite file.
        var initializationTask = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(
                () => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            await initializationTask.Value;
        }
        catch
        {
            // A failed or cancelled initialization is evicted so the next call retries instead of
            // rethrowing the cached fault forever.
            _initializationTasks.TryRemove(connectionString, out _);
            throw;
        }
    }

    private string FormatShardKey(int shardIndex)
    {
        // Zero-pad the shard key to the number of digits in the maximum key; a fixed width
        // (e.g. 3 for 1000 shards) would emit file names lexicographically out of order once
        // shard keys exceed three digits, which hurts both in-process enumeration and operator
        // discovery of the shard files.
        var width = Math.Max(2, (_options.ShardCount - 1).ToString().Length);
        // Must match SqliteGrainShardRouter.ResolveShardKey, otherwise routed keys and file names
        // disagree.
        return shardIndex.ToString($"D{width}");
    }

    private void ValidateShardIndex(int shardIndex)
    {
        // Checked on every path build, so a non-positive count fails here with a clear message
        // rather than as a range error.
        if (_options.ShardCount <= 0)
        {
            throw new InvalidOperationException("ShardCount must be greater than zero.");
        }

        if (shardIndex < 0 || shardIndex >= _options.ShardCount)
        {
            throw new ArgumentOutOfRangeException(
                nameof(shardIndex),
                shardIndex,
                "Shard index is outside the configured range.");
        }
    }
}
