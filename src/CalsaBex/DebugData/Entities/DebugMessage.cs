/*
 * Maps one row of the DebugMessages table through LinqToDB attributes. Each row holds a captured
 * raw payload with its platform, optional session and context, capture time and attempt count. It
 * links to ExceptionLog rows whose DebugMessageId equals this Id.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;

namespace CalsaBex.DebugData.Entities;

[Table("DebugMessages")]
public class DebugMessage
{
    [PrimaryKey, Identity, Column]
    public long Id { get; set; }

    [Column, NotNull]
    public string Platform { get; set; } = "claude-code";

    [Column, NotNull]
    public string RawContent { get; set; } = string.Empty;

    [Column, Nullable]
    public string? SessionId { get; set; }

    /// <summary>
    /// Set in UTC when the object is built; the DebugMessages table stores this column as TEXT.
    /// </summary>
    [Column, NotNull]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    [Column, NotNull]
    public int AttemptCount { get; set; } = 1;

    [Column, Nullable]
    public string? Context { get; set; }

    [LinqToDB.Mapping.Association(ThisKey = nameof(Id), OtherKey = nameof(Entities.ExceptionLog.DebugMessageId))]
    public ExceptionLog? ExceptionLog { get; set; }
}
