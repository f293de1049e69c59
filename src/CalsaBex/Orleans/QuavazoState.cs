/*
 * Groups string constants used by daily achievement and presence code: the single viewer id,
 * achievement group keys, notification sources, online growth states and goal types. All values
 * are lowercase; multiword values are hyphenated, except the viewer id.
 */
namespace CalsaBex.Orleans;

public static class QuavazoPresenceScope
{
    /// <summary>
    /// UserPoints types default their UserId to this same literal, so changing it here alone makes
    /// the two disagree.
    /// </summary>
    public const string GlobalViewerId = "__global_single_user__";
}

public static class DailyAchievementGroupKeys
{
    public const string ProposalLifecycle = "proposal-lifecycle";
    public const string AgentOutput = "agent-output";
    public const string ToolActivity = "tool-activity";
    public const string CycleClosure = "cycle-closure";
    public const string Orchestration = "orchestration";
    public const string GrandCompletion = "grand-completion";
    public const string ProjectAdvancement = "project-advancement";
    public const string StandardWordingCalibration = "standard-wording-calibration";
    public const string ReviewSubmissions = "review-submissions";
    /// <summary>
    /// The value is monospec, with no hyphen, unlike the other multiword keys.
    /// </summary>
    public const string MonoSpec = "monospec";
    public const string GitOperations = "git-operations";
}

public static class DailyAchievementNotificationSources
{
    public const string Proposal = "proposal";
    public const string DailyAchievement = "daily-achievement";
    public const string OnlineGrowth = "online-growth";
}

public static class DailyAchievementOnlineGrowthStates
{
    public const string Available = "available";
    public const string Empty = "empty";
    public const string Unavailable = "unavailable";
}

public static class DailyAchievementGoalTypes
{
    public const string Checkpoint = "checkpoint";
    public const string Threshold = "threshold";
    public const string OneTime = "one-time";
}
