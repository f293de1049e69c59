/*
 * Stores readiness with a non-nullable connection id that starts empty, unlike the nullable one in
 * the report request. The other four members match that request's types.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.QuavazoAdventureReadinessSnapshot")]
public sealed class QuavazoAdventureReadinessSnapshot
{
    [Id(0)]
    public string ConnectionId { get; set; } = string.Empty;

    [Id(1)]
    public DateTime ReadyAtUtc { get; set; }

    [Id(2)]
    public DateTime? LastActivityAtUtc { get; set; }

    [Id(3)]
    public string? VisibilityState { get; set; }

    [Id(4)]
    public bool? IsBrowserOnline { get; set; }
}
