/*
 * Orleans-serialized snapshot of one hero as a dungeon member. It holds identity, executor type,
 * enabled and missing flags, and the precomputed level and experience figures.
 */
using Orleans;
using Orleans.Serialization;
using CalsaBex.Models;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.HeroDungeonMemberState")]
public class HeroDungeonMemberState
{
    [Id(0)]
    public Guid HeroId { get; set; }

    [Id(1)]
    public string Name { get; set; } = string.Empty;

    [Id(2)]
    public string? Icon { get; set; }

    [Id(3)]
    public string? Description { get; set; }

    [Id(4)]
    public AIProviderType ExecutorType { get; set; }

    [Id(5)]
    public bool IsEnabled { get; set; }

    [Id(6)]
    public bool IsMissing { get; set; }

    [Id(7)]
    public string? HeroKey { get; set; }

    /// <summary>
    /// CurrentLevel defaults to 1, while every other numeric field defaults to zero.
    /// </summary>
    [Id(8)]
    public int CurrentLevel { get; set; } = 1;

    [Id(9)]
    public long TotalExperience { get; set; }

    [Id(10)]
    public long CurrentLevelStartExperience { get; set; }

    [Id(11)]
    public long NextLevelExperience { get; set; }

    [Id(12)]
    public double ExperienceProgressPercent { get; set; }

    [Id(13)]
    public long RemainingExperienceToNextLevel { get; set; }
}
