/*
 * Holds an outcome record of identifiers, experience and score figures, text arguments and
 * optional level values, shaped for Orleans serialization, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Orleans keys each member by its Id, so Ids must stay unique and unchanged; new members need new
/// numbers.
/// </summary>
[Serializable]
[GenerateSerializer]
public class AdventureOutcomeDto
{
    [Id(0)]
    public string PluginId { get; set; } = string.Empty;

    [Id(1)]
    public string PlaylistId { get; set; } = string.Empty;

    [Id(2)]
    public string? OutcomeFlavorId { get; set; }

    [Id(3)]
    public string? ResultTier { get; set; }

    [Id(4)]
    public string? CompletionKey { get; set; }

    [Id(5)]
    public string? FallbackCompletion { get; set; }

    [Id(6)]
    public long XpDelta { get; set; }

    [Id(7)]
    public long RequestedXpDelta { get; set; }

    [Id(8)]
    public int ScoreTotal { get; set; }

    [Id(9)]
    public int DurationSeconds { get; set; }

    [Id(10)]
    public bool WasClampedToLevelFloor { get; set; }

    /// <summary>
    /// Starts empty, so readers see no null unless assigned.
    /// </summary>
    [Id(11)]
    public Dictionary<string, string> TextArgs { get; set; } = [];

    /// <summary>
    /// Nullable, so null means not set rather than zero.
    /// </summary>
    [Id(12)]
    public int? CurrentLevel { get; set; }

    [Id(13)]
    public long? CurrentLevelStartExperience { get; set; }

    [Id(14)]
    public long? NextLevelExperience { get; set; }

    [Id(15)]
    public long? TotalExperienceAfter { get; set; }

    [Id(16)]
    public long? RemainingExperienceToNextLevel { get; set; }
}
