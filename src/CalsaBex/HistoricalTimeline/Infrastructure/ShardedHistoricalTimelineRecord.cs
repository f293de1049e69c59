/*
 * LinqToDB mapping for rows of the timeline_events table created by the timeline schema
 * initializer. Each property is bound to the snake_case column named in its attribute, and its
 * nullability matches that column.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;

namespace CalsaBex.HistoricalTimeline.Infrastructure;

[Table("timeline_events")]
internal sealed class ShardedHistoricalTimelineRecord
{
    /// <summary>
    /// Assigned by the database on insert, from the AUTOINCREMENT column.
    /// </summary>
    [Column("id"), PrimaryKey, Identity]
    public long Id { get; set; }

    /// <summary>
    /// Both event_id and dedupe_key carry unique indexes, so a row that repeats either value is
    /// rejected on insert.
    /// </summary>
    [Column("event_id"), NotNull]
    public string EventId { get; set; } = string.Empty;

    [Column("dedupe_key"), NotNull]
    public string DedupeKey { get; set; } = string.Empty;

    [Column("occurred_at_utc"), NotNull]
    public DateTime OccurredAtUtc { get; set; }

    [Column("created_at_utc"), NotNull]
    public DateTime CreatedAtUtc { get; set; }

    [Column("entity_type"), NotNull]
    public string EntityType { get; set; } = string.Empty;

    [Column("entity_id"), NotNull]
    public string EntityId { get; set; } = string.Empty;

    [Column("scope_project_id"), Nullable]
    public string? ScopeProjectId { get; set; }

    [Column("scope_session_id"), Nullable]
    public string? ScopeSessionId { get; set; }

    [Column("code"), NotNull]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to an empty JSON object, since the column is NOT NULL.
    /// </summary>
    [Column("metadata_json"), NotNull]
    public string MetadataJson { get; set; } = "{}";

    [Column("source"), Nullable]
    public string? Source { get; set; }

    [Column("actor_id"), Nullable]
    public string? ActorId { get; set; }

    [Column("correlation_id"), Nullable]
    public string? CorrelationId { get; set; }
}
