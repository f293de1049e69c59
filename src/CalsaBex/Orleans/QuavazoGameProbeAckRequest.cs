/*
 * Acknowledges a game probe by probe id and hero id, with the acknowledgement time and the same
 * optional client state fields as the readiness report.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoGameProbeAckRequest")]
public sealed class QuavazoGameProbeAckRequest
{
    [Id(0)]
    public string ProbeId { get; set; } = string.Empty;

    [Id(1)]
    public DateTime AcknowledgedAtUtc { get; set; }

    [Id(2)]
    public DateTime? LastActivityAtUtc { get; set; }

    [Id(3)]
    public string? VisibilityState { get; set; }

    [Id(4)]
    public bool? IsBrowserOnline { get; set; }

    [Id(5)]
    public string? ConnectionId { get; set; }

    /// <summary>
    /// Unlike the nullable ConnectionId, the hero id starts as an empty string and never as null.
    /// </summary>
    [Id(6)]
    public string HeroId { get; set; } = string.Empty;
}
