/*
 * Converts token counts from executions into stored hero experience and maps total experience onto
 * levels 1 to 1000. A shared profile, rebuilt by Configure and read through the static properties,
 * holds the conversion ratio, the hourly and daily grant limits and a cumulative threshold table.
 * The table is built by splitting the level 1000 total across the configured stages by budget
 * share, then across each stage's levels with increasing weights. Grants pass from raw experience
 * through ConvertRawExperienceToStoredExperience and ApplyCappedStoredExperience. The second
 * carries a raw remainder and mutable hour and day counters between calls, so each call's output
 * remainder and the same window state must feed the next. The summary methods look levels up in
 * the threshold table and report progress toward the next threshold.
 */
using System.Linq;

namespace CalsaBex.DomainServices;

/// <summary>
/// Computes stored experience from raw token experience. The target curve is
/// governed by <see cref="HeroProgressionConfiguration"/>.
/// </summary>
public static class HeroProgressionCalculator
{
    /// <summary>
    /// Levels run from MinimumLevel to MaximumLevel inclusive, and the threshold table has one
    /// entry per level, indexed by level minus one.
    /// </summary>
    public const int MinimumLevel = 1;
    public const int MaximumLevel = 1000;
    /// <summary>
    /// BaseCompletionExperience is only copied into the event breakdown by CreateExecutionEvent and
    /// is not added to any granted amount here.
    /// </summary>
    public const long BaseCompletionExperience = 40L;
    /// <summary>
    /// Tool experience is 4 per call up to a cap of 180, so 45 calls reach the cap.
    /// </summary>
    public const long ToolExperiencePerCall = 4L;
    public const long MaximumToolExperience = 180L;
    public const long MinimumCurveAnchorXp = 146_000L;

    /// <summary>
    /// The whole profile is built first and the reference is swapped inside the lock, so readers
    /// see either the old profile or the new one. If Create throws on invalid stages, the
    /// assignment never happens and the previous profile stays in effect. A null configuration
    /// falls back to defaults.
    /// </summary>
    public static void Configure(HeroProgressionConfiguration configuration)
    {
        lock (ProfileLock)
        {
            _profile = HeroProgressionProfile.Create(configuration ?? new HeroProgressionConfiguration());
        }
    }

    /// <summary>
    /// Restores the profile built from a default configuration, the same one the static initializer
    /// creates.
    /// </summary>
    public static void ResetConfiguration()
    {
        Configure(new HeroProgressionConfiguration());
    }

    /// <summary>
    /// These properties read _profile on each access, so a Configure call between two reads can
    /// yield values from different profiles.
    /// </summary>
    public static long DailyTargetExperienceM => _profile.DailyTargetExperienceM;

    public static int ProgressionVersion => _profile.Version;

    public static long RawExperiencePerStoredExperienceM => _profile.RawExperiencePerStoredExperienceM;

    public static long DailyExperienceGainLimitM => _profile.DailyExperienceGainLimitM;

    public static long HourlyExperienceGainLimitM => _profile.HourlyExperienceGainLimitM;

    public static long Level1000TotalExperienceM => _profile.Level1000TotalExperienceM;

    /// <summary>
    /// Builds the record of one finished execution, storing negative token and tool counts as zero
    /// and trimming the ids (Trim throws on null). The granted amounts are the plain token-based
    /// conversion, with no window caps and no carried remainder, because the caps apply only in
    /// ApplyCappedStoredExperience.
    /// </summary>
    public static HeroProgressionEvent CreateExecutionEvent(
        string heroId,
        string executionMessageId,
        int toolCallCount,
        long totalTokens,
        DateTime completedAtUtc)
    {
        var normalizedTokens = Math.Max(0L, totalTokens);
        var toolExperience = CalculateToolExperience(toolCallCount);
        // TokenExperience is the floored quotient of tokens by the ratio, so 2,500 tokens at a
        // ratio of 1,000 give 2, the same as GrantedExperience.
        var tokenExperience = CalculateTokenExperience(normalizedTokens);
        var rawExperience = CalculateRawExperienceGain(toolCallCount, normalizedTokens);
        // The remainder is discarded here, so a single event carries no fractional experience
        // forward.
        var storedExperience = ConvertRawExperienceToStoredExperience(rawExperience, out _);

        return new HeroProgressionEvent
        {
            HeroId = heroId.Trim(),
            ExecutionMessageId = executionMessageId.Trim(),
            CompletedAtUtc = completedAtUtc,
            ToolCallCount = Math.Max(0, toolCallCount),
            TotalTokens = normalizedTokens,
            BaseExperience = BaseCompletionExperience,
            ToolExperience = toolExperience,
            TokenExperience = tokenExperience,
            GrantedExperience = storedExperience,
            GrantedRawExperience = rawExperience
        };
    }

    /// <summary>
    /// Returns the profile's level 1000 total whatever the argument, so the anchor depends only on
    /// configuration.
    /// </summary>
    public static long DetermineCurveAnchor(long highestHeroExperience)
    {
        return Level1000TotalExperienceM;
    }

    public static long CalculateExperienceGain(HeroExecutionStatistic statistic)
    {
        ArgumentNullException.ThrowIfNull(statistic);

        return CalculateExperienceGain(statistic.ToolCallCount, statistic.TotalTokens);
    }

    /// <summary>
    /// This is the uncapped conversion: the raw gain is divided by the ratio and the remainder is
    /// dropped, so 2,500 tokens at a ratio of 1,000 give 2.
    /// </summary>
    public static long CalculateExperienceGain(
        int toolCallCount,
        long totalTokens)
    {
        return ConvertRawExperienceToStoredExperience(
            CalculateRawExperienceGain(toolCallCount, totalTokens),
            out _);
    }

    public static long CalculateRawExperienceGain(
        int toolCallCount,
        long totalTokens)
    {
        return Math.Max(0L, totalTokens);
    }

    /// <summary>
    /// Splits raw experience into whole stored units and a leftover, so 2,500 raw at a ratio of
    /// 1,000 return 2 with rawRemainder 500. The profile keeps the ratio at 1 or more, so the
    /// division is never by zero, and negative raw input counts as zero.
    /// </summary>
    public static long ConvertRawExperienceToStoredExperience(
        long rawExperience,
        out long rawRemainder)
    {
        var normalizedRawExperience = Math.Max(0L, rawExperience);
        var raw = RawExperiencePerStoredExperienceM;
        rawRemainder = normalizedRawExperience % raw;
        return normalizedRawExperience / raw;
    }

    /// <summary>
    /// Negative counts count as zero, so 10 calls give 40, while 50 calls would give 200 but are
    /// capped at 180.
    /// </summary>
    public static long CalculateToolExperience(int toolCallCount)
    {
        return Math.Min(
            MaximumToolExperience,
            Math.Max(0, toolCallCount) * ToolExperiencePerCall);
    }

    public static long CalculateTokenExperience(long totalTokens)
    {
        return (long)Math.Floor(CalculateTokenCurve(totalTokens));
    }

    /// <summary>
    /// Returns the fractional value before flooring, so 2,500 tokens at a ratio of 1,000 give 2.5.
    /// </summary>
    public static double CalculateTokenCurve(long totalTokens)
    {
        return Math.Max(0L, totalTokens) / (double)RawExperiencePerStoredExperienceM;
    }

    /// <summary>
    /// Converts the carried remainder plus new raw experience into stored experience, limited by
    /// what is left of the hourly and daily allowances in grantWindowState, which it updates in
    /// place. The returned nextRawExperienceRemainder is meant to come back as existingRawRemainder
    /// on the next call.
    /// </summary>
    public static long ApplyCappedStoredExperience(
        long existingRawRemainder,
        long rawExperienceToAccumulate,
        DateTime completedAtUtc,
        HeroProgressionGrantWindowState grantWindowState,
        out long nextRawExperienceRemainder)
    {
        ArgumentNullException.ThrowIfNull(grantWindowState);

        // A default timestamp is replaced by the current time, and other values are converted to
        // UTC; ToUniversalTime treats the Unspecified kind as local time.
        var normalizedCompletedAtUtc = completedAtUtc == default
            ? DateTime.UtcNow
            : completedAtUtc.ToUniversalTime();
        var hourWindowStartUtc = ResolveHourWindowStartUtc(normalizedCompletedAtUtc);
        var dayWindowStartUtc = ResolveDayWindowStartUtc(normalizedCompletedAtUtc);

        // Any change of window start, earlier or later, resets that counter. A null start on fresh
        // state always differs, so the first call opens both windows at zero.
        if (grantWindowState.HourWindowStartUtc != hourWindowStartUtc)
        {
            grantWindowState.HourWindowStartUtc = hourWindowStartUtc;
            grantWindowState.GrantedExperienceThisHour = 0L;
        }

        if (grantWindowState.DayWindowStartUtc != dayWindowStartUtc)
        {
            grantWindowState.DayWindowStartUtc = dayWindowStartUtc;
            grantWindowState.GrantedExperienceToday = 0L;
        }

        // For example, a remainder of 300 plus 900 new raw at a ratio of 500 makes 1,200, which
        // gives a stored delta of 2 and a local remainder of 200.
        var totalRawExperience = Math.Max(0L, existingRawRemainder)
                                 + Math.Max(0L, rawExperienceToAccumulate);
        var storedDelta = ConvertRawExperienceToStoredExperience(
            totalRawExperience,
            out var localRemainder);

        // Below one stored unit nothing is charged to the windows, and the whole sum is kept as
        // the remainder.
        if (storedDelta <= 0L)
        {
            nextRawExperienceRemainder = localRemainder;
            return 0L;
        }

        // Allowances floor at zero, so a counter already at or beyond its limit allows nothing
        // more.
        var remainingHourlyAllowance = Math.Max(
            0L,
            HourlyExperienceGainLimitM - grantWindowState.GrantedExperienceThisHour);
        var remainingDailyAllowance = Math.Max(
            0L,
            DailyExperienceGainLimitM - grantWindowState.GrantedExperienceToday);
        var appliedDelta = Math.Max(
            0L,
            Math.Min(
                storedDelta,
                Math.Min(remainingHourlyAllowance, remainingDailyAllowance)));

        grantWindowState.GrantedExperienceThisHour += appliedDelta;
        grantWindowState.GrantedExperienceToday += appliedDelta;
        // When the cap cuts the grant, the remainder is dropped along with the excess. With 9 of
        // an hourly limit of 10 already used, the delta of 2 above applies only 1 and the next
        // remainder is 0, not 200.
        nextRawExperienceRemainder = appliedDelta < storedDelta
            ? 0L
            : localRemainder;

        return appliedDelta;
    }

    /// <summary>
    /// Groups statistics by hero id ignoring case and skips blank ids, then replays each hero
    /// independently with its own window state. Each dictionary key keeps the spelling of the first
    /// statistic seen for that hero.
    /// </summary>
    public static IReadOnlyDictionary<string, long> CalculateStoredExperienceByHeroId(
        IEnumerable<HeroExecutionStatistic> executionStatistics)
    {
        ArgumentNullException.ThrowIfNull(executionStatistics);

        return executionStatistics
            .Where(statistic => !string.IsNullOrWhiteSpace(statistic.HeroId))
            .GroupBy(statistic => statistic.HeroId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => CalculateStoredExperience(group),
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replays one hero's executions from zero with fresh window state, threading the remainder
    /// through ApplyCappedStoredExperience. The sort by completion time, then creation time, then
    /// message id makes the result independent of input order. This matters because the caps depend
    /// on which grants come first within an hour or day.
    /// </summary>
    public static long CalculateStoredExperience(
        IEnumerable<HeroExecutionStatistic> executionStatistics)
    {
        ArgumentNullException.ThrowIfNull(executionStatistics);

        long storedExperience = 0L;
        long rawRemainder = 0L;
        var grantWindowState = new HeroProgressionGrantWindowState();

        foreach (var statistic in executionStatistics
                     .OrderBy(item => item.CompletedAtUtc)
                     .ThenBy(item => item.CreatedAtUtc)
                     .ThenBy(item => item.ExecutionMessageId, StringComparer.Ordinal))
        {
            var appliedStoredExperience = ApplyCappedStoredExperience(
                rawRemainder,
                CalculateRawExperienceGain(statistic.ToolCallCount, statistic.TotalTokens),
                statistic.CompletedAtUtc,
                grantWindowState,
                out rawRemainder);
            storedExperience += appliedStoredExperience;
        }

        return storedExperience;
    }

    /// <summary>
    /// Picks the level whose threshold is the highest one not above the experience and reports
    /// progress toward the next threshold. At level 1000 both the start and the next value are the
    /// final threshold, which is the full total.
    /// </summary>
    public static HeroProgressionSummary ResolveSummary(
        long totalExperience,
        long curveAnchorXp)
    {
        var normalizedExperience = Math.Max(0L, totalExperience);
        var thresholds = CreateThresholdTable(curveAnchorXp);
        var level = ResolveLevel(normalizedExperience, thresholds);
        var currentLevelStart = thresholds[level - 1];
        var nextLevelXp = level >= MaximumLevel
            ? thresholds[^1]
            : thresholds[level];

        return BuildSummary(normalizedExperience, level, currentLevelStart, nextLevelXp);
    }

    /// <summary>
    /// Uses the clamped target level instead of the level the experience reaches. When the
    /// experience lies outside that level's range, the progress is clamped to 0 or 100 and the
    /// remaining amount floors at zero.
    /// </summary>
    public static HeroProgressionSummary ResolveLevelBoundary(
        long totalExperience,
        int targetLevel,
        long curveAnchorXp)
    {
        var normalizedExperience = Math.Max(0L, totalExperience);
        var thresholds = CreateThresholdTable(curveAnchorXp);
        var level = Math.Clamp(targetLevel, MinimumLevel, MaximumLevel);
        var currentLevelStart = thresholds[level - 1];
        var nextLevelXp = level >= MaximumLevel
            ? thresholds[^1]
            : thresholds[level];

        return BuildSummary(normalizedExperience, level, currentLevelStart, nextLevelXp);
    }

    /// <summary>
    /// Rebuilds a summary from stored values without the threshold table. Levels at or below zero
    /// become 1, and a next value below the start is raised to the start.
    /// </summary>
    public static HeroProgressionSummary ResolvePersistedSummary(
        long totalExperience,
        int currentLevel,
        long currentLevelStartExperience,
        long nextLevelExperience)
    {
        var normalizedExperience = Math.Max(0L, totalExperience);
        var normalizedLevel = Math.Clamp(
            currentLevel <= 0 ? MinimumLevel : currentLevel,
            MinimumLevel,
            MaximumLevel);
        var normalizedCurrentLevelStartExperience = Math.Max(0L, currentLevelStartExperience);
        var normalizedNextLevelExperience = Math.Max(
            normalizedCurrentLevelStartExperience,
            nextLevelExperience);

        // Below the maximum, a zero-width range takes the total experience as its next value, and
        // BuildSummary then raises it to at least start plus one, so the span is never zero.
        if (normalizedLevel < MaximumLevel &&
            normalizedNextLevelExperience == normalizedCurrentLevelStartExperience)
        {
            normalizedNextLevelExperience = normalizedExperience;
        }

        return BuildSummary(
            normalizedExperience,
            normalizedLevel,
            normalizedCurrentLevelStartExperience,
            normalizedNextLevelExperience);
    }

    /// <summary>
    /// Returns the cumulative experience needed to reach the clamped level: 0 for level 1 and
    /// below, and the profile total for level 1000 and above.
    /// </summary>
    public static long GetRequiredExperience(int level, long curveAnchorXp)
    {
        var normalizedLevel = Math.Clamp(level, MinimumLevel, MaximumLevel);
        return _profile.Thresholds[normalizedLevel - 1];
    }

    /// <summary>
    /// Returns a copy of the profile's table, so callers can modify it without touching the shared
    /// thresholds.
    /// </summary>
    public static long[] CreateThresholdTable(long curveAnchorXp)
    {
        return _profile.Thresholds.ToArray();
    }

    /// <summary>
    /// The lock only serializes calls to Configure, while readers take _profile directly and get
    /// whichever profile was last assigned.
    /// </summary>
    private static readonly Lock ProfileLock = new();
    private static HeroProgressionProfile _profile = HeroProgressionProfile.Create(new HeroProgressionConfiguration());

    /// <summary>
    /// Holds one configuration's clamped settings together with the cumulative threshold table
    /// derived from them, built once by Create.
    /// </summary>
    private sealed class HeroProgressionProfile
    {
        public required long DailyTargetExperienceM { get; init; }

        public required long RawExperiencePerStoredExperienceM { get; init; }

        public required long DailyExperienceGainLimitM { get; init; }

        public required long HourlyExperienceGainLimitM { get; init; }

        public required int Version { get; init; }

        public required long Level1000TotalExperienceM { get; init; }

        public required long[] Thresholds { get; init; }

        public static HeroProgressionProfile Create(HeroProgressionConfiguration configuration)
        {
            ArgumentNullException.ThrowIfNull(configuration);

            // Each numeric setting is raised to at least 1, which keeps the ratio division and the
            // budget arithmetic away from zero and negative values.
            var dailyTargetExperienceM = Math.Max(1L, configuration.DailyTargetExperienceM);
            var daysToMaximumLevel = Math.Max(1, configuration.DaysToMaximumLevel);
            var rawExperiencePerStoredExperienceM = Math.Max(
                1L,
                configuration.RawExperiencePerStoredExperienceM);
            var dailyExperienceGainLimitM = Math.Max(
                1L,
                configuration.DailyExperienceGainLimitM);
            var hourlyExperienceGainLimitM = Math.Max(
                1L,
                configuration.HourlyExperienceGainLimitM);
            var version = Math.Max(1, configuration.Version);
            // The level 1000 total is the daily target times the number of days, so 1,000 a day
            // over 365 days gives 365,000, which becomes the final threshold.
            var level1000TotalExperienceM = dailyTargetExperienceM * daysToMaximumLevel;
            var stages = NormalizeStages(configuration.Stages);
            var stageBudgets = AllocateStageBudgets(level1000TotalExperienceM, stages);
            var thresholds = BuildThresholds(level1000TotalExperienceM, stages, stageBudgets);

            return new HeroProgressionProfile
            {
                DailyTargetExperienceM = dailyTargetExperienceM,
                RawExperiencePerStoredExperienceM = rawExperiencePerStoredExperienceM,
                DailyExperienceGainLimitM = dailyExperienceGainLimitM,
                HourlyExperienceGainLimitM = hourlyExperienceGainLimitM,
                Version = version,
                Level1000TotalExperienceM = level1000TotalExperienceM,
                Thresholds = thresholds
            };
        }

        private static IReadOnlyList<HeroProgressionStageConfiguration> NormalizeStages(
            IReadOnlyCollection<HeroProgressionStageConfiguration> stages)
        {
            // A null or empty list falls back to one stage over all levels that takes the whole
            // budget. Stages are then sorted by StartLevel, so the order they are configured in
            // does not matter.
            var ordered = (stages == null || stages.Count == 0
                    ? [new HeroProgressionStageConfiguration { StartLevel = MinimumLevel, EndLevel = MaximumLevel, BudgetSharePercent = 100 }]
                    : stages.ToList())
                .OrderBy(stage => stage.StartLevel)
                .ToList();

            // After sorting, the first stage must start at level 1 and the last stage must end at
            // 1000. Together with the checks below, this makes the stages an exact partition in
            // which each level belongs to exactly one stage.
            if (ordered[0].StartLevel != MinimumLevel || ordered[^1].EndLevel != MaximumLevel)
            {
                throw new InvalidOperationException("Hero progression stages must cover levels 1..1000.");
            }

            for (var index = 0; index < ordered.Count; index++)
            {
                var stage = ordered[index];
                if (stage.StartLevel > stage.EndLevel)
                {
                    throw new InvalidOperationException(
                        "Hero progression stage start level must not exceed end level.");
                }

                if (index == 0)
                {
                    continue;
                }

                var previous = ordered[index - 1];
                // Requiring each start to be one past the previous end rejects gaps and overlaps,
                // including two stages with the same start level.
                if (stage.StartLevel != previous.EndLevel + 1)
                {
                    throw new InvalidOperationException(
                        "Hero progression stages must be continuous without gaps.");
                }
            }

            return ordered;
        }

        /// <summary>
        /// Splits the level 1000 total among stages in proportion to their shares using the
        /// largest-remainder method, so the parts sum exactly to the total. For example, 10 over
        /// three equal shares gives 3.33 each and floors of 3. The spare unit goes to the first
        /// stage with the largest fraction, giving 4, 3, 3. Negative shares count as zero.
        /// </summary>
        private static long[] AllocateStageBudgets(
            long level1000TotalExperienceM,
            IReadOnlyList<HeroProgressionStageConfiguration> stages)
        {
            // Shares need not add up to 100, because only their ratio to totalShare matters.
            var totalShare = stages.Sum(stage => Math.Max(0, stage.BudgetSharePercent));
            if (totalShare <= 0)
            {
                throw new InvalidOperationException(
                    "Hero progression stages must have a positive total budget share.");
            }

            var allocations = stages
                .Select(stage =>
                {
                    var numericShare = Math.Max(0d, stage.BudgetSharePercent);
                    var rawBudget = level1000TotalExperienceM * numericShare / totalShare;
                    var baseBudget = (long)Math.Floor(rawBudget);
                    return new StageBudgetAllocation(stage, baseBudget, rawBudget - Math.Floor(rawBudget));
                })
                .ToList();

            var remainingBudget = level1000TotalExperienceM - allocations.Sum(item => item.BaseBudget);
            foreach (var allocation in allocations
                         .OrderByDescending(item => item.Remainder)
                         .Take((int)remainingBudget))
            {
                allocation.BaseBudget++;
            }

            return allocations.Select(item => item.BaseBudget).ToArray();
        }

        /// <summary>
        /// Builds cumulative thresholds: level 1 is 0, and each later level adds one step from its
        /// stage's distributed budget. A stage starting at level 1 gets one step fewer because
        /// level 1 has none. So stage 1..100 fills levels 2..100 with 99 steps, while stage
        /// 101..200 fills levels 101..200 with 100 steps.
        /// </summary>
        private static long[] BuildThresholds(
            long level1000TotalExperienceM,
            IReadOnlyList<HeroProgressionStageConfiguration> stages,
            IReadOnlyList<long> stageBudgets)
        {
            var thresholds = new long[MaximumLevel];
            thresholds[0] = 0L;
            long accumulated = 0L;

            for (var stageIndex = 0; stageIndex < stages.Count; stageIndex++)
            {
                var stage = stages[stageIndex];
                var levelDeltaCount = Math.Max(0, stage.EndLevel - stage.StartLevel + 1 + (stage.StartLevel == 1 ? -1 : 0));
                if (levelDeltaCount <= 0)
                {
                    continue;
                }

                var distribution = DistributeStageBudget(stageBudgets[stageIndex], levelDeltaCount, stage.WeightExponent);
                for (var localIndex = 0; localIndex < distribution.Length; localIndex++)
                {
                    accumulated += distribution[localIndex];
                    var level = stage.StartLevel + localIndex + (stage.StartLevel == 1 ? 1 : 0);
                    thresholds[level - 1] = accumulated;
                }
            }

            // Pins the last threshold to the level 1000 total, so GetRequiredExperience(1000) and
            // the maximum-level summary report that value.
            thresholds[^1] = level1000TotalExperienceM;
            return thresholds;
        }

        /// <summary>
        /// Spreads a stage budget over its level steps. Each step first gets 1 when the budget
        /// covers every step. The rest is shared by weights equal to index plus one raised to the
        /// exponent, with exponents below 1 treated as 1, and largest remainders absorb the
        /// rounding. For example, a budget of 10 over 3 steps with exponent 1 gives 1 each, leaving
        /// 7; weights 1, 2, 3 give 1.17, 2.33 and 3.5, floors 1, 2, 3, and the spare unit goes to
        /// the 0.5 remainder, so the result is 2, 3, 5.
        /// </summary>
        private static long[] DistributeStageBudget(
            long stageBudget,
            int levelDeltaCount,
            double weightExponent)
        {
            var allocations = new long[levelDeltaCount];
            if (levelDeltaCount == 0 || stageBudget <= 0L)
            {
                return allocations;
            }

            // When the budget is smaller than the step count, no minimum is given, so some steps
            // may be 0 and those levels share the previous level's threshold.
            var minimumPerSlot = stageBudget >= levelDeltaCount ? 1L : 0L;
            if (minimumPerSlot > 0L)
            {
                Array.Fill(allocations, minimumPerSlot);
                stageBudget -= levelDeltaCount;
            }

            if (stageBudget == 0L)
            {
                return allocations;
            }

            var weights = new double[levelDeltaCount];
            double weightTotal = 0d;
            for (var index = 0; index < levelDeltaCount; index++)
            {
                var weight = Math.Pow(index + 1, Math.Max(1d, weightExponent));
                weights[index] = weight;
                weightTotal += weight;
            }

            var allocationList = new List<LevelBudgetAllocation>(levelDeltaCount);
            for (var index = 0; index < levelDeltaCount; index++)
            {
                var rawAllocation = stageBudget * weights[index] / weightTotal;
                var baseAllocation = (long)Math.Floor(rawAllocation);
                allocationList.Add(new LevelBudgetAllocation(index, baseAllocation, rawAllocation - baseAllocation));
                allocations[index] += baseAllocation;
            }

            var remainingBudget = stageBudget - allocationList.Sum(item => item.BaseBudget);
            foreach (var allocation in allocationList
                         .OrderByDescending(item => item.Remainder)
                         .Take((int)remainingBudget))
            {
                allocations[allocation.Index]++;
            }

            return allocations;
        }

        /// <summary>
        /// BaseBudget is settable so the largest-remainder pass can add a unit to an entry in
        /// place.
        /// </summary>
        private sealed class StageBudgetAllocation
        {
            public StageBudgetAllocation(
                HeroProgressionStageConfiguration stage,
                long baseBudget,
                double remainder)
            {
                Stage = stage;
                BaseBudget = baseBudget;
                Remainder = remainder;
            }

            public HeroProgressionStageConfiguration Stage { get; }

            public long BaseBudget { get; set; }

            public double Remainder { get; }
        }

        /// <summary>
        /// Index records the step position, so the remainder pass can update the right slot after
        /// sorting by remainder.
        /// </summary>
        private sealed class LevelBudgetAllocation
        {
            public LevelBudgetAllocation(int index, long baseBudget, double remainder)
            {
                Index = index;
                BaseBudget = baseBudget;
                Remainder = remainder;
            }

            public int Index { get; }

            public long BaseBudget { get; }

            public double Remainder { get; }
        }
    }

    /// <summary>
    /// Array.BinarySearch returns the index of an equal threshold, or the complement of the index
    /// of the first larger one. Stepping back one from that complement gives the last threshold not
    /// above the experience, and that index plus one is the level. With thresholds 0, 10, 25, the
    /// value 17 gives ~2, so index 1 and level 2, while 25 gives index 2 and level 3. Where several
    /// levels share a threshold, the search may land on any of them.
    /// </summary>
    private static int ResolveLevel(
        long totalExperience,
        IReadOnlyList<long> thresholds)
    {
        var thresholdIndex = Array.BinarySearch(thresholds as long[] ?? thresholds.ToArray(), totalExperience);
        if (thresholdIndex < 0)
        {
            thresholdIndex = ~thresholdIndex - 1;
        }

        var level = thresholdIndex + 1;
        return Math.Clamp(level, MinimumLevel, MaximumLevel);
    }

    /// <summary>
    /// Below the maximum, the next value is at least start plus one, which keeps the span positive.
    /// For example, start 100, next 300 and total 150 give 25 percent, rounded to two decimals and
    /// clamped to 0..100, with 150 remaining. At the maximum, progress is 100 and nothing remains.
    /// </summary>
    private static HeroProgressionSummary BuildSummary(
        long totalExperience,
        int currentLevel,
        long currentLevelStartExperience,
        long nextLevelExperience)
    {
        var isMaximumLevel = currentLevel >= MaximumLevel;
        var nextLevelStart = isMaximumLevel
            ? Math.Max(currentLevelStartExperience, nextLevelExperience)
            : Math.Max(currentLevelStartExperience + 1L, nextLevelExperience);
        var progress = isMaximumLevel
            ? 100d
            : Math.Clamp(
                Math.Round(
                    (totalExperience - currentLevelStartExperience) * 100d /
                    Math.Max(1d, nextLevelStart - currentLevelStartExperience),
                    2,
                    MidpointRounding.AwayFromZero),
                0d,
                100d);

        return new HeroProgressionSummary
        {
            TotalExperience = totalExperience,
            CurrentLevel = currentLevel,
            CurrentLevelStartExperience = currentLevelStartExperience,
            NextLevelExperience = nextLevelStart,
            ExperienceProgressPercent = progress,
            RemainingExperienceToNextLevel = isMaximumLevel
                ? 0L
                : Math.Max(0L, nextLevelStart - totalExperience)
        };
    }

    /// <summary>
    /// A day window starts at midnight of the already UTC-converted timestamp.
    /// </summary>
    private static DateTime ResolveDayWindowStartUtc(DateTime completedAtUtc)
    {
        return completedAtUtc.Date;
    }

    /// <summary>
    /// Truncates to the start of the hour and marks the result as UTC, so 14:37:12 falls in the
    /// 14:00 window.
    /// </summary>
    private static DateTime ResolveHourWindowStartUtc(DateTime completedAtUtc)
    {
        return new DateTime(
            completedAtUtc.Year,
            completedAtUtc.Month,
            completedAtUtc.Day,
            completedAtUtc.Hour,
            0,
            0,
            DateTimeKind.Utc);
    }
}
