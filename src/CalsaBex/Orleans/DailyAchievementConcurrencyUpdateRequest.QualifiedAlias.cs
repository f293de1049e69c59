/*
 * An Orleans-serialized message that reports the current concurrent session count, when it was
 * observed, and an optional originating session id. The alias pins its wire name.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer, Alias("CalsaBex.Orleans.DailyAchievementConcurrencyUpdateRequest")]
public sealed class DailyAchievementConcurrencyUpdateRequest
{
    [Id(0)] public int CurrentConcurrentSessions { get; set; }
    [Id(1)] public DateTime OccurredAtUtc { get; set; }
    [Id(2)] public string? SourceSessionId { get; set; }
}
