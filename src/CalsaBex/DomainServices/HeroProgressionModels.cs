/*
 * Defines Orleans-serializable models: the record of one execution's experience grant, the hour
 * and day counters used to cap grants, and a pending experience delta with its queued executions.
 * The Id numbers fix each member's identity in the serialized form and Alias fixes each type's
 * identity, so changing either affects reading previously serialized data.
 */
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
[Alias("PCode.DomainServices.HeroProgressionEvent")]
public sealed class HeroProgressionEvent
{
    [Id(0)]
    public required string HeroId { get; init; }

    [Id(1)]
    public required string ExecutionMessageId { get; init; }

    [Id(2)]
    public DateTime CompletedAtUtc { get; init; }

    [Id(3)]
    public int ToolCallCount { get; init; }

    [Id(4)]
    public long TotalTokens { get; init; }

    [Id(5)]
    public long BaseExperience { get; init; }

    [Id(6)]
    public long ToolExperience { get; init; }

    [Id(7)]
    public long TokenExperience { get; init; }

    [Id(8)]
    public long GrantedExperience { get; init; }

    [Id(9)]
    public long GrantedRawExperience { get; init; }

    [Id(10)]
    public HeroProgressionSourceType SourceType { get; init; }

    [Id(11)]
    public string SourceIdentity { get; init; }

    [Id(12)]
    public long? ConsumedPowerM { get; init; }

    [Id(13)]
    public string AdventureRunId { get; init; }

    [Id(14)]
    public string AdventurePluginId { get; init; }

    [Id(15)]
    public string AdventureSceneId { get; init; }

    [Id(16)]
    public string AdventureOutcomeFlavorId { get; init; }

    [Id(17)]
    public string AdventureResultTier { get; init; }

    [Id(18)]
    public string AdventureCompletionKey { get; init; }

    [Id(19)]
    public Dictionary<string, string>? AdventureTextArgs { get; init; }
}

/// <summary>
/// ApplyCappedStoredExperience mutates this state in place. It resets a counter whenever the stored
/// window start differs from the current one, and null starts always differ, so fresh state begins
/// with both counters at zero.
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HeroProgressionGrantWindowState")]
public sealed class HeroProgressionGrantWindowState
{
    [Id(0)]
    public DateTime? HourWindowStartUtc { get; set; }

    [Id(1)]
    public long GrantedExperienceThisHour { get; set; }

    [Id(2)]
    public DateTime? DayWindowStartUtc { get; set; }

    [Id(3)]
    public long GrantedExperienceToday { get; set; }
}

[GenerateSerializer]
[Alias("PCode.DomainServices.HeroProgressionPendingDelta")]
public sealed class HeroProgressionPendingDelta
{
    [Id(0)]
    public long ExperienceDelta { get; set; }

    [Id(1)]
    public long LastExperienceGain { get; set; }

    [Id(2)]
    public DateTime? LastExperienceGainAtUtc { get; set; }

    [Id(3)]
    public long RawExperienceRemainder { get; set; }

    [Id(4)]
    public List<HeroProgressionPendingExecution> PendingExecutions { get; set; } = new();

    /// <summary>
    /// Copies the scalar values and builds a new list from each pending execution's own Clone, so
    /// adding to or removing from the copy's list leaves the original list unchanged.
    /// </summary>
    public HeroProgressionPendingDelta Clone()
    {
        return new HeroProgressionPendingDelta
        {
            ExperienceDelta = ExperienceDelta,
            LastExperienceGain = LastExperienceGain,
            LastExperienceGainAtUtc = LastExperienceGainAtUtc,
            RawExperienceRemainder = RawExperienceRemainder,
            PendingExecutions = PendingExecutions.Select(item => item.Clone()).ToList()
        };
    }
}
