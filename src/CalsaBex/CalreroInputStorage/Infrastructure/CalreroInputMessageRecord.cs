/*
 * Maps one row of the CalreroInputMessages table that the schema initializer creates; the property
 * names match its column names.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.CalreroInputStorage.Infrastructure;

[Table("CalreroInputMessages")]
class CalreroInputMessageRecord
{
    [Column, PrimaryKey]
    public Guid Id { get; set; }

    [Column, NotNull]
    public string Content { get; set; } = string.Empty;

    [Column, Nullable]
    public string? SourceContext { get; set; }

    /// <summary>
    /// Stored as NULL when the message has no client time.
    /// </summary>
    [Column, Nullable]
    public DateTime? ClientTimestampUtc { get; set; }

    [Column, NotNull]
    public DateTime CreatedAtUtc { get; set; }
}
