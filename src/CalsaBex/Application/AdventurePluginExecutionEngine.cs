/*
 * Builds the built-in adventure. CreateProbe produces a short-lived offer that carries the entry
 * cost and the hero's text arguments. CreateRun turns that probe into a complete run snapshot with
 * two pre-rolled steps, a score total, a result tier and an experience change. All random outcomes
 * are drawn when the run is created, so the snapshot already holds the final result while its
 * steps are still marked unrevealed. Experience losses pass through ClampXpDeltaToLevelFloor, and
 * the class holds no state beyond the optional configuration.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

public sealed class AdventurePluginExecutionEngine : ISingletonDependency
{
    /// <summary>
    /// May be null when the engine is built without arguments; AdventureEntryCostPower then falls
    /// back to DefaultEntryCostPower.
    /// </summary>
    private readonly IOptions<QuavazoGameDriverConfiguration>? _options;
    public const long DefaultEntryCostPower = 1_000_000L;
    private const string BuiltInPluginId = "built-in";
    private const string BuiltInStyleId = "built-in";
    private const string BuiltInSceneId = "built-in-scene";
    private const string BuiltInPlaylistId = "built-in-playlist";

    public AdventurePluginExecutionEngine(IOptions<QuavazoGameDriverConfiguration>? options = null)
    {
        _options = options;
    }

    /// <summary>
    /// Uses the configured cost, or 1,000,000 when no options were supplied, floored at 1, so a
    /// configured 0 or -5 yields 1.
    /// </summary>
    public long AdventureEntryCostPower =>
        Math.Max(1L, _options?.Value.AdventureEntryCostPower ?? DefaultEntryCostPower);

    public AdventureProbePayloadDto CreateProbe(
        AdventureHeroContext hero,
        string probeId,
        DateTime createdAtUtc,
        DateTime expiresAtUtc)
    {
        // An unset (default) timestamp means now; any other value is converted to UTC, and
        // ToUniversalTime treats an Unspecified kind as local time.
        var normalizedCreatedAtUtc = createdAtUtc == default ? DateTime.UtcNow : createdAtUtc.ToUniversalTime();
        var normalizedExpiresAtUtc = expiresAtUtc == default ? normalizedCreatedAtUtc.AddMinutes(1) : expiresAtUtc.ToUniversalTime();
        // For a creation time T, an unset expiry becomes T plus one minute, and an explicit expiry
        // at or before T is replaced by T plus one second, so a probe never expires at or before
        // its creation.
        if (normalizedExpiresAtUtc <= normalizedCreatedAtUtc)
        {
            normalizedExpiresAtUtc = normalizedCreatedAtUtc.AddSeconds(1);
        }

        return new AdventureProbePayloadDto
        {
            ProbeId = probeId,
            HeroId = hero.HeroId,
            HeroName = hero.HeroName,
            PluginId = BuiltInPluginId,
            StyleId = BuiltInStyleId,
            SceneId = BuiltInSceneId,
            SceneTitleKey = "adventure.builtin.scene.title",
            SceneSummaryKey = "adventure.builtin.scene.summary",
            FallbackTitle = "Adventure Run",
            FallbackSummary = "A fresh run is ready.",
            CostPowerM = AdventureEntryCostPower,
            CreatedAtUtc = normalizedCreatedAtUtc,
            ExpiresAtUtc = normalizedExpiresAtUtc,
            TextArgs = BuildProbeTextArgs(hero)
        };
    }

    public AdventureRunSnapshotDto CreateRun(
        AdventureHeroContext hero,
        AdventureProbePayloadDto probe,
        string runId,
        DateTime startedAtUtc)
    {
        var normalizedStartedAtUtc = startedAtUtc == default ? DateTime.UtcNow : startedAtUtc.ToUniversalTime();
        // The steps are rolled first because the score total and result tier are derived from
        // them.
        var steps = BuildSteps(normalizedStartedAtUtc, probe);
        var scoreTotal = steps.Sum(step => step.ScoreDelta);
        // The requested change is a uniform draw from -20 to 20 and does not depend on the score.
        var requestedXpDelta = ResolveRequestedXpDelta(scoreTotal);
        // The outcome records both the requested and the applied value, and the flag shows whether
        // the level floor cut the loss.
        var xpDelta = ClampXpDeltaToLevelFloor(hero, requestedXpDelta, out var wasClampedToLevelFloor);
        var completion = "Adventure complete.";
        // These outcome arguments extend the probe's with run-specific values; a key that is
        // already present, such as sceneId, is overwritten.
        var textArgs = new Dictionary<string, string>(probe.TextArgs, StringComparer.OrdinalIgnoreCase)
        {
            ["runId"] = runId,
            ["sceneId"] = probe.SceneId,
            ["xpDelta"] = xpDelta.ToString(),
            ["scoreTotal"] = scoreTotal.ToString(),
            ["wasClampedToLevelFloor"] = wasClampedToLevelFloor ? "true" : "false"
        };

        // The run itself and each of its steps get their own copies of the probe arguments,
        // without the run-specific keys that only the outcome gets. EndsAtUtc equals the start
        // time, while steps fall at +2s and +4s and the result is revealed at +2s. DurationSeconds
        // is the last StepIndex plus one, which is 3 for these two steps, or 1 if there were none.
        return new AdventureRunSnapshotDto
        {
            RunId = runId,
            ProbeId = probe.ProbeId,
            HeroId = hero.HeroId,
            HeroName = hero.HeroName,
            Status = "running",
            PluginId = probe.PluginId,
            StyleId = probe.StyleId,
            SceneId = probe.SceneId,
            SceneTitleKey = probe.SceneTitleKey,
            SceneSummaryKey = probe.SceneSummaryKey,
            SceneDescriptionKey = "adventure.builtin.scene.description",
            FallbackTitle = probe.FallbackTitle,
            FallbackSummary = probe.FallbackSummary,
            FallbackDescription = "Run in progress.",
            CostPowerM = Math.Max(1L, probe.CostPowerM),
            StartedAtUtc = normalizedStartedAtUtc,
            EndsAtUtc = normalizedStartedAtUtc,
            CurrentStepIndex = 0,
            TotalSteps = steps.Count,
            ScoreTotal = scoreTotal,
            TextArgs = new Dictionary<string, string>(probe.TextArgs, StringComparer.OrdinalIgnoreCase),
            Steps = steps,
            FinalOutcome = new AdventureOutcomeDto
            {
                PluginId = probe.PluginId,
                PlaylistId = BuiltInPlaylistId,
                OutcomeFlavorId = "default",
                ResultTier = ResolveResultTier(scoreTotal),
                CompletionKey = "adventure.builtin.complete",
                FallbackCompletion = completion,
                XpDelta = xpDelta,
                RequestedXpDelta = requestedXpDelta,
                WasClampedToLevelFloor = wasClampedToLevelFloor,
                ScoreTotal = scoreTotal,
                TextArgs = textArgs,
                CurrentLevel = hero.CurrentLevel,
                CurrentLevelStartExperience = hero.CurrentLevelStartExperience,
                NextLevelExperience = hero.NextLevelExperience,
                TotalExperienceAfter = hero.TotalExperience + xpDelta,
                RemainingExperienceToNextLevel = hero.RemainingExperienceToNextLevel,
                DurationSeconds = Math.Max(1, steps.LastOrDefault()?.StepIndex + 1 ?? 1)
            },
            ResultRevealAtUtc = normalizedStartedAtUtc.Add(AdventureCompletionRevealDelay)
        };
    }

    public long ClampXpDeltaToLevelFloor(AdventureHeroContext hero, long requestedXpDelta, out bool wasClamped)
    {
        // Gains and zero are returned unchanged and unflagged, and so is any change for a hero
        // with no NextLevelExperience.
        if (requestedXpDelta >= 0 || !hero.NextLevelExperience.HasValue)
        {
            wasClamped = false;
            return requestedXpDelta;
        }

        // With CurrentLevelStartExperience 460 and TotalExperience 480, maxLoss is 20, so a requested -25
        // becomes -20; a total at or below 460 gives maxLoss 0 and any loss becomes 0.
        var maxLoss = Math.Max(0L, hero.TotalExperience - hero.CurrentLevelStartExperience);
        // A loss that fits within the experience earned in the current level is kept as requested.
        if (-requestedXpDelta <= maxLoss)
        {
            wasClamped = false;
            return requestedXpDelta;
        }

        // Otherwise the loss is cut to exactly the progress made in this level, which lands
        // TotalExperience on CurrentLevelStartExperience.
        wasClamped = true;
        return -maxLoss;
    }

    /// <summary>
    /// Builds exactly two steps with fixed offsets and an independent score roll each, so
    /// ScoreTotal ranges from -4 to 4. Every step starts unrevealed and gets its own
    /// case-insensitive copy of the probe arguments.
    /// </summary>
    private static List<AdventureRunStepDto> BuildSteps(DateTime startedAtUtc, AdventureProbePayloadDto probe)
    {
        return new List<AdventureRunStepDto>
        {
            new()
            {
                StepIndex = 1,
                PluginId = probe.PluginId,
                PlaylistId = BuiltInPlaylistId,
                SceneId = probe.SceneId,
                SituationId = "step-1",
                EventType = "encounter",
                ScheduledAtUtc = startedAtUtc.AddSeconds(2),
                TitleKey = "adventure.builtin.step1.title",
                SummaryKey = "adventure.builtin.step1.summary",
                DescriptionKey = "adventure.builtin.step1.description",
                FallbackTitle = "Step 1",
                FallbackSummary = "Run started.",
                FallbackDescription = "You enter built-in adventure.",
                TextArgs = new Dictionary<string, string>(probe.TextArgs, StringComparer.OrdinalIgnoreCase),
                ScoreDelta = RollScoreDelta(),
                IsRevealed = false
            },
            new()
            {
                StepIndex = 2,
                PluginId = probe.PluginId,
                PlaylistId = BuiltInPlaylistId,
                SceneId = probe.SceneId,
                SituationId = "step-2",
                EventType = "climax",
                ScheduledAtUtc = startedAtUtc.AddSeconds(4),
                TitleKey = "adventure.builtin.step2.title",
                SummaryKey = "adventure.builtin.step2.summary",
                DescriptionKey = "adventure.builtin.step2.description",
                FallbackTitle = "Step 2",
                FallbackSummary = "Run finishing.",
                FallbackDescription = "You complete built-in adventure.",
                TextArgs = new Dictionary<string, string>(probe.TextArgs, StringComparer.OrdinalIgnoreCase),
                ScoreDelta = RollScoreDelta(),
                IsRevealed = false
            }
        };
    }

    /// <summary>
    /// Keys compare case-insensitively, and heroIcon is added only for a non-blank icon, so
    /// consumers must treat it as optional.
    /// </summary>
    private static Dictionary<string, string> BuildProbeTextArgs(AdventureHeroContext hero)
    {
        var textArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["heroId"] = hero.HeroId,
            ["heroName"] = hero.HeroName,
            ["sceneId"] = BuiltInSceneId,
            ["pluginId"] = BuiltInPluginId
        };

        if (!string.IsNullOrWhiteSpace(hero.HeroIcon))
        {
            textArgs["heroIcon"] = hero.HeroIcon;
        }

        return textArgs;
    }

    private static long ResolveRequestedXpDelta(int scoreTotal)
    {
        _ = scoreTotal;
        // The upper bound of Random.Next is exclusive, so this yields -20 through 20.
        return Random.Shared.Next(-20, 21);
    }

    private static int RollScoreDelta()
    {
        // Yields -2 through 2 inclusive.
        return Random.Shared.Next(-2, 3);
    }

    private static string ResolveResultTier(int scoreTotal)
    {
        // The patterns are tried in order. With two steps the total lies in -4..4, so 4 is
        // great_success, 2 or 3 is success, -2 or -3 falls through to fail, and only -4 is
        // hard_fail.
        return scoreTotal switch
        {
            >= 4 => "great_success",
            >= 2 => "success",
            1 => "low_success",
            0 => "draw",
            -1 => "small_fail",
            < -3 => "hard_fail",
            _ => "fail"
        };
    }

    /// <summary>
    /// CreateRun adds this to the start time to get ResultRevealAtUtc.
    /// </summary>
    public static readonly TimeSpan AdventureCompletionRevealDelay = TimeSpan.FromSeconds(2);
}
