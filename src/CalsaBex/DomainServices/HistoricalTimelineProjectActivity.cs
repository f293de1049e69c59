/*
 * Holds one project's tallies of historical timeline events in an Orleans-serializable type whose
 * values are set only at initialization.
 */
using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// Per-project activity counts from historical timeline events.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.DomainServices.HistoricalTimelineProjectActivity")]
public sealed class HistoricalTimelineProjectActivity
{
    /// <summary>
    /// Orleans matches members by these Id values, so renumbering them breaks reading data
    /// serialized under the old numbers.
    /// </summary>
    [Id(0)]
    public required string ProjectId { get; init; }

    [Id(1)]
    public string? ProjectName { get; init; }

    [Id(2)]
    public int ActivityCount { get; init; }

    [Id(3)]
    public int SessionCreatedCount { get; init; }

    [Id(4)]
    public int ProposalCount { get; init; }

    [Id(5)]
    public int AssistanceCompletedCount { get; init; }

    [Id(6)]
    public int AssistanceFailedCount { get; init; }
}
