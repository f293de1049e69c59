/*
 * Reports that a client is ready for an adventure, with a ready time and optional client state.
 * Each nullable member may be left unset.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoAdventureReadinessReportRequest")]
public sealed class QuavazoAdventureReadinessReportRequest
{
    [Id(0)]
    public DateTime ReadyAtUtc { get; set; }

    [Id(1)]
    public DateTime? LastActivityAtUtc { get; set; }

    [Id(2)]
    public string? VisibilityState { get; set; }

    [Id(3)]
    public bool? IsBrowserOnline { get; set; }

    [Id(4)]
    public string? ConnectionId { get; set; }
}
