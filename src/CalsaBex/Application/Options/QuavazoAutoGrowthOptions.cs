namespace CalsaBex.Application.Options;

/// <summary>
/// The QuavaZo auto-growth plan, bound from the "App:QuavazoAutoGrowth" configuration section and
/// checked at start by PCodeApplicationModule: the milestone minutes must be the shipped schedule,
/// one reward per milestone, the first ten rewards total half of the daily cap and all of them the
/// whole 100M cap.
/// </summary>
public sealed class QuavazoAutoGrowthOptions
{
    /// <summary>
    /// Seconds without a heartbeat after which the online-minute count pauses.
    /// </summary>
    public int PausedThresholdSeconds { get; set; } = 120;

    /// <summary>
    /// The most auto-growth one user can earn in a UTC day.
    /// </summary>
    public long DailyCap { get; set; } = 100_000_000L;

    /// <summary>
    /// Online minutes at which a milestone reward is granted. The schedule comes from the settings
    /// only: the configuration binder appends bound items to a list that already has some.
    /// </summary>
    public List<int>? MilestoneMinutes { get; set; }

    /// <summary>
    /// The reward of each milestone, paired with <see cref="MilestoneMinutes"/> by index.
    /// </summary>
    public List<long>? MilestoneRewardAmounts { get; set; }
}
