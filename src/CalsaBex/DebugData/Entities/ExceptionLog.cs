/*
 * Maps one row of the ExceptionLogs table, recording an exception's type, message, stack trace and
 * inner exception text against a DebugMessages row; the association lets queries reach that
 * message.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;

namespace CalsaBex.DebugData.Entities;

[Table("ExceptionLogs")]
public class ExceptionLog
{
    [PrimaryKey, Identity, Column]
    public long Id { get; set; }

    /// <summary>
    /// Must reference an existing DebugMessages row; deleting that row removes this log by cascade.
    /// </summary>
    [Column, NotNull]
    public long DebugMessageId { get; set; }

    /// <summary>
    /// Defaults to empty, so an unset type still satisfies the NOT NULL column.
    /// </summary>
    [Column, NotNull]
    public string ExceptionType { get; set; } = string.Empty;

    [Column, NotNull]
    public string Message { get; set; } = string.Empty;

    [Column, Nullable]
    public string? StackTrace { get; set; }

    [Column, Nullable]
    public string? InnerException { get; set; }

    [Column, NotNull]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Joins DebugMessageId to DebugMessage.Id, the reverse of DebugMessage.ExceptionLog.
    /// </summary>
    [LinqToDB.Mapping.Association(ThisKey = nameof(DebugMessageId), OtherKey = nameof(Entities.DebugMessage.Id))]
    public DebugMessage? DebugMessage { get; set; }
}
