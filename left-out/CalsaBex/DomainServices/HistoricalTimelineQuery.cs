/*
 * Carries a timeline lookup's filters and paging cursor as an Orleans-serializable message; only
 * EntityType is non-nullable.
 */
using System;
using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// Orleans matches properties by Id, so existing Ids must not change.
/// </summary>
[GenerateSerializer]
public sealed class HistoricalTimelineQuery
{
    /// <summary>
    /// REQUIRED. Nominal entity type name.
    /// </summary>
    [Id(0)]
    public string EntityType { get; set; } = null!;

    [Id(1)]
    public string? EntityId { get; set; }

    [Id(2)]
    public string? ProjectId { get; set; }

    [Id(3)]
    public string? SessionId { get; set; }

    [Id(4)]
    public DateTime? RangeStartUtc { get; set; }

    [Id(5)]
    public DateTime? RangeEndUtc { get; set; }

    /// <summary>Opaque paging cursor.</summary>
    [Id(6)]
    public string? Cursor { get; set; }

    /// <summary>
    /// No range is enforced here; unset means zero.
    /// </summary>
    [Id(7)]
    public int PageSize { get; set; }
}
