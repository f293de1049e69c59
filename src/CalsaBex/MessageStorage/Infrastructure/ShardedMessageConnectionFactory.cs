/*
 * Turns a shard key into a SQLite connection string under the configured directory and hands out
 * ShardedMessageDbContext instances. CreateAsync runs the schema initializer once per connection
 * string for as long as that run succeeds. Concurrent callers share the in-flight task, and a
 * failed task is discarded so that the next call tries again.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.MessageStorage.Options;

namespace CalsaBex.MessageStorage.Infrastructure;

/// <summary>
/// 消息分片连接工厂。
/// 负责根据 shardKey 创建对应的 SQLite 连接并确保 Schema 已初始化。
/// </summary>
public class ShardedMessageConnectionFactory
{
    private readonly ILogger<ShardedMessageConnectionFactory> _logger;
    private readonly MessageStorageOptions _options;
    private readonly ShardedMessageSchemaInitializer _schemaInitializer;
    /// <summary>
    /// Entries are keyed by connection string, compared case-insensitively. Lazy makes the stored
    /// entry's initializer run once, even when GetOrAdd races and builds spare wrappers.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task>> _initializationTasks =
        new(StringComparer.OrdinalIgnoreCase);

    public ShardedMessageConnectionFactory(
        IOptions<MessageStorageOptions> options,
        ShardedMessageSchemaInitializer schemaInitializer,
        ILogger<ShardedMessageConnectionFactory> logger)
    {
        _options = options.Value;
        _schemaInitializer = schemaInitializer;
        _logger = logger;
    }

    internal async Task<ShardedMessageDbContext> CreateAsync(
        string shardKey,
        CancellationToken cancellationToken = default)
    {
        var connectionString = BuildConnectionString(shardKey);
        // The captured token is the first caller's, so later callers awaiting the same shared task
        // cannot cancel it with their own token.
        var initializationTask = _initializationTasks.GetOrAdd(
            connectionString,
            _ => new Lazy<Task>(() => _schemaInitializer.InitializeAsync(connectionString, cancellationToken)));

        try
        {
            await initializationTask.Value;
        }
        catch
        {
            // Dropping the failed entry lets a later call run initialization again instead of
            // rethrowing the cached failure.
            _initializationTasks.TryRemove(connectionString, out _);
            throw;
        }

        return new ShardedMessageDbContext(connectionString);
    }

    public string BuildConnectionString(string shardKey)
    {
        // The key is used verbatim as the file name: key abc gives Data
        // Source=<DirectoryPath>/abc.db.
        var filePath = Path.Combine(_options.DirectoryPath, $"{shardKey}.db");
        return $"Data Source={filePath}";
    }

    public IReadOnlyList<string> GetExistingShardKeys()
    {
        if (!Directory.Exists(_options.DirectoryPath))
        {
            return Array.Empty<string>();
        }

        // Lists shard keys from the top-level .db files: the extension is stripped, blank names
        // are dropped, case-insensitive duplicates are removed, and the result is sorted.
        return Directory.GetFiles(_options.DirectoryPath, "*.db")
            .Select(Path.GetFileNameWithoutExtension)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList()!;
    }

    public void EnsureBaseDirectory()
    {
        if (Directory.Exists(_options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(_options.DirectoryPath);
        _logger.LogInformation("Created message shard directory: {Directory}", _options.DirectoryPath);
    }
}
