namespace CalsaBex.DomainServices;

/// <summary>
/// One page of hero history events and the cursor of the next page.
/// </summary>
[GenerateSerializer]
public sealed class HeroHistoryQueryResult
{
    [Id(0)]
    public IReadOnlyList<HeroHistoryEvent> Items { get; set; } = [];

    /// <summary>
    /// Null when no more pages follow.
    /// </summary>
    [Id(1)]
    public string? NextCursor { get; set; }
}
