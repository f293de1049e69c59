namespace CalsaBex.DomainServices;

/// <summary>
/// One page of a hero's history, newest first, optionally narrowed by event type, time range and
/// source category.
/// </summary>
[GenerateSerializer]
public sealed class HeroHistoryQuery
{
    [Id(0)]
    public string HeroId { get; set; } = string.Empty;

    /// <summary>
    /// Empty means every event type.
    /// </summary>
    [Id(1)]
    public IReadOnlyList<HeroHistoryEventType> EventTypes { get; set; } = [];

    [Id(2)]
    public DateTime? FromUtc { get; set; }

    [Id(3)]
    public DateTime? ToUtc { get; set; }

    [Id(4)]
    public string? SourceCategory { get; set; }

    /// <summary>
    /// The cursor returned with the previous page; null for the first page.
    /// </summary>
    [Id(5)]
    public string? Cursor { get; set; }

    [Id(6)]
    public int PageSize { get; set; }
}
