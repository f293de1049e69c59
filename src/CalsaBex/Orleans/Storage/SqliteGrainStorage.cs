/*
 * Stores Orleans grain state as JSON text in SQLite, with one GrainState row per grain id spread
 * across several shard database files. For each read, write and clear, the grain id is first
 * resolved to a shard through the router. A fresh connection for that shard is then opened from
 * the connection factory and disposed when the operation ends. Writes use optimistic concurrency:
 * each successful write stores a new random ETag, and an update only matches the row whose ETag
 * equals the one the grain last read or wrote. Shard setup and grain enumeration are both
 * delegated to the connection factory.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Configuration;
using Orleans.Runtime;
using Orleans.Runtime.Hosting;
using Orleans.Storage;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// SQLite-based implementation of Orleans IGrainStorage.
/// Persists grain state to shard-scoped SQLite databases using LinqToDB.
/// </summary>
public class SqliteGrainStorage : IGrainStorage, ILifecycleParticipant<ISiloLifecycle>
{
    /// <summary>
    /// Opens per-shard connections and builds shard file paths. It is shared by the read, write,
    /// clear, initialization and enumeration paths.
    /// </summary>
    private readonly SqliteGrainShardConnectionFactory _connectionFactory;
    /// <summary>
    /// The provider name, used only in log messages and the lifecycle observer name.
    /// </summary>
    private readonly string _name;
    private readonly SqliteGrainStorageOptions _options;
    private readonly ILogger<SqliteGrainStorage> _logger;
    private readonly SqliteGrainShardRouter _shardRouter;

    public SqliteGrainStorage(
        string name,
        ILogger<SqliteGrainStorage> logger,
        IOptions<SqliteGrainStorageOptions> options,
        SqliteGrainShardRouter shardRouter,
        SqliteGrainShardConnectionFactory connectionFactory)
    {
        _name = name;
        _logger = logger;
        // Read once here. This snapshot supplies ShardCount to every routing call and is reused by
        // enumeration.
        _options = options.Value;
        _shardRouter = shardRouter;
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Initializes all shard databases.
    /// </summary>
    internal async Task InitializeDatabaseAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Any failure is logged and rethrown, so the caller sees that initialization failed.
            await _connectionFactory.InitializeAllAsync(cancellationToken);

            _logger.LogInformation(
                "SqliteGrainStorage '{Name}' initialized {ShardCount} shard databases under {ShardRootPath}",
                _name, _options.ShardCount, _options.ShardRootPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize sharded SqliteGrainStorage '{Name}'", _name);
            throw;
        }
    }

    /// <summary>
    /// Writes grain state to SQLite.
    /// </summary>
    public async Task WriteStateAsync<T>(string grainType, GrainId grainId, IGrainState<T> grainState)
    {
        // The string form of the grain id is the only lookup key, so reads, writes and clears must
        // all use this same conversion.
        var grainIdString = grainId.ToString();
        // Resolved outside the try block so the catch can log the shard key. An exception thrown
        // by routing itself propagates without the error log.
        var route = ResolveShardRoute(grainId);
        try
        {
            // Serialized with default System.Text.Json options, which write public properties. The
            // Orleans [Id] attributes on the state types play no part in this format.
            var stateData = ConvertToStorageFormat(grainState.State);
            // The "N" format gives 32 hex digits without hyphens.
            var newETag = Guid.NewGuid().ToString("N");
            var now = DateTime.UtcNow;

            await using var db = await _connectionFactory.CreateAsync(route.ShardIndex);

            // RecordExists, set by a previous read or write, chooses between a conditional update
            // and a plain insert.
            if (grainState.RecordExists)
            {
                // Matches on both the grain id and the ETag the grain holds. Suppose the grain
                // read ETag "a1" and another writer then changed it to "b2": this update matches
                // nothing.
                var rowsUpdated = await db.GetTable<GrainStateRecord>()
                    .Where(x => x.GrainId == grainIdString && x.ETag == grainState.ETag)
                    .Set(x => x.StateData, stateData)
                    .Set(x => x.ETag, newETag)
                    .Set(x => x.LastUpdated, now)
                    .UpdateAsync();

                // Zero rows also results when the row was deleted after this grain last read or
                // wrote it. The conflict surfaces as an InconsistentStateException.
                if (rowsUpdated == 0)
                {
                    throw new InconsistentStateException($"ETag mismatch for grain {grainType}/{grainIdString}", grainState.ETag, newETag);
                }
            }
            else
            {
                // The insert path does no ETag check. The new row takes the fresh ETag and the
                // current UTC time.
                var record = new GrainStateRecord
                {
                    GrainId = grainIdString,
                    GrainType = grainType,
                    StateData = stateData,
                    ETag = newETag,
                    LastUpdated = now
                };

                await db.InsertAsync(record);
                // Set after the insert succeeds, so the next write takes the conditional update
                // path.
                grainState.RecordExists = true;
            }

            // Assigned only after the database call succeeds, so a failed write leaves the grain
            // holding its previous ETag.
            grainState.ETag = newETag;

            _logger.LogDebug(
                "Wrote state for grain {GrainType}/{GrainId} to shard {ShardKey} at {ShardPath}, ETag: {ETag}",
                grainType, grainIdString, route.ShardKey, route.ShardPath, newETag);
        }
        catch (InconsistentStateException)
        {
            // Rethrown without the error log, so Orleans receives the concurrency conflict
            // unchanged. All other exceptions are logged before being rethrown.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to write state for grain {GrainType}/{GrainId} to shard {ShardKey}", grainType, grainIdString, route.ShardKey);
            throw;
        }
    }

    /// <summary>
    /// Reads grain state from SQLite. Called by Orleans runtime during grain activation.
    /// </summary>
    public async Task ReadStateAsync<T>(string grainType, GrainId grainId, IGrainState<T> grainState)
    {
        var grainIdString = grainId.ToString();
        var route = ResolveShardRoute(grainId);
        try
        {
            await using var db = await _connectionFactory.CreateAsync(route.ShardIndex);

            // Takes the first row for the grain id, or null when the grain has never been written
            // or has been cleared.
            var record = await db.GetTable<GrainStateRecord>()
                .Where(x => x.GrainId == grainIdString)
                .FirstOrDefaultAsync();

            if (record != null)
            {
                // Blank StateData yields default(T), which is null for reference types, instead of
                // a deserialization error.
                grainState.State = ConvertFromStorageFormat<T>(record.StateData);
                grainState.ETag = record.ETag;
                grainState.RecordExists = true;

                _logger.LogDebug(
                    "Read state for grain {GrainType}/{GrainId} from shard {ShardKey} at {ShardPath}, ETag: {ETag}",
                    grainType, grainIdString, route.ShardKey, route.ShardPath, record.ETag);
            }
            else
            {
                // Without a row the grain gets a new T from its parameterless constructor, which
                // throws if T has none. The null ETag and false RecordExists make the next write
                // an insert.
                grainState.State = Activator.CreateInstance<T>();
                grainState.ETag = null;
                grainState.RecordExists = false;

                _logger.LogDebug(
                    "No state found for grain {GrainType}/{GrainId} in shard {ShardKey} at {ShardPath}",
                    grainType, grainIdString, route.ShardKey, route.ShardPath);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read state for grain {GrainType}/{GrainId} from shard {ShardKey}", grainType, grainIdString, route.ShardKey);
            throw;
        }
    }

    /// <summary>
    /// Clears grain state from SQLite.
    /// </summary>
    public async Task ClearStateAsync<T>(string grainType, GrainId grainId, IGrainState<T> grainState)
    {
        var grainIdString = grainId.ToString();
        var route = ResolveShardRoute(grainId);
        try
        {
            await using var db = await _connectionFactory.CreateAsync(route.ShardIndex);

            // Deletes every row with this grain id. A missing row deletes nothing and is not an
            // error.
            await db.GetTable<GrainStateRecord>()
                .Where(x => x.GrainId == grainIdString)
                .DeleteAsync();

            // State becomes default(T), null for reference types, and the reset ETag and
            // RecordExists make a later write insert a fresh row.
            grainState.State = default;
            grainState.ETag = null;
            grainState.RecordExists = false;

            _logger.LogDebug(
                "Cleared state for grain {GrainType}/{GrainId} from shard {ShardKey} at {ShardPath}",
                grainType, grainIdString, route.ShardKey, route.ShardPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to clear state for grain {GrainType}/{GrainId} from shard {ShardKey}", grainType, grainIdString, route.ShardKey);
            throw;
        }
    }

    /// <summary>
    /// Enumerates all persisted grains from all shard databases.
    /// </summary>
    public Task<IReadOnlyList<PersistedGrainKey>> EnumeratePersistedGrainsAsync(CancellationToken cancellationToken = default)
    {
        // A new enumerator is built on each call, wrapping the same options snapshot and
        // connection factory.
        var enumerator = new SqliteGrainKeyEnumerator(Options.Create(_options), _connectionFactory);
        return enumerator.EnumerateAsync(cancellationToken);
    }

    /// <summary>
    /// Participates in silo lifecycle.
    /// </summary>
    public void Participate(ISiloLifecycle lifecycle)
    {
        // Both the start and stop callbacks return completed tasks, so subscribing at the
        // ApplicationServices stage performs no work, including no database initialization.
        lifecycle.Subscribe(
            $"SqliteGrainStorage-{_name}",
            ServiceLifecycleStage.ApplicationServices,
            _ => Task.CompletedTask,
            _ => Task.CompletedTask);
    }

    /// <summary>
    /// Only the index is used to open a connection. The key and path are used here only for log
    /// messages.
    /// </summary>
    private (int ShardIndex, string ShardKey, string ShardPath) ResolveShardRoute(GrainId grainId)
    {
        var shardIndex = _shardRouter.ResolveShardIndex(grainId, _options.ShardCount);
        var shardKey = _shardRouter.ResolveShardKey(shardIndex, _options.ShardCount);
        return (
            shardIndex,
            shardKey,
            _connectionFactory.BuildShardPath(shardIndex));
    }

    private static string ConvertToStorageFormat<T>(T grainState)
    {
        return JsonSerializer.Serialize(grainState);
    }

    private static T ConvertFromStorageFormat<T>(string storageData)
    {
        // Null, empty or whitespace data returns default(T) instead of throwing.
        if (string.IsNullOrWhiteSpace(storageData))
        {
            return default!;
        }

        // A stored JSON "null" also yields null here; the null-forgiving operator only silences
        // the compiler.
        return JsonSerializer.Deserialize<T>(storageData)!;
    }
}

/// <summary>
/// Database record for Orleans grain state storage.
/// </summary>
[Table(Name = "GrainState")]
internal class GrainStateRecord
{
    /// <summary>
    /// The single lookup column for read, update and delete.
    /// </summary>
    [Column] public string GrainId { get; set; } = string.Empty;
    /// <summary>
    /// Written on insert only; updates never change it.
    /// </summary>
    [Column] public string GrainType { get; set; } = string.Empty;
    [Column] public string StateData { get; set; } = string.Empty;
    /// <summary>
    /// Compared in the conditional update and replaced on every successful write.
    /// </summary>
    [Column] public string ETag { get; set; } = string.Empty;
    /// <summary>
    /// Set to the UTC time of each insert or update.
    /// </summary>
    [Column] public DateTime? LastUpdated { get; set; }
}

/// <summary>
/// LinqToDB data connection for SQLite grain storage.
/// </summary>
internal class SqliteGrainDbContext(string connectionString)
    : DataConnection(new DataOptions().UseConnectionString(SQLiteTools.GetDataProvider(SQLiteProvider.AutoDetect), connectionString))
{
}
