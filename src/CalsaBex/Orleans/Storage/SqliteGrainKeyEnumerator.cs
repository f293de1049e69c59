using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Options;
using Orleans.Runtime;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Enumerates persisted grain keys across all configured shards.
/// </summary>
public sealed class SqliteGrainKeyEnumerator
{
    private readonly SqliteGrainShardConnectionFactory _connectionFactory;
    private readonly SqliteGrainStorageOptions _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqliteGrainKeyEnumerator"/> class.
    /// </summary>
    /// <param name="options">Orleans grain storage options.</param>
    /// <param name="connectionFactory">Orleans grain shard connection factory.</param>
    public SqliteGrainKeyEnumerator(
        IOptions<SqliteGrainStorageOptions> options,
        SqliteGrainShardConnectionFactory connectionFactory)
    {
        _options = options.Value;
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Enumerates all persisted grain state keys.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The persisted grain key tuples.</returns>
    public async Task<IReadOnlyList<PersistedGrainKey>> EnumerateAsync(
        CancellationToken cancellationToken = default)
    {
        var results = new List<PersistedGrainKey>();

        // Walks every shard in index order, so all files are created and prepared if they do not
        // exist yet; with ShardCount zero or less the loop never runs and an empty list is
        // returned.
        for (var shardIndex = 0; shardIndex < _options.ShardCount; shardIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Each context is disposed before the next shard is opened, so at most one shard
            // connection is held at a time.
            await using var db = await _connectionFactory.CreateAsync(shardIndex, cancellationToken);

            // Loads full rows, including state data, just to read the two key columns; memory
            // grows with the total stored state in the shard.
            var records = await db.GetTable<GrainStateRecord>().ToListAsync(cancellationToken);
            // GrainId.Parse throws on a malformed stored id, which aborts the whole enumeration
            // rather than skipping the row.
            results.AddRange(records.Select(record => new PersistedGrainKey(
                GrainId.Parse(record.GrainId),
                record.GrainType)));
        }

        return results;
    }
}
