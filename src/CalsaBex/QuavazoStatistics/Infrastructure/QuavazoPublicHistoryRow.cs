using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.QuavazoStatistics.Infrastructure;

/// <summary>
/// One balance snapshot per minute bucket; writing the same bucket again replaces the row.
/// </summary>
[Table("QuavazoPublicHistory")]
class QuavazoPublicHistoryRow
{
    [Column, PrimaryKey]
    public DateTime BucketMinuteUtc { get; set; }

    [Column, NotNull]
    public long Balance { get; set; }

    [Column, NotNull]
    public long TotalBalance { get; set; }

    [Column, NotNull]
    public long AccumulatedTotalBalance { get; set; }

    [Column, NotNull]
    public DateTime UpdatedAtUtc { get; set; }

    [Column, NotNull]
    public string Source { get; set; } = string.Empty;
}
