/*
 * Tracks one user's lifetime achievements in an Orleans grain with persisted state. Each incoming
 * event is mapped to a track key and deduplicated through a processed key. It is then counted
 * against that track's milestone schedule. Each newly reached milestone records a pending currency
 * reward, an optional points grant and a latest-unlock notification. Every progress path funnels
 * into ApplyProgressCoreAsync, or into ApplyTokenConsumptionCoreAsync for raw token counts; both
 * write state before they queue Steam sync, flush rewards through the Quavazo grain, flush points
 * grants and send a snapshot update. Each public method that reads or changes tracks first calls
 * EnsureInitializedAsync, because tracks and the static TrackConfigs table are indexed directly
 * and a missing key throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

internal sealed class GlobalAchievementGrain : Grain, IGlobalAchievementGrain
{
    /// <summary>
    /// Reward per milestone for the create, generate, execute and archive tracks, the Lifetime and
    /// ProjectCreationLifetime tracks, and both distinct-repository tracks.
    /// </summary>
    public const long MilestoneRewardAmount = 100000000;
    /// <summary>
    /// Reward per milestone on the daily-completion track, which runs on the daily accumulation
    /// schedule.
    /// </summary>
    public const long DailyCompletionMilestoneRewardAmount = 10000000;
    /// <summary>
    /// Reward per milestone on the daily-platinum track, which shares the daily accumulation
    /// schedule with daily-completion.
    /// </summary>
    public const long DailyPlatinumMilestoneRewardAmount = 100000000;
    /// <summary>
    /// Overrides the FirstExperience default reward of 10,000,000 for the Turbo Engine DLC
    /// first-experience track.
    /// </summary>
    public const long TurboEngineDlcFirstExperienceRewardAmount = 5000;
    /// <summary>
    /// Overrides the FirstExperience default reward for the Microsoft Store sponsor
    /// first-experience track.
    /// </summary>
    public const long MsStoreSponsorFirstExperienceRewardAmount = 1000000000;
    /// <summary>
    /// Raw tokens that make up one unit of lifetime count on the token-consumption track; for
    /// example, 2,500,000 tokens count as 2 units.
    /// </summary>
    public const long TokenConsumptionProgressUnitSize = 1_000_000;
    /// <summary>
    /// Paid for each token-consumption milestone, which falls every 10 units, so one payout per
    /// 10,000,000 raw tokens.
    /// </summary>
    public const long TokenConsumptionMilestoneRewardAmount = 10_000_000;
    /// <summary>
    /// Stamped on every pending reward grant and passed through unchanged to the reward grain.
    /// </summary>
    private const string RewardSourceCategory = "global-achievement";

    /// <summary>
    /// BuildTrackConfigs reads these three schedules, so they must stay declared above
    /// TrackConfigs. Static field initializers run in textual order, and a schedule declared below
    /// it would still be null when the table is built.
    /// </summary>
    private static readonly int[] ProposalMilestoneSchedule = BuildProposalMilestoneSchedule();
    private static readonly int[] DailyAccumulationMilestoneSchedule = BuildDailyAccumulationMilestoneSchedule();

    private static readonly int[] TokenConsumptionMilestoneSchedule = BuildTokenConsumptionMilestoneSchedule();

    /// <summary>
    /// Keys compare case-insensitively. Every kind in GlobalAchievementKinds.All needs an entry
    /// here, because BuildTrack and the core progress methods index the table without checking.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GlobalAchievementTrackConfig> TrackConfigs = BuildTrackConfigs();

    private readonly ILogger<GlobalAchievementGrain> _logger;
    private readonly IMessageService _messageService;
    private readonly IGrainFactory _grainFactory;
    /// <summary>
    /// Holds tracks, processed dedupe keys, distinct source values, pending reward grants, Steam
    /// sync records and the latest notification. Every mutation below ends in WriteStateAsync.
    /// </summary>
    private readonly IPersistentState<GlobalAchievementState> _state;
    /// <summary>
    /// Optional; when absent, completed achievements are never queued for Steam sync.
    /// </summary>
    private readonly ISteamAchievementSyncService? _steamAchievementSyncService;
    /// <summary>
    /// Optional; when absent, the Turbo Engine DLC is neither auto-applied nor used to hide its
    /// track in snapshots.
    /// </summary>
    private readonly IDlcEffectiveCatalogService? _dlcEffectiveCatalogService;

    public GlobalAchievementGrain(
        ILogger<GlobalAchievementGrain> logger,
        IMessageService messageService,
        IGrainFactory grainFactory,
        [PersistentState("global-achievement", "Default")]
        IPersistentState<GlobalAchievementState> state,
        ISteamAchievementSyncService? steamAchievementSyncService = null,
        IDlcEffectiveCatalogService? dlcEffectiveCatalogService = null)
    {
        _logger = logger;
        _messageService = messageService;
        _grainFactory = grainFactory;
        _state = state;
        _steamAchievementSyncService = steamAchievementSyncService;
        _dlcEffectiveCatalogService = dlcEffectiveCatalogService;
    }

    /// <summary>
    /// Hands the persisted state and this grain's DeactivateOnIdle to GrainResetHelper. Unlike the
    /// other public methods, it does not call EnsureInitializedAsync first.
    /// </summary>
    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(
            _state,
            null,
            DeactivateOnIdle);
    }

    /// <summary>
    /// Order matters: initialization guarantees the tracks exist, the DLC check may unlock a
    /// milestone and add a pending reward, and the flush then retries every pending reward,
    /// including ones left by earlier failed flushes, before the snapshot is built.
    /// </summary>
    public async Task<GlobalAchievementSnapshot> GetSnapshotAsync()
    {
        await EnsureInitializedAsync();
        await TryApplyActiveTurboEngineDlcAsync();
        await FlushPendingRewardGrantsAsync();
        return await BuildSnapshotAsync();
    }

    /// <summary>
    /// Unlocks the Turbo Engine first-experience track without an explicit event when the catalog
    /// reports the DLC active. A lookup failure is logged and leaves progress untouched.
    /// </summary>
    private async Task TryApplyActiveTurboEngineDlcAsync()
    {
        // Any unlocked milestone on this track means the one-time achievement is already done, so
        // the catalog lookup is skipped entirely.
        if (_dlcEffectiveCatalogService is null ||
            _state.State.Tracks["global.first.turbo-engine-dlc"].UnlockedMilestones.Count > 0)
        {
            return;
        }

        try
        {
            var dlc = await _dlcEffectiveCatalogService.GetDlcAsync("pcode.turbo-engine");
            // Tests IsActive, whereas BuildSnapshotAsync hides the track only when IsEnabled is
            // false.
            if (!dlc.IsActive)
            {
                return;
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Failed to resolve Turbo Engine DLC state while checking the first-experience achievement.");
            return;
        }

        // The fixed dedupe key gives a processed key of
        // "global.first.turbo-engine-dlc:turbo-engine-dlc:global", so this path counts at most
        // once. The track's cap of 1 also stops a later detection event from adding progress.
        await ApplyProgressCoreAsync(
            "global.first.turbo-engine-dlc",
            "turbo-engine-dlc:global",
            DateTime.UtcNow,
            progressDelta: 1);
    }

    /// <summary>
    /// Routes proposal lifecycle timeline events to a global track through
    /// ProposalLifecycleAchievementRouting, adding one unit per distinct source event.
    /// </summary>
    public async Task<GlobalAchievementSnapshot> ApplyTimelineEventAsync(GlobalAchievementTimelineEventRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        var achievementType = ProposalLifecycleAchievementRouting.ResolveGlobalAchievementType(
            request.Code,
            request.MetadataJson);
        // Codes that route to no track change nothing; the caller still receives the current
        // snapshot.
        if (achievementType == null)
        {
            return await BuildSnapshotAsync();
        }

        // A blank SourceDedupeKey falls back to the trimmed SourceEventId. If both are blank, the
        // event is ignored below.
        var sourceDedupeKey = string.IsNullOrWhiteSpace(request.SourceDedupeKey)
            ? request.SourceEventId.Trim()
            : request.SourceDedupeKey.Trim();
        if (string.IsNullOrWhiteSpace(sourceDedupeKey))
        {
            return await BuildSnapshotAsync();
        }

        // A default timestamp means the caller supplied none, so the current time is used. Any
        // other kind is converted to UTC.
        var occurredAt = NormalizeUtc(request.OccurredAtUtc == default ? DateTime.UtcNow : request.OccurredAtUtc);
        return await ApplyProgressCoreAsync(
            achievementType,
            sourceDedupeKey,
            occurredAt,
            progressDelta: 1);
    }

    /// <summary>
    /// Maps a normalized product action to one or more track updates, each deduplicated by the
    /// request's trimmed SourceDedupeKey.
    /// </summary>
    public async Task<GlobalAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        // Events without an action or dedupe key cannot be deduplicated, so they are ignored and
        // only the snapshot is returned.
        if (string.IsNullOrWhiteSpace(request.SourceAction) ||
            string.IsNullOrWhiteSpace(request.SourceDedupeKey))
        {
            return await BuildSnapshotAsync();
        }

        var action = AchievementEventActions.Normalize(request.SourceAction);
        var occurredAt = NormalizeUtc(request.OccurredAtUtc == default ? DateTime.UtcNow : request.OccurredAtUtc);
        var dedupeKey = request.SourceDedupeKey.Trim();

        // Actions compare exactly after normalization, and unknown actions just return a snapshot.
        // An AI commit feeds both the first-experience track, keyed "first:" plus the dedupe key,
        // and the count track. An archived proposal counts toward subrepo collaboration only when
        // its metadata marks it as MonoSpecs. Repository-based actions count each distinct
        // RepositoryId once.
        var snapshot = action switch
        {
            "git-tab.opened" => await ApplyProgressCoreAsync(
                "global.first.git-tab",
                dedupeKey,
                occurredAt,
                progressDelta: 1),
            "git.ai-commit.generated" => await ApplyMultipleProductProgressAsync(
                [
                    ("global.first.ai-commit", $"first:{dedupeKey}", 1),
                    ("global.ai-commit.count", dedupeKey, 1)
                ],
                occurredAt),
            "review.submitted" => await ApplyProgressCoreAsync(
                "global.review-submission.count",
                dedupeKey,
                occurredAt,
                progressDelta: 1),
            "project.created" => await ApplyProjectCreatedEventAsync(request, occurredAt, dedupeKey),
            "monospec.detected" => await ApplyMonoSpecDetectedEventAsync(request, occurredAt, dedupeKey),
            "turbo-engine.dlc.detected" => await ApplyProgressCoreAsync(
                "global.first.turbo-engine-dlc",
                dedupeKey,
                occurredAt,
                progressDelta: 1),
            "desktop.msstore-sponsor.detected" => await ApplyProgressCoreAsync(
                "global.first.msstore-sponsor",
                dedupeKey,
                occurredAt,
                progressDelta: 1),
            "monospec.proposal.archived" => AchievementEventMetadata.IsMonoSpecs(request.MetadataJson)
                ? await ApplyDistinctGlobalProgressAsync(
                    "global.monospec.subrepo-collaboration",
                    dedupeKey,
                    request.RepositoryId,
                    occurredAt)
                : await BuildSnapshotAsync(),
            "monospec.archive-auto-committed" => await ApplyDistinctGlobalProgressAsync(
                "global.git.cross-repo-committer",
                dedupeKey,
                request.RepositoryId,
                occurredAt),
            _ => await BuildSnapshotAsync()
        };

        return snapshot;
    }

    /// <summary>
    /// Generic entry point for callers that already know the track kind. The kind passes through
    /// GlobalAchievementKinds.Normalize, and a null result means the kind is unknown and the
    /// request is ignored.
    /// </summary>
    public async Task<GlobalAchievementSnapshot> ApplyProgressAsync(GlobalAchievementProgressRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        var achievementType = GlobalAchievementKinds.Normalize(request.AchievementType);
        if (achievementType is null)
        {
            return await BuildSnapshotAsync();
        }

        var normalizedSourceDedupeKey = request.SourceDedupeKey?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedSourceDedupeKey))
        {
            return await BuildSnapshotAsync();
        }

        // Negative deltas clamp to 0 and are ignored like zero, so progress on these tracks never
        // goes down.
        var progressDelta = Math.Max(0, request.ProgressDelta);
        if (progressDelta <= 0)
        {
            return await BuildSnapshotAsync();
        }

        var occurredAtUtc = NormalizeUtc(request.OccurredAtUtc == default ? DateTime.UtcNow : request.OccurredAtUtc);
        return await ApplyProgressCoreAsync(
            achievementType,
            normalizedSourceDedupeKey,
            occurredAtUtc,
            progressDelta);
    }

    /// <summary>
    /// Token counts take a separate path because they accumulate as raw values and are converted to
    /// whole units. For example, 700,000 tokens add no unit on their own but carry over into later
    /// calls.
    /// </summary>
    public async Task<GlobalAchievementSnapshot> ApplyTokenConsumptionAsync(
        GlobalAchievementTokenConsumptionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        var normalizedSourceDedupeKey = request.SourceDedupeKey?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedSourceDedupeKey))
        {
            return await BuildSnapshotAsync();
        }

        // Zero or negative counts are ignored before any processed key is recorded, so a retry of
        // the same key with a real count still applies.
        var tokenCount = Math.Max(0, request.TokenCount);
        if (tokenCount <= 0)
        {
            return await BuildSnapshotAsync();
        }

        var occurredAtUtc = NormalizeUtc(request.OccurredAtUtc == default ? DateTime.UtcNow : request.OccurredAtUtc);
        return await ApplyTokenConsumptionCoreAsync(
            normalizedSourceDedupeKey,
            occurredAtUtc,
            tokenCount);
    }

    /// <summary>
    /// Adds progressDelta to one track and unlocks every milestone crossed. It records a pending
    /// reward and an optional points grant per milestone, keeps the notification of the highest
    /// one, persists, then runs side effects. A duplicate processed key returns the snapshot with
    /// no writes.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> ApplyProgressCoreAsync(
        string achievementType,
        string normalizedSourceDedupeKey,
        DateTime occurredAtUtc,
        int progressDelta)
    {
        // Dedupe is per track: the same source key may advance different tracks, but never the
        // same track twice.
        var processedKey = $"{achievementType}:{normalizedSourceDedupeKey}";
        if (_state.State.ProcessedSourceKeys.Contains(processedKey))
        {
            return await BuildSnapshotAsync();
        }

        // Throws KeyNotFoundException for a type missing from TrackConfigs or from the initialized
        // tracks.
        var config = TrackConfigs[achievementType];
        var trackState = _state.State.Tracks[achievementType];
        var lifetimeCountBefore = Math.Max(0, trackState.LifetimeCount);
        // Cap clamps the new count. A first-experience track with cap 1 already at 1 gets min(1, 1
        // + 1) = 1, so the progress does not advance and no milestone is crossed.
        var lifetimeCountAfter = config.Cap.HasValue
            ? Math.Min(config.Cap.Value, lifetimeCountBefore + progressDelta)
            : lifetimeCountBefore + progressDelta;
        var didAdvanceProgress = lifetimeCountAfter > lifetimeCountBefore;

        // The key is recorded even when a cap blocked progress, so the same event never counts
        // later either.
        _state.State.ProcessedSourceKeys.Add(processedKey);
        if (didAdvanceProgress)
        {
            trackState.LifetimeCount = lifetimeCountAfter;
            trackState.UpdatedAtUtc = occurredAtUtc;
            _state.State.UpdatedAtUtc = occurredAtUtc;
        }

        // Collects every milestone in the half-open range (before, after]. For example, a
        // proposal-schedule track going from 48 to 108 in one call unlocks both 50 and 100.
        // Milestones already in UnlockedMilestones are skipped, so no reward is paid twice.
        var unlockedMilestones = config.Milestones
            .Where(milestone => milestone > lifetimeCountBefore &&
                                milestone <= lifetimeCountAfter &&
                                !trackState.UnlockedMilestones.Contains(milestone))
            .ToList();

        var pendingPointsGrants = new List<UserPointsGrantRequest>();
        if (unlockedMilestones.Count > 0)
        {
            foreach (var milestone in unlockedMilestones)
            {
                trackState.UnlockedMilestones.Add(milestone);
                // TotalRewardEarned is the sum over all unlocked milestones, while
                // LastRewardAmount only keeps the most recent per-milestone amount.
                trackState.TotalRewardEarned += config.RewardPerMilestone;
                trackState.LastRewardAmount = config.RewardPerMilestone;
                if (config.IsFirstExperience)
                {
                    // TryAdd keeps the earliest completion time. BuildTrack reports it as
                    // CompletedAtUtc.
                    _state.State.FirstExperienceCompletedAtUtc.TryAdd(achievementType, occurredAtUtc);
                }

                // The reward id depends only on track and milestone, so each milestone maps to a
                // single pending entry and a single id sent to the reward grain.
                var rewardId = $"global-achievement:{achievementType}:{milestone}";
                _state.State.PendingRewardGrants[rewardId] = new GlobalAchievementPendingRewardGrantState
                {
                    RewardId = rewardId,
                    Amount = config.RewardPerMilestone,
                    OccurredAtUtc = occurredAtUtc,
                    SourceCategory = RewardSourceCategory
                };
                var globalPointsGrant = UserPointsGrantMapper.MapGlobalMilestone(
                    _state.State.UserId,
                    achievementType,
                    milestone,
                    normalizedSourceDedupeKey,
                    occurredAtUtc);
                // The mapper may return null for a track and milestone, in which case only the
                // currency reward is recorded.
                if (globalPointsGrant is not null)
                {
                    pendingPointsGrants.Add(globalPointsGrant);
                }
            }

            // Milestones are ascending and Where keeps their order, so the last element is the
            // highest milestone reached. Only that one is announced, even when several were
            // unlocked at once.
            var completedMilestone = unlockedMilestones[^1];
            var nextMilestone = ResolveNextMilestone(config, lifetimeCountAfter);
            _state.State.LatestNotification = new GlobalAchievementNotification
            {
                NotificationId = $"global:{achievementType}:{completedMilestone}",
                SourceKind = config.IsFirstExperience ? "global-first-experience" : "global-milestone",
                AchievementType = achievementType,
                LifetimeCount = lifetimeCountAfter,
                CompletedMilestone = completedMilestone,
                RewardAmount = config.RewardPerMilestone,
                NextMilestone = nextMilestone,
                CompletedAllMilestones = !nextMilestone.HasValue,
                OccurredAtUtc = occurredAtUtc
            };
        }

        // State, including the pending rewards, is saved before any external call. If a flush then
        // fails, the reward stays pending and is retried by a later flush.
        await _state.WriteStateAsync();
        await QueueSteamSyncForCompletedAchievementsAsync(unlockedMilestones.Count > 0 ? [achievementType] : []);
        await FlushPendingRewardGrantsAsync();
        await FlushPendingPointsGrantsAsync(pendingPointsGrants);

        var snapshot = await BuildSnapshotAsync();
        // Subscribers are only told when the count moved. A capped or duplicate event still
        // returns a snapshot but sends nothing.
        if (didAdvanceProgress)
        {
            await _messageService.SendGlobalAchievementSnapshotUpdatedAsync(snapshot);
        }

        return snapshot;
    }

    /// <summary>
    /// Applies each update through ApplyProgressCoreAsync in order, so each one is deduplicated,
    /// persisted and sent separately. Only the snapshot from the last update is returned. An empty
    /// list just builds a snapshot.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> ApplyMultipleProductProgressAsync(
        IReadOnlyList<(string AchievementType, string DedupeKey, int Delta)> updates,
        DateTime occurredAtUtc)
    {
        GlobalAchievementSnapshot? snapshot = null;
        foreach (var update in updates)
        {
            snapshot = await ApplyProgressCoreAsync(
                update.AchievementType,
                update.DedupeKey,
                occurredAtUtc,
                update.Delta);
        }

        return snapshot ?? await BuildSnapshotAsync();
    }

    /// <summary>
    /// A MonoSpecs project counts as a created project and also feeds the MonoSpec project and
    /// first-MonoSpec tracks. Those two are keyed by project identity rather than the event key, so
    /// ApplyMonoSpecDetectedEventAsync counts the same project only once on them.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> ApplyProjectCreatedEventAsync(
        AchievementEventRequest request,
        DateTime occurredAtUtc,
        string dedupeKey)
    {
        var projectIdentity = ResolveProjectIdentity(request);
        return AchievementEventMetadata.IsMonoSpecs(request.MetadataJson)
            ? await ApplyMultipleProductProgressAsync(
                [
                    ("global.project.created", dedupeKey, 1),
                    ("global.project.monospec-created", $"monospec-project:{projectIdentity ?? dedupeKey}", 1),
                    ("global.first.monospec", $"first-monospec:{projectIdentity ?? dedupeKey}", 1)
                ],
                occurredAtUtc)
            : await ApplyProgressCoreAsync("global.project.created", dedupeKey, occurredAtUtc, 1);
    }

    private async Task<GlobalAchievementSnapshot> ApplyMonoSpecDetectedEventAsync(
        AchievementEventRequest request,
        DateTime occurredAtUtc,
        string dedupeKey)
    {
        // Without a project identity, the event's dedupe key stands in. Each detection event then
        // counts as a new project on the MonoSpec tracks.
        var projectIdentity = ResolveProjectIdentity(request) ?? dedupeKey;
        return await ApplyMultipleProductProgressAsync(
            [
                ("global.first.monospec", $"first-monospec:{projectIdentity}", 1),
                ("global.project.monospec-created", $"monospec-project:{projectIdentity}", 1)
            ],
            occurredAtUtc);
    }

    /// <summary>
    /// Prefers the trimmed ProjectId, then the "projectPath" entry of the metadata JSON. Returns
    /// null when neither is usable.
    /// </summary>
    private static string? ResolveProjectIdentity(AchievementEventRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.ProjectId))
        {
            return request.ProjectId.Trim();
        }

        if (string.IsNullOrWhiteSpace(request.MetadataJson))
        {
            return null;
        }

        try
        {
            // With object values, System.Text.Json returns JsonElement, whose ToString gives the
            // text of a string value. A non-string projectPath therefore yields its raw JSON text.
            var metadata = JsonSerializer.Deserialize<Dictionary<string, object?>>(request.MetadataJson);
            return metadata is not null &&
                metadata.TryGetValue("projectPath", out var value) &&
                !string.IsNullOrWhiteSpace(value?.ToString())
                ? value.ToString()!.Trim()
                : null;
        }
        catch
        {
            // Malformed metadata is treated as having no identity instead of failing the event.
            return null;
        }
    }

    /// <summary>
    /// Counts a track by distinct values, such as repository ids, rather than by events. A value
    /// already seen adds nothing, even under a new dedupe key. For example, on the [2, 3, 5, 8, 10]
    /// schedule the second distinct repository unlocks milestone 2.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> ApplyDistinctGlobalProgressAsync(
        string achievementType,
        string dedupeKey,
        string? distinctValue,
        DateTime occurredAtUtc)
    {
        var normalizedValue = string.IsNullOrWhiteSpace(distinctValue)
            ? null
            : distinctValue.Trim();
        if (normalizedValue == null)
        {
            return await BuildSnapshotAsync();
        }

        // Sets are created on first use per track and compare case-insensitively, so "Repo" and
        // "repo" count once.
        if (!_state.State.DistinctSourceValues.TryGetValue(achievementType, out var distinctValues))
        {
            distinctValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _state.State.DistinctSourceValues[achievementType] = distinctValues;
        }

        // A new value is added to the in-memory set here and is persisted by the WriteStateAsync
        // inside ApplyProgressCoreAsync.
        if (!distinctValues.Add(normalizedValue))
        {
            return await BuildSnapshotAsync();
        }

        return await ApplyProgressCoreAsync(achievementType, dedupeKey, occurredAtUtc, 1);
    }

    /// <summary>
    /// Same flow as ApplyProgressCoreAsync, with a fixed track and raw progress converted to units.
    /// It has no cap, always updates the track and always sends a snapshot.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> ApplyTokenConsumptionCoreAsync(
        string normalizedSourceDedupeKey,
        DateTime occurredAtUtc,
        long tokenCount)
    {
        const string achievementType = "token-consumption";
        var processedKey = $"{achievementType}:{normalizedSourceDedupeKey}";
        if (_state.State.ProcessedSourceKeys.Contains(processedKey))
        {
            return await BuildSnapshotAsync();
        }

        var config = TrackConfigs[achievementType];
        var trackState = _state.State.Tracks[achievementType];
        // Takes the larger of the stored raw value and count times unit size, so a track holding
        // only a count of 3 starts from 3,000,000.
        var rawProgressBefore = Math.Max(
            trackState.RawProgressValue,
            Math.Max(0, trackState.LifetimeCount) * config.ProgressUnitSize);
        var lifetimeCountBefore = (int)(rawProgressBefore / config.ProgressUnitSize);
        var rawProgressAfter = rawProgressBefore + tokenCount;
        // For example, before = 9,500,000 gives 9 units. Adding 700,000 makes 10,200,000, or 10
        // units, which unlocks milestone 10.
        var lifetimeCountAfter = (int)(rawProgressAfter / config.ProgressUnitSize);

        // Raw progress is stored even when no whole unit was crossed, so small increments add up
        // across calls.
        _state.State.ProcessedSourceKeys.Add(processedKey);
        trackState.RawProgressValue = rawProgressAfter;
        trackState.LifetimeCount = lifetimeCountAfter;
        trackState.UpdatedAtUtc = occurredAtUtc;
        _state.State.UpdatedAtUtc = occurredAtUtc;

        // Same unlock rule as the core path. Very large jumps can unlock many of the 100,000
        // milestones in one call.
        var unlockedMilestones = config.Milestones
            .Where(milestone => milestone > lifetimeCountBefore &&
                                milestone <= lifetimeCountAfter &&
                                !trackState.UnlockedMilestones.Contains(milestone))
            .ToList();

        var pendingPointsGrants = new List<UserPointsGrantRequest>();
        if (unlockedMilestones.Count > 0)
        {
            foreach (var milestone in unlockedMilestones)
            {
                trackState.UnlockedMilestones.Add(milestone);
                trackState.TotalRewardEarned += config.RewardPerMilestone;
                trackState.LastRewardAmount = config.RewardPerMilestone;

                var rewardId = $"global-achievement:{achievementType}:{milestone}";
                _state.State.PendingRewardGrants[rewardId] = new GlobalAchievementPendingRewardGrantState
                {
                    RewardId = rewardId,
                    Amount = config.RewardPerMilestone,
                    OccurredAtUtc = occurredAtUtc,
                    SourceCategory = RewardSourceCategory
                };
                var globalPointsGrant = UserPointsGrantMapper.MapGlobalMilestone(
                    _state.State.UserId,
                    achievementType,
                    milestone,
                    normalizedSourceDedupeKey,
                    occurredAtUtc);
                if (globalPointsGrant is not null)
                {
                    pendingPointsGrants.Add(globalPointsGrant);
                }
            }

            var completedMilestone = unlockedMilestones[^1];
            var nextMilestone = ResolveNextMilestone(config, lifetimeCountAfter);
            // Adds unit size and remaining raw progress to the notification. In the example above,
            // next milestone 20 leaves 20,000,000 - 10,200,000 = 9,800,000 tokens.
            _state.State.LatestNotification = new GlobalAchievementNotification
            {
                NotificationId = $"global:{achievementType}:{completedMilestone}",
                SourceKind = "global-milestone",
                AchievementType = achievementType,
                LifetimeCount = lifetimeCountAfter,
                CompletedMilestone = completedMilestone,
                RewardAmount = config.RewardPerMilestone,
                NextMilestone = nextMilestone,
                CompletedAllMilestones = !nextMilestone.HasValue,
                OccurredAtUtc = occurredAtUtc,
                ProgressUnitSize = config.ProgressUnitSize,
                RemainingRawProgressToNextMilestone = ResolveRemainingRawProgressToNextMilestone(
                    config,
                    rawProgressAfter,
                    nextMilestone),
            };
        }

        await _state.WriteStateAsync();
        await QueueSteamSyncForCompletedAchievementsAsync(unlockedMilestones.Count > 0 ? [achievementType] : []);
        await FlushPendingRewardGrantsAsync();
        await FlushPendingPointsGrantsAsync(pendingPointsGrants);

        var snapshot = await BuildSnapshotAsync();
        // Sent on every accepted call, since raw progress changed even when the unit count did
        // not.
        await _messageService.SendGlobalAchievementSnapshotUpdatedAsync(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Makes state usable after a first activation or after new kinds are added to
    /// GlobalAchievementKinds.All. It writes only when it created the Steam sync record or a
    /// missing track; a null Achievements dictionary is just replaced in memory.
    /// </summary>
    private async Task EnsureInitializedAsync()
    {
        var changed = false;
        if (_state.State.SteamSync is null)
        {
            _state.State.SteamSync = new GlobalAchievementSteamSyncState();
            changed = true;
        }

        var steamSync = _state.State.SteamSync;
        // Keyed by local achievement type and compared case-insensitively.
        steamSync.Achievements ??= new Dictionary<string, GlobalAchievementSteamSyncEntryState>(
            StringComparer.OrdinalIgnoreCase);

        foreach (var achievementType in GlobalAchievementKinds.All)
        {
            if (!_state.State.Tracks.ContainsKey(achievementType))
            {
                _state.State.Tracks[achievementType] = new GlobalAchievementTrackState();
                changed = true;
            }
        }

        if (changed)
        {
            await _state.WriteStateAsync();
        }
    }

    /// <summary>
    /// Lists achievements that have a Steam id mapping, at least one unlocked milestone, and no
    /// succeeded sync under that same Steam id. A failed sync, or a remapped Steam id, makes the
    /// achievement a candidate again.
    /// </summary>
    public async Task<IReadOnlyList<GlobalAchievementSteamSyncCandidate>> GetSteamSyncCandidatesAsync(
        IReadOnlyDictionary<string, string> steamAchievementIds)
    {
        await EnsureInitializedAsync();

        var candidates = new List<GlobalAchievementSteamSyncCandidate>();
        foreach (var achievementType in GlobalAchievementKinds.All)
        {
            if (!steamAchievementIds.TryGetValue(achievementType, out var steamAchievementId))
            {
                continue;
            }

            var track = _state.State.Tracks[achievementType];
            if (track.UnlockedMilestones.Count == 0)
            {
                continue;
            }

            if (_state.State.SteamSync.Achievements.TryGetValue(achievementType, out var syncState) &&
                string.Equals(syncState.SteamAchievementId, steamAchievementId, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(syncState.Status, "succeeded", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // CompletedAtUtc is the track's last update time, which moves with later progress, not
            // the time of the first unlock.
            candidates.Add(new GlobalAchievementSteamSyncCandidate
            {
                LocalAchievementId = achievementType,
                SteamAchievementId = steamAchievementId,
                CompletedMilestone = track.UnlockedMilestones.Max(),
                CompletedAtUtc = track.UpdatedAtUtc
            });
        }

        return candidates;
    }

    /// <summary>
    /// Projects the stored sync records into result objects, so the stored records are not handed
    /// to callers.
    /// </summary>
    public async Task<IReadOnlyList<GlobalAchievementSteamSyncEntry>> GetSteamSyncEntriesAsync()
    {
        await EnsureInitializedAsync();
        return _state.State.SteamSync.Achievements.Values
            .Select(entry => new GlobalAchievementSteamSyncEntry
            {
                LocalAchievementId = entry.LocalAchievementId,
                SteamAchievementId = entry.SteamAchievementId,
                Status = entry.Status,
                LastAttemptAtUtc = entry.LastAttemptAtUtc,
                LastSuccessAtUtc = entry.LastSuccessAtUtc,
                AttemptCount = entry.AttemptCount,
                LastErrorSummary = entry.LastErrorSummary
            })
            .ToList();
    }

    /// <summary>
    /// Records one sync attempt. Unknown local ids or a blank Steam id are ignored. A success
    /// clears the error, while a failure keeps the previous LastSuccessAtUtc.
    /// </summary>
    public async Task RecordSteamSyncResultAsync(GlobalAchievementSteamSyncResultRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        await EnsureInitializedAsync();

        var localAchievementId = GlobalAchievementKinds.Normalize(request.LocalAchievementId);
        if (localAchievementId is null || string.IsNullOrWhiteSpace(request.SteamAchievementId))
        {
            return;
        }

        var attemptedAtUtc = NormalizeUtc(
            request.AttemptedAtUtc == default ? DateTime.UtcNow : request.AttemptedAtUtc);
        if (!_state.State.SteamSync.Achievements.TryGetValue(localAchievementId, out var entry))
        {
            entry = new GlobalAchievementSteamSyncEntryState
            {
                LocalAchievementId = localAchievementId
            };
            _state.State.SteamSync.Achievements[localAchievementId] = entry;
        }

        entry.SteamAchievementId = request.SteamAchievementId.Trim();
        entry.LastAttemptAtUtc = attemptedAtUtc;
        // A negative stored count is treated as 0 before incrementing.
        entry.AttemptCount = Math.Max(0, entry.AttemptCount) + 1;
        if (request.Succeeded)
        {
            entry.Status = "succeeded";
            entry.LastSuccessAtUtc = attemptedAtUtc;
            entry.LastErrorSummary = null;
        }
        else
        {
            entry.Status = "failed";
            // The error summary is trimmed and cut to 512 characters so persisted state stays
            // bounded.
            entry.LastErrorSummary = BoundSteamSyncErrorSummary(request.ErrorSummary);
        }

        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Queues sync through the optional service, one achievement type at a time. Each failure is
    /// logged and does not stop the rest or undo any progress already saved.
    /// </summary>
    private async Task QueueSteamSyncForCompletedAchievementsAsync(IReadOnlyCollection<string> achievementTypes)
    {
        if (_steamAchievementSyncService is null || achievementTypes.Count == 0)
        {
            return;
        }

        // Distinct with the case-insensitive comparer queues each type once.
        foreach (var achievementType in achievementTypes.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                await _steamAchievementSyncService.QueueAchievementSyncAsync(achievementType);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(
                    exception,
                    "Failed to schedule Steam achievement sync for {AchievementType}",
                    achievementType);
            }
        }
    }

    /// <summary>
    /// Returns null for blank input, otherwise the first 512 characters. For example, a
    /// 600-character message is stored as its first 512.
    /// </summary>
    private static string? BoundSteamSyncErrorSummary(string? errorSummary)
    {
        var normalized = errorSummary?.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return null;
        }

        return normalized.Length <= 512
            ? normalized
            : normalized[..512];
    }

    /// <summary>
    /// Sends every pending reward to the Quavazo grain, oldest first, and removes only those that
    /// succeeded. Failed ones stay in state and are retried by the next flush from GetSnapshotAsync
    /// or a progress call.
    /// </summary>
    private async Task FlushPendingRewardGrantsAsync()
    {
        if (_state.State.PendingRewardGrants.Count == 0)
        {
            return;
        }

        var quavazoGrain = _grainFactory.GetQuavazoGrain();
        var completedRewardIds = new List<string>();
        // Ordering by OccurredAtUtc sends rewards in the order their milestones were reached.
        foreach (var pendingReward in _state.State.PendingRewardGrants.Values.OrderBy(item => item.OccurredAtUtc))
        {
            try
            {
                await quavazoGrain.GrantRewardAsync(new QuavazoRewardGrantRequest
                {
                    RewardId = pendingReward.RewardId,
                    Amount = pendingReward.Amount,
                    OccurredAtUtc = pendingReward.OccurredAtUtc,
                    SourceCategory = pendingReward.SourceCategory
                });
                completedRewardIds.Add(pendingReward.RewardId);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(
                    exception,
                    "Failed to flush global achievement reward grant {RewardId}; the reward remains pending",
                    pendingReward.RewardId);
            }
        }

        // When nothing succeeded, state is unchanged and no write is needed.
        if (completedRewardIds.Count == 0)
        {
            return;
        }

        // Removal happens after the loop, because changing the dictionary while enumerating its
        // Values would throw.
        foreach (var rewardId in completedRewardIds)
        {
            _state.State.PendingRewardGrants.Remove(rewardId);
        }

        await _state.WriteStateAsync();
    }

    /// <summary>
    /// Points grants live only in memory for this call. If the batch flush throws, the failure is
    /// logged and the grants are not stored for a retry.
    /// </summary>
    private async Task FlushPendingPointsGrantsAsync(IReadOnlyCollection<UserPointsGrantRequest> grants)
    {
        if (grants.Count == 0)
        {
            return;
        }

        try
        {
            await UserPointsGrantBatcher.FlushAsync(_grainFactory, grants);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Failed to flush global achievement user points grants");
        }
    }

    /// <summary>
    /// Builds one track per kind in GlobalAchievementKinds.All order, adjusts the Turbo Engine
    /// track for DLC state, and sums TotalRewardEarned over the tracks. It groups tracks from the
    /// five product groups in ascending GroupOrder, taking each group's CategoryKey from its first
    /// track. Proposal and daily tracks have an empty GroupKey and appear in no group.
    /// </summary>
    private async Task<GlobalAchievementSnapshot> BuildSnapshotAsync()
    {
        var tracks = GlobalAchievementKinds.All
            .Select(achievementType => BuildTrack(achievementType, _state.State.Tracks[achievementType]))
            .ToList();
        // Null means unknown, whether because the catalog service is absent or the lookup failed,
        // and leaves the track as stored. Only an explicit false hides completion.
        var turboEngineEnabled = await TryResolveTurboEngineEnabledAsync();
        if (turboEngineEnabled == false)
        {
            var turboIndex = tracks.FindIndex(item => item.AchievementType == "global.first.turbo-engine-dlc");
            if (turboIndex >= 0)
            {
                tracks[turboIndex] = ProjectTurboEngineTrackAsNotCompleted(tracks[turboIndex]);
            }
        }

        return new GlobalAchievementSnapshot
        {
            UserId = _state.State.UserId,
            UpdatedAtUtc = _state.State.UpdatedAtUtc,
            TotalRewardEarned = tracks.Sum(item => item.TotalRewardEarned),
            Tracks = tracks,
            LatestNotification = CloneNotification(_state.State.LatestNotification),
            ProductBehaviorGroups = tracks
                .Where(item => IsProductBehaviorGroup(item.GroupKey))
                .GroupBy(item => item.GroupKey, StringComparer.OrdinalIgnoreCase)
                .Select(group => new AchievementProductBehaviorGroup
                {
                    GroupKey = group.Key,
                    CategoryKey = group.First().CategoryKey,
                    GroupOrder = ResolveGlobalGroupOrder(group.Key),
                    AchievementKeys = group.Select(item => item.AchievementType).ToList()
                })
                .OrderBy(item => item.GroupOrder)
                .ToList(),
            LatestUnlock = BuildUnlockContext(_state.State.LatestNotification)
        };
    }

    /// <summary>
    /// Returns the DLC's IsEnabled flag, or null when it cannot be resolved, so a catalog failure
    /// never blocks snapshot building.
    /// </summary>
    private async Task<bool?> TryResolveTurboEngineEnabledAsync()
    {
        if (_dlcEffectiveCatalogService is null)
        {
            return null;
        }

        try
        {
            var dlc = await _dlcEffectiveCatalogService.GetDlcAsync("pcode.turbo-engine");
            return dlc.IsEnabled;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                exception,
                "Failed to resolve Turbo Engine DLC state while building global achievement snapshot.");
            return null;
        }
    }

    /// <summary>
    /// Shows the track as not completed, with 0 of 1 and next milestone 1, without touching state.
    /// Reward totals are copied, so the snapshot's TotalRewardEarned still includes this track's
    /// earned reward.
    /// </summary>
    private static GlobalAchievementTrack ProjectTurboEngineTrackAsNotCompleted(GlobalAchievementTrack track)
    {
        return new GlobalAchievementTrack
        {
            AchievementType = track.AchievementType,
            LifetimeCount = 0,
            LastCompletedMilestone = null,
            NextMilestone = 1,
            CurrentMilestoneFloor = 0,
            ProgressInCurrentMilestone = 0,
            ProgressTarget = 1,
            CompletedAllMilestones = false,
            RewardPerMilestone = track.RewardPerMilestone,
            TotalRewardEarned = track.TotalRewardEarned,
            LastRewardAmount = track.LastRewardAmount,
            UpdatedAtUtc = track.UpdatedAtUtc,
            RawProgressValue = null,
            ProgressUnitSize = null,
            RemainingRawProgressToNextMilestone = null,
            GroupKey = track.GroupKey,
            CategoryKey = track.CategoryKey,
            NameKey = track.NameKey,
            SourceHintKey = string.Empty,
            CompletedAtUtc = null,
            IsFirstExperience = track.IsFirstExperience,
        };
    }

    /// <summary>
    /// Turns stored state and config into a display track. Unit-based tracks derive their count
    /// from raw progress, and others use LifetimeCount directly.
    /// </summary>
    private GlobalAchievementTrack BuildTrack(string achievementType, GlobalAchievementTrackState trackState)
    {
        var config = TrackConfigs[achievementType];
        // For a unit size above 1, raw 10,200,000 gives 10. Both branches floor negative stored
        // counts at 0.
        var lifetimeCount = config.ProgressUnitSize <= 1
            ? Math.Max(0, trackState.LifetimeCount)
            : (int)(Math.Max(
                trackState.RawProgressValue,
                Math.Max(0, trackState.LifetimeCount) * config.ProgressUnitSize) /
                config.ProgressUnitSize);
        // The highest unlocked milestone, which may sit below the current count when several were
        // crossed.
        var lastCompletedMilestone = trackState.UnlockedMilestones.Count == 0
            ? (int?)null
            : trackState.UnlockedMilestones.Max();
        var nextMilestone = ResolveNextMilestone(config, lifetimeCount);
        var currentMilestoneFloor = lastCompletedMilestone ?? 0;
        // For example, a proposal track at 57 with 50 unlocked shows progress 7 toward a target of
        // 100 - 50 = 50.
        var progressInCurrentMilestone = Math.Max(0, lifetimeCount - currentMilestoneFloor);
        var progressTarget = nextMilestone.HasValue ? nextMilestone.Value - currentMilestoneFloor : (int?)null;
        // Raw progress is reported only for unit-based tracks, and never below count times unit
        // size.
        var rawProgressValue = config.ProgressUnitSize > 1
            ? Math.Max(trackState.RawProgressValue, lifetimeCount * config.ProgressUnitSize)
            : (long?)null;

        var track = new GlobalAchievementTrack
        {
            AchievementType = achievementType,
            LifetimeCount = lifetimeCount,
            LastCompletedMilestone = lastCompletedMilestone,
            NextMilestone = nextMilestone,
            CurrentMilestoneFloor = currentMilestoneFloor,
            ProgressInCurrentMilestone = progressInCurrentMilestone,
            ProgressTarget = progressTarget,
            CompletedAllMilestones = !nextMilestone.HasValue,
            RewardPerMilestone = config.RewardPerMilestone,
            TotalRewardEarned = trackState.TotalRewardEarned,
            LastRewardAmount = trackState.LastRewardAmount,
            UpdatedAtUtc = trackState.UpdatedAtUtc,
            RawProgressValue = rawProgressValue,
            ProgressUnitSize = config.ProgressUnitSize > 1 ? config.ProgressUnitSize : (long?)null,
            RemainingRawProgressToNextMilestone = ResolveRemainingRawProgressToNextMilestone(
                config,
                rawProgressValue,
                nextMilestone)
        };
        // Display keys come from config, so changing a key in BuildTrackConfigs changes every
        // snapshot without any state migration.
        track.GroupKey = config.GroupKey;
        track.CategoryKey = config.CategoryKey;
        track.NameKey = config.NameKey;
        track.SourceHintKey = config.SourceHintKey;
        // Only first-experience tracks record a completion time, so other tracks report null here.
        track.CompletedAtUtc = _state.State.FirstExperienceCompletedAtUtc.TryGetValue(achievementType, out var completedAtUtc)
            ? completedAtUtc
            : null;
        track.IsFirstExperience = config.IsFirstExperience;
        return track;
    }

    /// <summary>
    /// Tracks whose GroupKey is outside these five, including the empty key, are left out of
    /// ProductBehaviorGroups.
    /// </summary>
    private static bool IsProductBehaviorGroup(string groupKey)
    {
        return groupKey is "first-experiences" or "lifetime-totals" or "project-creation" or "monospec" or "git-scope";
    }

    /// <summary>
    /// Sort keys for product groups in the snapshot.
    /// </summary>
    private static int ResolveGlobalGroupOrder(string groupKey)
    {
        return groupKey switch
        {
            "first-experiences" => 10,
            "lifetime-totals" => 20,
            "project-creation" => 30,
            "monospec" => 40,
            "git-scope" => 50,
            _ => 100
        };
    }

    /// <summary>
    /// Builds display context from the latest notification. Returns null when there is none or its
    /// type is no longer configured.
    /// </summary>
    private static AchievementUnlockContext? BuildUnlockContext(GlobalAchievementNotification? notification)
    {
        if (notification is null || !TrackConfigs.TryGetValue(notification.AchievementType, out var config))
        {
            return null;
        }

        return new AchievementUnlockContext
        {
            NotificationId = notification.NotificationId,
            AchievementType = notification.AchievementType,
            GroupKey = config.GroupKey,
            CategoryKey = config.CategoryKey,
            Milestone = notification.CompletedMilestone,
            RewardAmount = notification.RewardAmount,
            OccurredAtUtc = notification.OccurredAtUtc
        };
    }

    /// <summary>
    /// Copies the stored notification so the snapshot does not hold the state's own object.
    /// </summary>
    private static GlobalAchievementNotification? CloneNotification(GlobalAchievementNotification? notification)
    {
        if (notification is null)
        {
            return null;
        }

        return new GlobalAchievementNotification
        {
            NotificationId = notification.NotificationId,
            SourceKind = notification.SourceKind,
            AchievementType = notification.AchievementType,
            LifetimeCount = notification.LifetimeCount,
            CompletedMilestone = notification.CompletedMilestone,
            RewardAmount = notification.RewardAmount,
            NextMilestone = notification.NextMilestone,
            CompletedAllMilestones = notification.CompletedAllMilestones,
            OccurredAtUtc = notification.OccurredAtUtc,
            ProgressUnitSize = notification.ProgressUnitSize,
            RemainingRawProgressToNextMilestone = notification.RemainingRawProgressToNextMilestone
        };
    }

    /// <summary>
    /// Returns the first milestone greater than the count, relying on ascending schedules. A count
    /// of 50 on the proposal schedule yields 100, and past the last milestone it yields null.
    /// </summary>
    private static int? ResolveNextMilestone(GlobalAchievementTrackConfig config, int lifetimeCount)
    {
        foreach (var milestone in config.Milestones)
        {
            if (lifetimeCount < milestone)
            {
                return milestone;
            }
        }

        return null;
    }

    /// <summary>
    /// Raw amount still needed for the next milestone on unit-based tracks. For example, milestone
    /// 20 at 1,000,000 per unit with 10,200,000 raw leaves 9,800,000. Returns null for plain count
    /// tracks or when all milestones are done.
    /// </summary>
    private static long? ResolveRemainingRawProgressToNextMilestone(
        GlobalAchievementTrackConfig config,
        long? rawProgressValue,
        int? nextMilestone)
    {
        if (config.ProgressUnitSize <= 1 || !rawProgressValue.HasValue || !nextMilestone.HasValue)
        {
            return null;
        }

        var nextRawMilestone = nextMilestone.Value * config.ProgressUnitSize;
        return Math.Max(0, nextRawMilestone - rawProgressValue.Value);
    }

    /// <summary>
    /// Declares every track's schedule, reward, cap, unit size, grouping and display keys. These
    /// keys must cover GlobalAchievementKinds.All.
    /// </summary>
    private static IReadOnlyDictionary<string, GlobalAchievementTrackConfig> BuildTrackConfigs()
    {
        var dictionary = new Dictionary<string, GlobalAchievementTrackConfig>(StringComparer.OrdinalIgnoreCase);
        dictionary["create"] = new GlobalAchievementTrackConfig("create", ProposalMilestoneSchedule, MilestoneRewardAmount);
        dictionary["generate"] = new GlobalAchievementTrackConfig("generate", ProposalMilestoneSchedule, MilestoneRewardAmount);
        dictionary["execute"] = new GlobalAchievementTrackConfig("execute", ProposalMilestoneSchedule, MilestoneRewardAmount);
        dictionary["archive"] = new GlobalAchievementTrackConfig("archive", ProposalMilestoneSchedule, MilestoneRewardAmount);
        // The fourth positional argument is Cap, so the daily tracks stop counting at 3000, the
        // last daily milestone.
        dictionary["daily-completion"] = new GlobalAchievementTrackConfig(
            "daily-completion",
            DailyAccumulationMilestoneSchedule,
            DailyCompletionMilestoneRewardAmount,
            3000);
        dictionary["daily-platinum"] = new GlobalAchievementTrackConfig(
            "daily-platinum",
            DailyAccumulationMilestoneSchedule,
            DailyPlatinumMilestoneRewardAmount,
            3000);
        // The only track with a unit size above 1, which routes its display through the
        // raw-progress branches.
        dictionary["token-consumption"] = new GlobalAchievementTrackConfig(
            "token-consumption",
            TokenConsumptionMilestoneSchedule,
            TokenConsumptionMilestoneRewardAmount,
            ProgressUnitSize: TokenConsumptionProgressUnitSize);
        // First-experience tracks have one milestone at 1, a cap of 1, and the default reward
        // unless one is given.
        dictionary["global.first.git-tab"] = FirstExperience(
            "global.first.git-tab",
            "statusBar.globalAchievements.items.first.gitTab.label",
            "statusBar.globalAchievements.hints.gitTab.open");
        dictionary["global.first.ai-commit"] = FirstExperience(
            "global.first.ai-commit",
            "statusBar.globalAchievements.items.first.aiCommit.label",
            "statusBar.globalAchievements.hints.git.aiCommit");
        dictionary["global.first.monospec"] = FirstExperience(
            "global.first.monospec",
            "statusBar.globalAchievements.items.first.monospec.label",
            "statusBar.globalAchievements.hints.monospec.detected");
        dictionary["global.first.turbo-engine-dlc"] = FirstExperience(
            "global.first.turbo-engine-dlc",
            "statusBar.globalAchievements.items.first.turboEngineDlc.label",
            "statusBar.globalAchievements.hints.turboEngineDlc.active",
            TurboEngineDlcFirstExperienceRewardAmount);
        dictionary["global.first.msstore-sponsor"] = FirstExperience(
            "global.first.msstore-sponsor",
            "statusBar.globalAchievements.items.first.msStoreSponsor.label",
            "statusBar.globalAchievements.hints.msStoreSponsor.active",
            MsStoreSponsorFirstExperienceRewardAmount);
        dictionary["global.ai-commit.count"] = Lifetime(
            "global.ai-commit.count",
            "git-scope",
            "statusBar.globalAchievements.items.aiCommit.count.label",
            "statusBar.globalAchievements.hints.git.aiCommit");
        dictionary["global.review-submission.count"] = Lifetime(
            "global.review-submission.count",
            "lifetime-totals",
            "statusBar.globalAchievements.items.reviewSubmission.count.label",
            "statusBar.globalAchievements.hints.review.submission");
        dictionary["global.project.created"] = ProjectCreationLifetime(
            "global.project.created",
            "statusBar.globalAchievements.items.project.created.label",
            "statusBar.globalAchievements.hints.project.created");
        dictionary["global.project.monospec-created"] = ProjectCreationLifetime(
            "global.project.monospec-created",
            "statusBar.globalAchievements.items.project.monospecCreated.label",
            "statusBar.globalAchievements.hints.monospec.created");
        // Counted by distinct repository through ApplyDistinctGlobalProgressAsync, so the first
        // repository alone reaches no milestone.
        dictionary["global.monospec.subrepo-collaboration"] = new GlobalAchievementTrackConfig(
            "global.monospec.subrepo-collaboration",
            [2, 3, 5, 8, 10],
            MilestoneRewardAmount,
            GroupKey: "monospec",
            CategoryKey: "monospec",
            NameKey: "statusBar.globalAchievements.items.monospec.subrepoCollaboration.label",
            SourceHintKey: "statusBar.globalAchievements.hints.monospec.subrepoCollaboration");
        dictionary["global.git.cross-repo-committer"] = new GlobalAchievementTrackConfig(
            "global.git.cross-repo-committer",
            [2, 3, 5, 8, 10],
            MilestoneRewardAmount,
            GroupKey: "git-scope",
            CategoryKey: "git-scope",
            NameKey: "statusBar.globalAchievements.items.git.crossRepoCommitter.label",
            SourceHintKey: "statusBar.globalAchievements.hints.git.crossRepo");
        return dictionary;
    }

    /// <summary>
    /// One-time tracks: a single milestone at 1, capped at 1, in the first-experiences group and
    /// flagged so completion times are recorded.
    /// </summary>
    private static GlobalAchievementTrackConfig FirstExperience(
        string achievementType,
        string nameKey,
        string sourceHintKey,
        long rewardPerMilestone = 10_000_000)
    {
        return new GlobalAchievementTrackConfig(
            achievementType,
            [1],
            rewardPerMilestone,
            Cap: 1,
            GroupKey: "first-experiences",
            CategoryKey: "first-experiences",
            NameKey: nameKey,
            SourceHintKey: sourceHintKey,
            IsFirstExperience: true);
    }

    /// <summary>
    /// Uncapped count tracks on the proposal schedule, using the group key as the category too.
    /// </summary>
    private static GlobalAchievementTrackConfig Lifetime(
        string achievementType,
        string groupKey,
        string nameKey,
        string sourceHintKey)
    {
        return new GlobalAchievementTrackConfig(
            achievementType,
            ProposalMilestoneSchedule,
            MilestoneRewardAmount,
            GroupKey: groupKey,
            CategoryKey: groupKey,
            NameKey: nameKey,
            SourceHintKey: sourceHintKey);
    }

    /// <summary>
    /// Uncapped project-count tracks whose first milestone is 1, so the first project already pays.
    /// </summary>
    private static GlobalAchievementTrackConfig ProjectCreationLifetime(
        string achievementType,
        string nameKey,
        string sourceHintKey)
    {
        return new GlobalAchievementTrackConfig(
            achievementType,
            [1, 3, 5, 8, 10],
            MilestoneRewardAmount,
            GroupKey: "project-creation",
            CategoryKey: "project-creation",
            NameKey: nameKey,
            SourceHintKey: sourceHintKey);
    }

    /// <summary>
    /// Gives 5, 10, 20, 50, 100, 150, 200, then every 50 from 250 to 5000, which is 7 + 96 = 103
    /// milestones.
    /// </summary>
    private static int[] BuildProposalMilestoneSchedule()
    {
        var milestones = new List<int> { 5, 10, 20, 50, 100, 150, 200 };
        for (var value = 250; value <= 5000; value += 50)
        {
            milestones.Add(value);
        }

        return milestones.ToArray();
    }

    /// <summary>
    /// Gives every 5 from 5 to 3000, which is 600 milestones.
    /// </summary>
    private static int[] BuildDailyAccumulationMilestoneSchedule()
    {
        var milestones = new List<int>();
        for (var value = 5; value <= 3000; value += 5)
        {
            milestones.Add(value);
        }

        return milestones.ToArray();
    }

    /// <summary>
    /// Gives every 10 units from 10 to 1,000,000, which is 100,000 milestones, scanned in full on
    /// each token update and snapshot.
    /// </summary>
    private static int[] BuildTokenConsumptionMilestoneSchedule()
    {
        var milestones = new List<int>();
        for (var value = 10; value <= 1_000_000; value += 10)
        {
            milestones.Add(value);
        }

        return milestones.ToArray();
    }

    /// <summary>
    /// Local and Unspecified values both go through ToUniversalTime, which treats Unspecified as
    /// local time.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value)
    {
        return value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
    }

    /// <summary>
    /// Does nothing itself. Calling any grain method is enough for Orleans to activate the grain.
    /// </summary>
    public Task EnsureActivatedAsync() => Task.CompletedTask;

    /// <summary>
    /// Static per-track settings. Milestones must be ascending. Cap limits LifetimeCount.
    /// ProgressUnitSize above 1 switches a track to raw-progress accounting. The keys drive
    /// grouping and display.
    /// </summary>
    private sealed record GlobalAchievementTrackConfig(
        string AchievementType,
        IReadOnlyList<int> Milestones,
        long RewardPerMilestone,
        int? Cap = null,
        long ProgressUnitSize = 1,
        string GroupKey = "",
        string CategoryKey = "",
        string NameKey = "",
        string SourceHintKey = "",
        bool IsFirstExperience = false);
}
