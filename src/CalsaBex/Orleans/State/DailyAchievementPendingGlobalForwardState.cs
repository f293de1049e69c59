/*
 * Serializable record of one queued forward of a daily event to the global scope, holding the
 * viewer id, the source action and dedupe key, the event time, optional project, repository and
 * session ids, metadata as JSON text and an attempt counter.
 */
namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.State.DailyAchievementPendingGlobalForwardState")]
public sealed class DailyAchievementPendingGlobalForwardState
{
    [Id(0)]
    public string ViewerId { get; set; } = "__global_single_user__";

    [Id(1)]
    public string SourceAction { get; set; } = string.Empty;

    [Id(2)]
    public string SourceDedupeKey { get; set; } = string.Empty;

    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(4)]
    public string? ProjectId { get; set; }

    [Id(5)]
    public string? RepositoryId { get; set; }

    [Id(6)]
    public string? SessionId { get; set; }

    /// <summary>
    /// Defaults to an empty JSON object rather than null or an empty string.
    /// </summary>
    [Id(7)]
    public string MetadataJson { get; set; } = "{}";

    [Id(8)]
    public int AttemptCount { get; set; }
}
