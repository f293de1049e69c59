/*
 * Maps rows of the HeroHistoryEvents table, which the schema initializer creates, to a LinqToDB
 * entity. Each property's nullability matches the NULL or NOT NULL of its column in that table.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.HeroHistoryStorage.Infrastructure;

[Table("HeroHistoryEvents")]
class ShardedHeroHistoryRecord
{
    /// <summary>
    /// Identity lets the database assign Id on insert, from the AUTOINCREMENT column.
    /// </summary>
    [Column, PrimaryKey, Identity]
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
    /// Has a unique index in the schema, so inserting a second row with the same value fails.
    /// </summary>
    [Column, NotNull]
    public string DedupeKey { get; set; } = string.Empty;
}
