/*
 * Carries the settings that HeroProgressionProfile.Create turns into grant limits and a level
 * curve: scalar targets and limits, plus stage ranges that each have a budget share and a weight
 * exponent.
 */
namespace CalsaBex.DomainServices;

public sealed class HeroProgressionConfiguration
{
    public const string SectionName = "App:HeroProgression";

    public long DailyTargetExperienceM { get; set; }

    public int DaysToMaximumLevel { get; set; }

    public long RawExperiencePerStoredExperienceM { get; set; }

    public long DailyExperienceGainLimitM { get; set; }

    public long HourlyExperienceGainLimitM { get; set; }

    public int Version { get; set; }

    public List<HeroProgressionStageConfiguration> Stages { get; set; } = new();
}

public sealed class HeroProgressionStageConfiguration
{
    public int StartLevel { get; set; }

    public int EndLevel { get; set; }

    public int BudgetSharePercent { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Create treats exponents below 1 as 1, so the default of 1.2 gives later levels in a stage
    /// slightly larger steps.
    /// </summary>
    public double WeightExponent { get; set; } = 1.2d;
}
