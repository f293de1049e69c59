/*
 * Holds a fixed, static table of daily achievement definitions and answers lookups against it.
 * Each definition pairs a canonical key with a group and sort position, a goal type, a
 * localization name key, a target, and two parallel lists in which the threshold at index i earns
 * the reward at index i. The table is built once, when the class is first used, and indexed by
 * canonical key ignoring case. Get uses the key as given and throws when it is unknown. TryGet
 * first passes the key through DailyAchievementKinds.Normalize and reports failure instead of
 * throwing. BuildRewardLadder and ResolveReward both read the parallel lists by position.
 */
using System.Linq;

namespace CalsaBex.Orleans;

public static class DailyAchievementCatalog
{
    /// <summary>
    /// All exposes the entries in this order. Every CanonicalKey must be unique ignoring case: the
    /// dictionary below is built from this array during static initialization, and a duplicate
    /// would make the first use of the class fail. Each Thresholds list must stay aligned, entry
    /// for entry, with its RewardAmounts list.
    /// </summary>
    private static readonly DailyAchievementDefinition[] Definitions =
    [
        CreateCheckpointDefinition("daily.proposal.create", "proposal-lifecycle", 1, 10, "statusBar.dailyAchievements.items.daily.proposal.create.label", "create"),
        CreateProductDefinition(
            "daily.proposal.create.cli",
            "proposal-lifecycle",
            1,
            15,
            "one-time",
            "statusBar.dailyAchievements.items.daily.proposal.cliCreate.label",
            1,
            [1],
            [100_000_000L],
            "statusBar.dailyAchievements.hints.proposal.cliCreate"),
        CreateCheckpointDefinition("daily.proposal.generate", "proposal-lifecycle", 1, 20, "statusBar.dailyAchievements.items.daily.proposal.generate.label", "generate"),
        CreateCheckpointDefinition("daily.proposal.execute", "proposal-lifecycle", 1, 30, "statusBar.dailyAchievements.items.daily.proposal.execute.label", "execute"),
        CreateCheckpointDefinition("daily.proposal.archive", "proposal-lifecycle", 1, 40, "statusBar.dailyAchievements.items.daily.proposal.archive.label", "archive"),
        new DailyAchievementDefinition
        {
            CanonicalKey = "daily.agent.complete",
            GroupKey = "agent-output",
            GroupOrder = 2,
            SortOrder = 50,
            GoalType = "checkpoint",
            NameKey = "statusBar.dailyAchievements.items.daily.agent.complete.label",
            Target = 5,
            Thresholds = [1, 2, 3, 4, 5],
            RewardAmounts = [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L]
        },
        new DailyAchievementDefinition
        {
            CanonicalKey = "daily.tool.calls",
            GroupKey = "tool-activity",
            GroupOrder = 3,
            SortOrder = 60,
            GoalType = "threshold",
            NameKey = "statusBar.dailyAchievements.items.daily.tool.calls.label",
            Target = 100,
            Thresholds = [25, 50, 75, 100],
            RewardAmounts = [15_000_000L, 20_000_000L, 25_000_000L, 40_000_000L]
        },
        new DailyAchievementDefinition
        {
            CanonicalKey = "daily.full.cycle",
            GroupKey = "cycle-closure",
            GroupOrder = 4,
            SortOrder = 70,
            GoalType = "one-time",
            NameKey = "statusBar.dailyAchievements.items.daily.full.cycle.label",
            Target = 1,
            Thresholds = [1],
            RewardAmounts = [120_000_000L]
        },
        new DailyAchievementDefinition
        {
            CanonicalKey = "daily.multi.hero",
            GroupKey = "orchestration",
            GroupOrder = 5,
            SortOrder = 80,
            GoalType = "threshold",
            NameKey = "statusBar.dailyAchievements.items.daily.multi.hero.label",
            Target = 5,
            Thresholds = [1, 2, 3, 4, 5],
            RewardAmounts = [10_000_000L, 20_000_000L, 30_000_000L, 40_000_000L, 50_000_000L]
        },
        new DailyAchievementDefinition
        {
            CanonicalKey = "daily.general.complete",
            GroupKey = "grand-completion",
            GroupOrder = 6,
            SortOrder = 90,
            GoalType = "one-time",
            NameKey = "statusBar.dailyAchievements.items.daily.general.complete.label",
            Target = 8,
            Thresholds = [8],
            RewardAmounts = [200_000_000L],
            LegacyAliases = ["dialy.gerneral.complete"]
        },
        CreateProductDefinition(
            "daily.project.multi-advance",
            "project-advancement",
            30,
            300,
            "threshold",
            "statusBar.dailyAchievements.items.daily.project.multiAdvance.label",
            5,
            [2, 3, 5],
            [10_000_000L, 20_000_000L, 50_000_000L],
            "statusBar.dailyAchievements.hints.project.multiAdvance"),
        CreateProductDefinition(
            "daily.monospec.cross-repo-advance",
            "project-advancement",
            30,
            310,
            "threshold",
            "statusBar.dailyAchievements.items.daily.monospec.crossRepoAdvance.label",
            10,
            [1, 3, 5, 8, 10],
            [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L],
            "statusBar.dailyAchievements.hints.monospec.crossRepoAdvance"),
        CreateProductDefinition(
            "daily.standard-wording.calibration",
            "standard-wording-calibration",
            40,
            400,
            "threshold",
            "statusBar.dailyAchievements.items.daily.standardWording.calibration.label",
            10,
            [1, 3, 5, 8, 10],
            [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L],
            "statusBar.dailyAchievements.hints.standardWording.calibration"),
        CreateProductDefinition(
            "daily.review.submission",
            "review-submissions",
            50,
            500,
            "threshold",
            "statusBar.dailyAchievements.items.daily.review.submission.label",
            10,
            [1, 3, 5, 8, 10],
            [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L],
            "statusBar.dailyAchievements.hints.review.submission"),
        CreateProductDefinition(
            "daily.monospec.detected",
            "monospec",
            60,
            600,
            "one-time",
            "statusBar.dailyAchievements.items.daily.monospec.detected.label",
            1,
            [1],
            [0L],
            "statusBar.dailyAchievements.hints.monospec.detected",
            isBadgeOnly: true),
        CreateProductDefinition(
            "daily.monospec.subrepo-collaborator",
            "monospec",
            60,
            610,
            "threshold",
            "statusBar.dailyAchievements.items.daily.monospec.subrepoCollaborator.label",
            5,
            [2, 3, 5],
            [10_000_000L, 20_000_000L, 50_000_000L],
            "statusBar.dailyAchievements.hints.monospec.subrepoCollaborator"),
        CreateProductDefinition(
            "daily.monospec.archive-auto-commit",
            "monospec",
            60,
            620,
            "threshold",
            "statusBar.dailyAchievements.items.daily.monospec.archiveAutoCommit.label",
            10,
            [1, 3, 5, 8, 10],
            [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L],
            "statusBar.dailyAchievements.hints.monospec.archiveAutoCommit"),
        CreateProductDefinition(
            "daily.git.ai-commit-generation",
            "git-operations",
            70,
            700,
            "threshold",
            "statusBar.dailyAchievements.items.daily.git.aiCommitGeneration.label",
            10,
            [1, 3, 5, 8, 10],
            [10_000_000L, 10_000_000L, 15_000_000L, 15_000_000L, 30_000_000L],
            "statusBar.dailyAchievements.hints.git.aiCommitGeneration")
    ];

    /// <summary>
    /// Only canonical keys are indexed. LegacyAliases are not entries here, so an alias finds
    /// nothing unless it has been turned into a canonical key before it reaches this dictionary.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DailyAchievementDefinition> DefinitionsByKey =
        Definitions.ToDictionary(item => item.CanonicalKey, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the array in declaration order; nothing here sorts by GroupOrder or SortOrder.
    /// </summary>
    public static IReadOnlyList<DailyAchievementDefinition> All => Definitions;

    /// <summary>
    /// Looks the key up with no normalization beyond ignoring case, so a key that only TryGet's
    /// normalization would map to a canonical key throws here. The dictionary rejects a null key
    /// with ArgumentNullException rather than KeyNotFoundException.
    /// </summary>
    public static DailyAchievementDefinition Get(string key)
    {
        if (!DefinitionsByKey.TryGetValue(key, out var definition))
        {
            throw new KeyNotFoundException($"Unknown daily achievement key '{key}'.");
        }

        return definition;
    }

    public static bool TryGet(string key, out DailyAchievementDefinition definition)
    {
        // Normalize may return null, which is treated as an unknown key and never passed to the
        // dictionary.
        var normalized = DailyAchievementKinds.Normalize(key);
        if (normalized != null && DefinitionsByKey.TryGetValue(normalized, out definition!))
        {
            return true;
        }

        // On failure the out value is null despite its non-nullable type, so callers must check
        // the return value before using it.
        definition = null!;
        return false;
    }

    /// <summary>
    /// Pairs thresholds with rewards by index. Zip stops at the shorter list, so unmatched trailing
    /// entries are dropped silently. For daily.tool.calls this yields four steps: 25 → 15,000,000,
    /// 50 → 20,000,000, 75 → 25,000,000 and 100 → 40,000,000. A new list is built on each call.
    /// </summary>
    public static IReadOnlyList<DailyAchievementRewardStep> BuildRewardLadder(DailyAchievementDefinition definition)
    {
        return definition.Thresholds
            .Zip(definition.RewardAmounts, (threshold, rewardAmount) => new DailyAchievementRewardStep
            {
                Threshold = threshold,
                RewardAmount = rewardAmount
            })
            .ToList();
    }

    /// <summary>
    /// Only an exact threshold match earns a reward, and any value between or beyond the steps
    /// returns 0. For daily.tool.calls, 50 returns 20,000,000 while 60 returns 0. A result of 0 is
    /// ambiguous, because the badge-only daily.monospec.detected also returns 0 for its one real
    /// threshold.
    /// </summary>
    public static long ResolveReward(DailyAchievementDefinition definition, int threshold)
    {
        for (var index = 0; index < definition.Thresholds.Count; index += 1)
        {
            if (definition.Thresholds[index] == threshold)
            {
                // Relies on RewardAmounts having an entry at every index of Thresholds.
                return definition.RewardAmounts[index];
            }
        }

        return 0L;
    }

    /// <summary>
    /// Builds the shared shape for the four proposal-lifecycle steps. Each has ten checkpoints, 1
    /// through 10: the first nine pay 10,000,000 each and the tenth pays 110,000,000, so reaching
    /// all ten totals 200,000,000. The single legacy alias is the short step name. CategoryKey,
    /// SourceHintKey and IsBadgeOnly are not set here, unlike in CreateProductDefinition.
    /// </summary>
    private static DailyAchievementDefinition CreateCheckpointDefinition(
        string canonicalKey,
        string groupKey,
        int groupOrder,
        int sortOrder,
        string nameKey,
        string legacyAlias)
    {
        return new DailyAchievementDefinition
        {
            CanonicalKey = canonicalKey,
            GroupKey = groupKey,
            GroupOrder = groupOrder,
            SortOrder = sortOrder,
            GoalType = "checkpoint",
            NameKey = nameKey,
            Target = 10,
            Thresholds = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10],
            RewardAmounts = [10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 10_000_000L, 110_000_000L],
            LegacyAliases = [legacyAlias]
        };
    }

    /// <summary>
    /// Copies groupKey into CategoryKey as well and records a source hint key, but sets no legacy
    /// aliases. Target is stored as given and is not checked against the thresholds; in every entry
    /// above it equals the last threshold. Only daily.monospec.detected passes isBadgeOnly, and it
    /// has a single zero reward.
    /// </summary>
    private static DailyAchievementDefinition CreateProductDefinition(
        string canonicalKey,
        string groupKey,
        int groupOrder,
        int sortOrder,
        string goalType,
        string nameKey,
        int target,
        IReadOnlyList<int> thresholds,
        IReadOnlyList<long> rewards,
        string sourceHintKey,
        bool isBadgeOnly = false)
    {
        return new DailyAchievementDefinition
        {
            CanonicalKey = canonicalKey,
            GroupKey = groupKey,
            CategoryKey = groupKey,
            GroupOrder = groupOrder,
            SortOrder = sortOrder,
            GoalType = goalType,
            NameKey = nameKey,
            Target = target,
            Thresholds = thresholds,
            RewardAmounts = rewards,
            SourceHintKey = sourceHintKey,
            IsBadgeOnly = isBadgeOnly
        };
    }
}
