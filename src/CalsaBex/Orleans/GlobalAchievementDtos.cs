/*
 * Defines the achievement kind identifiers and the Orleans-serializable records used to request
 * progress, report state, log timeline events and track outside achievement sync.
 * GlobalAchievementKinds maps any casing or padding of a known kind to its canonical constant and
 * sorts the kinds into group arrays, which All concatenates. The remaining classes only carry
 * data. Their Id numbers fix field identity on the wire, and their Alias strings fix type
 * identity, so both must stay stable for stored or in-flight data to read back.
 */
using Orleans;
using System;
using System.Collections.Generic;

namespace CalsaBex.Orleans;

public static class GlobalAchievementKinds
{
    /// <summary>
    /// Kinds use two spellings, short words and dotted "global." ids; Normalize accepts either as
    /// long as the text matches a key below, ignoring case.
    /// </summary>
    public const string Create = "create";
    public const string Generate = "generate";
    public const string Execute = "execute";
    public const string Archive = "archive";
    public const string DailyCompletion = "daily-completion";
    public const string DailyPlatinum = "daily-platinum";
    public const string TokenConsumption = "token-consumption";
    public const string FirstGitTab = "global.first.git-tab";
    public const string FirstAiCommit = "global.first.ai-commit";
    public const string FirstMonoSpec = "global.first.monospec";
    public const string FirstTurboEngineDlc = "global.first.turbo-engine-dlc";
    public const string FirstMsStoreSponsor = "global.first.msstore-sponsor";
    public const string AiCommitCount = "global.ai-commit.count";
    public const string ReviewSubmissionCount = "global.review-submission.count";
    public const string ProjectCreated = "global.project.created";
    public const string MonoSpecProjectCreated = "global.project.monospec-created";
    public const string MonoSpecSubrepoCollaboration = "global.monospec.subrepo-collaboration";
    public const string GitCrossRepoCommitter = "global.git.cross-repo-committer";

    /// <summary>
    /// Case-insensitive keys map to the canonical constant, so "EXECUTE" resolves to "execute". A
    /// new kind must be added both here and to a group array, or Normalize and All will disagree.
    /// Indexer assignment overwrites silently, so two kinds differing only by case would collapse
    /// into one entry.
    /// </summary>
    private static readonly Dictionary<string, string> CanonicalLookup = new(StringComparer.OrdinalIgnoreCase)
    {
        [Create] = Create,
        [Generate] = Generate,
        [Execute] = Execute,
        [Archive] = Archive,
        [DailyCompletion] = DailyCompletion,
        [DailyPlatinum] = DailyPlatinum,
        [TokenConsumption] = TokenConsumption,
        [FirstGitTab] = FirstGitTab,
        [FirstAiCommit] = FirstAiCommit,
        [FirstMonoSpec] = FirstMonoSpec,
        [FirstTurboEngineDlc] = FirstTurboEngineDlc,
        [FirstMsStoreSponsor] = FirstMsStoreSponsor,
        [AiCommitCount] = AiCommitCount,
        [ReviewSubmissionCount] = ReviewSubmissionCount,
        [ProjectCreated] = ProjectCreated,
        [MonoSpecProjectCreated] = MonoSpecProjectCreated,
        [MonoSpecSubrepoCollaboration] = MonoSpecSubrepoCollaboration,
        [GitCrossRepoCommitter] = GitCrossRepoCommitter,
    };

    /// <summary>
    /// The group arrays split the 18 kinds into 4 lifecycle, 2 daily, 1 token, 5 first-experience
    /// and 6 product-behavior entries.
    /// </summary>
    public static readonly string[] ProposalLifecycle =
    [
        Create,
        Generate,
        Execute,
        Archive,
    ];

    public static readonly string[] DailyAccumulation =
    [
        DailyCompletion,
        DailyPlatinum,
    ];

    public static readonly string[] TokenEconomy =
    [
        TokenConsumption,
    ];

    public static readonly string[] FirstExperiences =
    [
        FirstGitTab,
        FirstAiCommit,
        FirstMonoSpec,
        FirstTurboEngineDlc,
        FirstMsStoreSponsor,
    ];

    public static readonly string[] ProductBehavior =
    [
        AiCommitCount,
        ReviewSubmissionCount,
        ProjectCreated,
        MonoSpecProjectCreated,
        MonoSpecSubrepoCollaboration,
        GitCrossRepoCommitter,
    ];

    /// <summary>
    /// Spreads the groups in this order, giving 18 entries that match the 18 lookup keys.
    /// </summary>
    public static readonly string[] All =
    [
        .. ProposalLifecycle,
        .. DailyAccumulation,
        .. TokenEconomy,
        .. FirstExperiences,
        .. ProductBehavior,
    ];

    /// <summary>
    /// True for any known kind in any casing, with or without surrounding whitespace.
    /// </summary>
    public static bool IsSupported(string? value) => Normalize(value) is not null;

    public static string? Normalize(string? value)
    {
        // Null, empty or whitespace-only input returns null before the lookup.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Trimming comes first, so "  Archive " yields "archive"; any unknown text yields null.
        return CanonicalLookup.TryGetValue(value.Trim(), out var normalized)
            ? normalized
            : null;
    }
}

/// <summary>
/// Holds the progress of one achievement kind: counters, milestone position, reward totals, and the
/// same display keys and first-experience flag that GlobalAchievementDefinition carries. Aliases
/// use a "PCode.Orleans." prefix rather than the namespace, so moving the class does not change its
/// wire identity.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementTrack")]
public sealed class GlobalAchievementTrack
{
    /// <summary>
    /// Ids 0 to 20 are this type's field identities; new fields take the next unused number, and
    /// existing ones must not be renumbered.
    /// </summary>
    [Id(0)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(1)]
    public int LifetimeCount { get; set; }

    /// <summary>
    /// Milestone values are nullable, so having no milestone is kept distinct from a milestone of
    /// 0.
    /// </summary>
    [Id(2)]
    public int? LastCompletedMilestone { get; set; }

    [Id(3)]
    public int? NextMilestone { get; set; }

    [Id(4)]
    public int CurrentMilestoneFloor { get; set; }

    [Id(5)]
    public int ProgressInCurrentMilestone { get; set; }

    [Id(6)]
    public int? ProgressTarget { get; set; }

    [Id(7)]
    public bool CompletedAllMilestones { get; set; }

    [Id(8)]
    public long RewardPerMilestone { get; set; }

    [Id(9)]
    public long TotalRewardEarned { get; set; }

    [Id(10)]
    public long? LastRewardAmount { get; set; }

    [Id(11)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// The raw-progress fields are long and nullable, separate from the int counters, matching the
    /// long TokenCount in the token request below.
    /// </summary>
    [Id(12)]
    public long? RawProgressValue { get; set; }

    [Id(13)]
    public long? ProgressUnitSize { get; set; }

    [Id(14)]
    public long? RemainingRawProgressToNextMilestone { get; set; }

    [Id(15)]
    public string GroupKey { get; set; } = string.Empty;

    [Id(16)]
    public string CategoryKey { get; set; } = string.Empty;

    [Id(17)]
    public string NameKey { get; set; } = string.Empty;

    [Id(18)]
    public string SourceHintKey { get; set; } = string.Empty;

    [Id(19)]
    public DateTime? CompletedAtUtc { get; set; }

    [Id(20)]
    public bool IsFirstExperience { get; set; }
}

/// <summary>
/// One milestone event; SourceKind is "global-milestone" unless a caller sets it.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementNotification")]
public sealed class GlobalAchievementNotification
{
    [Id(0)]
    public string NotificationId { get; set; } = string.Empty;

    [Id(1)]
    public string SourceKind { get; set; } = "global-milestone";

    [Id(2)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(3)]
    public int LifetimeCount { get; set; }

    [Id(4)]
    public int CompletedMilestone { get; set; }

    [Id(5)]
    public long RewardAmount { get; set; }

    [Id(6)]
    public int? NextMilestone { get; set; }

    [Id(7)]
    public bool CompletedAllMilestones { get; set; }

    [Id(8)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(9)]
    public long? ProgressUnitSize { get; set; }

    [Id(10)]
    public long? RemainingRawProgressToNextMilestone { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementSnapshot")]
public sealed class GlobalAchievementSnapshot
{
    /// <summary>
    /// A snapshot built without a UserId refers to this fixed single-user id.
    /// </summary>
    [Id(0)]
    public string UserId { get; set; } = "__global_single_user__";

    [Id(1)]
    public DateTime? UpdatedAtUtc { get; set; }

    [Id(2)]
    public long TotalRewardEarned { get; set; }

    /// <summary>
    /// The lists start empty, so consumers can enumerate a fresh snapshot without null checks.
    /// </summary>
    [Id(3)]
    public List<GlobalAchievementTrack> Tracks { get; set; } = [];

    [Id(4)]
    public GlobalAchievementNotification? LatestNotification { get; set; }

    [Id(5)]
    public List<AchievementProductBehaviorGroup> ProductBehaviorGroups { get; set; } = [];

    [Id(6)]
    public AchievementUnlockContext? LatestUnlock { get; set; }

    /// <summary>
    /// IsStale and ErrorMessageKey let a snapshot flag outdated or failed data alongside whatever
    /// tracks it still holds.
    /// </summary>
    [Id(7)]
    public bool IsStale { get; set; }

    [Id(8)]
    public string? ErrorMessageKey { get; set; }
}

/// <summary>
/// A completed milestone paired with its outside achievement id, ready to be pushed.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementSteamSyncCandidate")]
public sealed class GlobalAchievementSteamSyncCandidate
{
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    [Id(2)]
    public int CompletedMilestone { get; set; }

    [Id(3)]
    public DateTime? CompletedAtUtc { get; set; }
}

/// <summary>
/// Sync bookkeeping per achievement: Status starts as "pending", and AttemptCount starts at 0.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementSteamSyncEntry")]
public sealed class GlobalAchievementSteamSyncEntry
{
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    [Id(2)]
    public string Status { get; set; } = "pending";

    [Id(3)]
    public DateTime? LastAttemptAtUtc { get; set; }

    [Id(4)]
    public DateTime? LastSuccessAtUtc { get; set; }

    [Id(5)]
    public int AttemptCount { get; set; }

    [Id(6)]
    public string? LastErrorSummary { get; set; }
}

/// <summary>
/// Reports one sync attempt's outcome; ErrorSummary is optional and nullable.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementSteamSyncResultRequest")]
public sealed class GlobalAchievementSteamSyncResultRequest
{
    [Id(0)]
    public string LocalAchievementId { get; set; } = string.Empty;

    [Id(1)]
    public string SteamAchievementId { get; set; } = string.Empty;

    [Id(2)]
    public bool Succeeded { get; set; }

    [Id(3)]
    public DateTime AttemptedAtUtc { get; set; }

    [Id(4)]
    public string? ErrorSummary { get; set; }
}

/// <summary>
/// MetadataJson defaults to "{}", so an unset value is still a valid empty JSON object.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementTimelineEventRequest")]
public sealed class GlobalAchievementTimelineEventRequest
{
    [Id(0)]
    public string Code { get; set; } = string.Empty;

    [Id(1)]
    public string SourceEventId { get; set; } = string.Empty;

    [Id(2)]
    public string SourceDedupeKey { get; set; } = string.Empty;

    [Id(3)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(4)]
    public string MetadataJson { get; set; } = "{}";
}

[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementDefinition")]
public sealed class GlobalAchievementDefinition
{
    [Id(0)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(1)]
    public string GroupKey { get; set; } = string.Empty;

    [Id(2)]
    public string CategoryKey { get; set; } = string.Empty;

    [Id(3)]
    public string NameKey { get; set; } = string.Empty;

    [Id(4)]
    public string SourceHintKey { get; set; } = string.Empty;

    [Id(5)]
    public bool IsFirstExperience { get; set; }
}

/// <summary>
/// ProgressDelta defaults to 1, so a request that sets only the type, dedupe key and time counts as
/// one step.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementProgressRequest")]
public sealed class GlobalAchievementProgressRequest
{
    [Id(0)]
    public string AchievementType { get; set; } = string.Empty;

    [Id(1)]
    public string SourceDedupeKey { get; set; } = string.Empty;

    [Id(2)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(3)]
    public int ProgressDelta { get; set; } = 1;
}

/// <summary>
/// Carries no AchievementType, and TokenCount is a long, unlike the int ProgressDelta of the
/// general progress request.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.GlobalAchievementTokenConsumptionRequest")]
public sealed class GlobalAchievementTokenConsumptionRequest
{
    [Id(0)]
    public string SourceDedupeKey { get; set; } = string.Empty;

    [Id(1)]
    public DateTime OccurredAtUtc { get; set; }

    [Id(2)]
    public long TokenCount { get; set; }
}
