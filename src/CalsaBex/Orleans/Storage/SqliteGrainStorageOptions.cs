namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Configuration options for SQLite-based grain storage.
/// </summary>
public class SqliteGrainStorageOptions
{
    /// <summary>
    /// This sets the default shard count. Changing it on an existing deployment moves grains
    /// between files.
    /// </summary>
    public const int DefaultShardCount = 100;
    /// <summary>
    /// The busy timeout is how long a SQLite connection waits on a locked database before failing.
    /// </summary>
    public const int DefaultBusyTimeoutMs = 5000;
    /// <summary>
    /// This limits how many shard files are initialized at once when all shards are prepared
    /// together.
    /// </summary>
    public const int DefaultInitializationMaxConcurrency = 8;

    /// <summary>
    /// Gets or sets the root directory that stores the shard subdirectories.
    /// </summary>
    public string ShardRootPath { get; set; } = null!;

    /// <summary>
    /// Gets or sets the number of physical shard databases.
    /// </summary>
    public int ShardCount { get; set; } = DefaultShardCount;

    /// <summary>
    /// Gets or sets whether WAL journal mode should be enabled.
    /// </summary>
    public bool UseWalMode { get; set; } = true;

    /// <summary>
    /// Gets or sets SQLite busy timeout in milliseconds.
    /// </summary>
    public int BusyTimeoutMs { get; set; } = DefaultBusyTimeoutMs;

    /// <summary>
    /// Gets or sets the maximum number of shard schema initialization operations running concurrently.
    /// </summary>
    public int InitializationMaxConcurrency { get; set; } = DefaultInitializationMaxConcurrency;
}
