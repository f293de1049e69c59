using System.Collections.Generic;
using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// Orleans serializes members by their Id values, so existing Ids must stay unchanged; new members
/// take unused Ids.
/// </summary>
[GenerateSerializer]
public sealed class HistoricalTimelineQueryResult
{
    /// <summary>
    /// Items page (empty allowed).
    /// </summary>
    [Id(0)]
    public IReadOnlyList<HistoricalTimelineEvent> Items { get; init; } = null!;

    /// <summary>Next-page cursor; null when no more pages.</summary>
    [Id(1)]
    public string? NextCursor { get; init; }

    /// <summary>
    /// True when more pages follow this one.
    /// </summary>
    [Id(2)]
    public bool HasMore { get; init; }
}
