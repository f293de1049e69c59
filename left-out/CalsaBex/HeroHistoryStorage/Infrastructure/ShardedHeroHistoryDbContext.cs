/*
 * Maps rows of the HeroHistoryEvents table in one SQLite shard file and gives LinqToDB a data
 * connection to that shard. The connection can come from a connection string or from a
 * SqliteConnection that is already open.
 */
using LinqToDB;
using LinqToDB.Mapping;
using Microsoft.Data.Sqlite;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

internal class ShardedHeroHistoryDbContext : LinqToDB.Data.DataConnection
{
    public ShardedHeroHistoryDbContext(string connectionString)
        : base(new DataOptions().UseConnectionString(LinqToDB.DataProvider.SQLite.SQLiteTools.GetDataProvider(), connectionString))
    {
    }

    public ShardedHeroHistoryDbContext(SqliteConnection connection)
        : base(new DataOptions().UseConnection(LinqToDB.DataProvider.SQLite.SQLiteTools.GetDataProvider(), connection))
    {
    }
}

[Table("HeroHistoryEvents")]
internal class ShardedHeroHistoryRecord
{
    /// <summary>
    /// Database-assigned identity. The repository uses it as the tie-breaker after OccurredAtUtc
    /// when it orders rows and builds paging cursors.
    /// </summary>
    [PrimaryKey]
    [Identity]
    [Column]
    public long Id { get; set; }

    [Column, NotNull]
    public string HeroId { get; set; } = string.Empty;

    [Column, NotNull]
    public string EventType { get; set; } = string.Empty;

    [Column, NotNull]
    public DateTime OccurredAtUtc { get; set; }

    [Column, NotNull]
    public string SourceCategory { get; set; } = string.Empty;

    [Column, Nullable]
    public string? SourceId { get; set; }

    [Column, NotNull]
    public string Summary { get; set; } = string.Empty;

    [Column, Nullable]
    public string? Status { get; set; }

    [Column, Nullable]
    public long? ExperienceDelta { get; set; }

    [Column, Nullable]
    public int? LevelBefore { get; set; }

    [Column, Nullable]
    public int? LevelAfter { get; set; }

    [Column, Nullable]
    public string? PayloadJson { get; set; }

    /// <summary>
    /// Never null in stored rows, because the repository writes an empty string when the write
    /// model has no dedupe key.
    /// </summary>
    [Column, NotNull]
    public string DedupeKey { get; set; } = string.Empty;
}
