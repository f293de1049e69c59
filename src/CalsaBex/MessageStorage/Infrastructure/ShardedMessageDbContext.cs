/*
 * linq2db mappings for one message shard database: a DataConnection bound to SQLite by connection
 * string, plus record classes for the four tables that ShardedMessageSchemaInitializer creates.
 * Column names follow property names, so renaming a property requires the matching change in the
 * table definition.
 */
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.MessageStorage.Infrastructure;

/// <summary>
/// 消息分片库执行上下文。
/// </summary>
internal class ShardedMessageDbContext : DataConnection
{
    /// <summary>
    /// Opens against whatever connection string it is given; CreateAsync passes one only after that
    /// shard's schema initialization has completed.
    /// </summary>
    public ShardedMessageDbContext(string connectionString)
        : base(new DataOptions().UseConnectionString(SQLiteTools.GetDataProvider(), connectionString))
    {
    }
}

/// <summary>
/// One message row; Id is the primary key that content blocks reference.
/// </summary>
[Table("SessionMessages")]
internal class SessionMessageRecord
{
    [PrimaryKey]
    [Column]
    public string Id { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public string SessionId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public int Type { get; set; }

    [Column]
    [NotNull]
    public int Mode { get; set; }

    [Column]
    [NotNull]
    public bool IsResultMessage { get; set; }

    [Column]
    [NotNull]
    public DateTime Timestamp { get; set; }

    [Column]
    [Nullable]
    public string? Model { get; set; }

    [Column]
    [Nullable]
    public string? Provider { get; set; }

    [Column]
    [Nullable]
    public string? Raw { get; set; }

    [Column]
    [Nullable]
    public string? StructuredMetadataJson { get; set; }

    [Column]
    [NotNull]
    public DateTime CreationTime { get; set; }

    [Column]
    [Nullable]
    public DateTime? LastModificationTime { get; set; }
}

[Table("MessageContentBlocks")]
internal class MessageContentBlockRecord
{
    /// <summary>
    /// In the table, the key is the pair (MessageId, Id), and rows are cascade-deleted along with
    /// their parent message.
    /// </summary>
    [Column]
    [NotNull]
    public string Id { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public string MessageId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public int Type { get; set; }

    [Column]
    [NotNull]
    public int BlockOrder { get; set; }

    [Column]
    [Nullable]
    public string? MetadataJson { get; set; }

    [Column]
    [NotNull]
    public string PayloadJson { get; set; } = string.Empty;
}

[Table("SessionMessageEvents")]
internal class SessionMessageEventRecord
{
    /// <summary>
    /// The database assigns SequenceId through AUTOINCREMENT, so inserts leave it unset and the
    /// values only increase.
    /// </summary>
    [Column]
    [PrimaryKey]
    [Identity]
    public long SequenceId { get; set; }

    /// <summary>
    /// EventId is UNIQUE in the table, so inserting a repeated event id fails.
    /// </summary>
    [Column]
    [NotNull]
    public string EventId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public string SessionId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public string MessageId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public int EventType { get; set; }

    [Column]
    [NotNull]
    public byte[] PayloadZstd { get; set; } = [];

    /// <summary>
    /// Kept as a plain string, so the SessionId/Timestamp index orders it by text comparison.
    /// </summary>
    [Column]
    [NotNull]
    public string Timestamp { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public bool ShardCompacted { get; set; }
}

/// <summary>
/// There is at most one snapshot row per session, since SessionId is the key.
/// </summary>
[Table("SessionMessageSnapshots")]
internal class SessionMessageSnapshotRecord
{
    [Column]
    [PrimaryKey]
    public string SessionId { get; set; } = string.Empty;

    [Column]
    [NotNull]
    public byte[] SnapshotZstd { get; set; } = [];

    [Column]
    [NotNull]
    public long SequenceId { get; set; }

    [Column]
    [NotNull]
    public string CreatedAt { get; set; } = string.Empty;
}
