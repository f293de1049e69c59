/*
 * Holds a concurrent-session count, the UTC time it was taken and an optional originating session
 * id, as one Orleans-serializable message.
 */
namespace CalsaBex.Orleans;

using global::Orleans;

[GenerateSerializer]
[Alias("DailyAchievementConcurrencyUpdateRequest")]
public sealed class DailyAchievementConcurrencyUpdateRequest
{
    [Id(0)]
    public int CurrentConcurrentSessions { get; set; }

    [Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(2)]
    public string? SourceSessionId { get; set; }
}
