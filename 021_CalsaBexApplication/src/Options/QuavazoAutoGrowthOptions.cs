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
    /// Online minutes at which a milestone reward is granted.
    /// </summary>
    public List<int>? MilestoneMinutes { get; set; } = [1, 2, 5, 10, 20, 30, 45, 60, 90, 120, 180, 240, 300];

    /// <summary>
    /// The reward of each milestone, paired with <see cref="MilestoneMinutes"/> by index.
    /// </summary>
    public List<long>? MilestoneRewardAmounts { get; set; } =
    [
        1_000_000L, 2_000_000L, 3_000_000L, 4_000_000L, 5_000_000L, 5_000_000L, 6_000_000L, 7_000_000L, 8_000_000L,
        9_000_000L, 15_000_000L, 17_000_000L, 18_000_000L
    ];
}
