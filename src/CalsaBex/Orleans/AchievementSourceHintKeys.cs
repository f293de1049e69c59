/*
 * Dotted string keys for achievement hints. Each is a constant, the daily ones under one shared
 * prefix and the global ones under another. All gathers every key into one read-only list, so
 * callers can walk or check the full set without naming each constant.
 */
namespace CalsaBex.Orleans;

public static class AchievementSourceHintKeys
{
    /// <summary>
    /// Nine daily keys follow, each ending in a segment that names the behaviour behind the hint.
    /// </summary>
    public const string DailyProposalCliCreate = "statusBar.dailyAchievements.hints.proposal.cliCreate";
    public const string DailyProjectMultiAdvance = "statusBar.dailyAchievements.hints.project.multiAdvance";
    public const string DailyMonoSpecCrossRepoAdvance = "statusBar.dailyAchievements.hints.monospec.crossRepoAdvance";
    public const string DailyStandardWordingCalibration = "statusBar.dailyAchievements.hints.standardWording.calibration";
    public const string DailyReviewSubmission = "statusBar.dailyAchievements.hints.review.submission";
    public const string DailyMonoSpecDetected = "statusBar.dailyAchievements.hints.monospec.detected";
    public const string DailyMonoSpecSubrepoCollaborator = "statusBar.dailyAchievements.hints.monospec.subrepoCollaborator";
    public const string DailyMonoSpecArchiveAutoCommit = "statusBar.dailyAchievements.hints.monospec.archiveAutoCommit";
    public const string DailyGitAiCommitGeneration = "statusBar.dailyAchievements.hints.git.aiCommitGeneration";

    /// <summary>
    /// Ten global keys follow. Their middle segment uses the statusBar.globalAchievements prefix
    /// instead of the daily one.
    /// </summary>
    public const string GlobalGitTabOpen = "statusBar.globalAchievements.hints.gitTab.open";
    public const string GlobalGitAiCommit = "statusBar.globalAchievements.hints.git.aiCommit";
    public const string GlobalProjectCreated = "statusBar.globalAchievements.hints.project.created";
    public const string GlobalTurboEngineDlcActive = "statusBar.globalAchievements.hints.turboEngineDlc.active";
    public const string GlobalMsStoreSponsorActive = "statusBar.globalAchievements.hints.msStoreSponsor.active";
    public const string GlobalReviewSubmission = "statusBar.globalAchievements.hints.review.submission";
    public const string GlobalMonoSpecCreated = "statusBar.globalAchievements.hints.monospec.created";
    public const string GlobalMonoSpecDetected = "statusBar.globalAchievements.hints.monospec.detected";
    public const string GlobalMonoSpecSubrepoCollaboration = "statusBar.globalAchievements.hints.monospec.subrepoCollaboration";
    public const string GlobalGitCrossRepo = "statusBar.globalAchievements.hints.git.crossRepo";

    /// <summary>
    /// Holds all nineteen constants, the nine daily and then the ten global, each group sorted
    /// alphabetically by member name rather than in declaration order. A new constant has to be
    /// added here by hand or it is left out of All.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        DailyGitAiCommitGeneration,
        DailyMonoSpecArchiveAutoCommit,
        DailyMonoSpecCrossRepoAdvance,
        DailyMonoSpecDetected,
        DailyMonoSpecSubrepoCollaborator,
        DailyProjectMultiAdvance,
        DailyProposalCliCreate,
        DailyReviewSubmission,
        DailyStandardWordingCalibration,
        GlobalGitAiCommit,
        GlobalGitCrossRepo,
        GlobalGitTabOpen,
        GlobalMonoSpecCreated,
        GlobalMonoSpecDetected,
        GlobalMonoSpecSubrepoCollaboration,
        GlobalMsStoreSponsorActive,
        GlobalProjectCreated,
        GlobalReviewSubmission,
        GlobalTurboEngineDlcActive
    ];
}
