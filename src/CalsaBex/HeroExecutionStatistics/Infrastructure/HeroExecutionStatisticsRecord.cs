/*
 * A LinqToDB mapping of one row of the HeroExecutionStatistics table that the schema initializer
 * creates. The store fills it from a domain statistic and writes it with insert-or-replace. The
 * using aliases pin each attribute name to LinqToDB's version.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.HeroExecutionStatistics.Infrastructure;

/// <summary>
/// One finished hero execution. The execution message id is the key, so saving the same execution
/// again replaces its row.
/// </summary>
[Table("HeroExecutionStatistics")]
class HeroExecutionStatisticsRecord
{
    /// <summary>
    /// InsertOrReplace matches rows on this key; an empty string is still accepted as a key.
    /// </summary>
    [Column, PrimaryKey]
    public string ExecutionMessageId { get; set; } = string.Empty;

    [Column, Nullable]
    public string? HeroId { get; set; }

    [Column, NotNull]
    public int ToolCallCount { get; set; }

    [Column, NotNull]
    public int InputTokens { get; set; }

    [Column, NotNull]
    public int CacheInputTokens { get; set; }

    [Column, NotNull]
    public int OutputTokens { get; set; }

    [Column, NotNull]
    public int CacheOutputTokens { get; set; }

    /// <summary>
    /// SQLite INTEGER holds 64-bit values, so a long fits in this column.
    /// </summary>
    [Column, NotNull]
    public long TotalDurationMs { get; set; }

    [Column, Nullable]
    public string? Provider { get; set; }

    [Column, Nullable]
    public string? Model { get; set; }

    /// <summary>
    /// The table declares both time columns as TEXT, and the completion-time indexes order rows by
    /// that stored form.
    /// </summary>
    [Column, NotNull]
    public DateTime CreatedAtUtc { get; set; }

    [Column, NotNull]
    public DateTime CompletedAtUtc { get; set; }
}
