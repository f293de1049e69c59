/*
 * Reads achievement snapshots and a Quavazo balance from Orleans grains and copies them into DTOs.
 * It also manages the custom model catalog for an agent CLI. Daily snapshots tolerate missing
 * achievements, online-growth data or groups by substituting empty values, and both achievement
 * mappers share the group and unlock-context mappers. Creating or updating a model follows one
 * order: build the current settings, resolve the agent CLI, read the catalog grain, pass the
 * change through EnsureModelMutationAllowed, upsert the built entry, then build the settings
 * again. Updates also compare a fingerprint of the earlier custom entry to report sync impact, and
 * they log rather than fail when that comparison throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TallaTia.Libs.Providers.Dsh;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application
{
    public partial class HeroAppService : ApplicationService, IHeroAppService
    {
        /// <summary>
        /// Picks the entity an achievement event is filed under: a session wins over a project, and
        /// with neither the agent key is built from the action and dedupe key. For example,
        /// sessionId "s1" with projectId "p1" gives ("session", "s1"), and both null with action
        /// "run" and key "k" gives ("agent", "run:k"). Only null is tested, so an empty sessionId
        /// still counts as present.
        /// </summary>
        private static (string EntityType, string EntityId) ResolveAchievementTimelineEntity(
            string? projectId,
            string? sessionId,
            string sourceAction,
            string sourceDedupeKey)
        {
            if (sessionId is not null)
            {
                return ("session", sessionId);
            }

            if (projectId is not null)
            {
                return ("project", projectId);
            }

            return ("agent", $"{sourceAction}:{sourceDedupeKey}");
        }

        /// <summary>
        /// Treats null, empty and whitespace-only input as absent and trims everything else, so "
        /// abc " becomes "abc" and "   " becomes null.
        /// </summary>
        private static string? NormalizeAchievementOptional(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value!.Trim();
        }

        private static DateTime NormalizeAchievementEventTimestamp(DateTime value)
        {
            // An unset timestamp (DateTime.MinValue) is taken to mean "no time given" and is
            // replaced by the current UTC time instead of being stored as year one.
            if (value == default)
            {
                return DateTime.UtcNow;
            }

            // Local and Unspecified values both pass through ToUniversalTime, which treats
            // Unspecified as local time, so every returned value has Kind Utc.
            return value.Kind == DateTimeKind.Utc
                ? value
                : value.ToUniversalTime();
        }

        private static DailyAchievementSnapshotDto MapDailyAchievementSnapshot(DailyAchievementSnapshot snapshot)
        {
            // Null achievements or product groups become empty collections, and missing
            // online-growth data becomes a default summary, so the DTO always carries an
            // OnlineGrowth object and non-null lists.
            var achievements = snapshot.Achievements ?? [];
            var onlineGrowth = snapshot.OnlineGrowth ?? new DailyAchievementOnlineGrowthSummary();
            var productGroups = snapshot.ProductBehaviorGroups ?? [];
            // Each collection is copied with a spread into a new collection, so the DTO does not
            // share list instances with the snapshot. A null LatestNotification stays null, and
            // LatestUnlock follows the null rule of MapUnlockContext.
            return new DailyAchievementSnapshotDto
            {
                UserId = snapshot.UserId,
                CycleKey = snapshot.CycleKey,
                CycleStartedAtUtc = snapshot.CycleStartedAtUtc,
                LastSeenAtUtc = snapshot.LastSeenAtUtc,
                NextRefreshAtUtc = snapshot.NextRefreshAtUtc,
                UpdatedAtUtc = snapshot.UpdatedAtUtc,
                TotalProgress = snapshot.TotalProgress,
                TotalTarget = snapshot.TotalTarget,
                Achievements = [.. achievements.Select(item => new DailyAchievementItemDto
                {
                    AchievementType = item.AchievementType,
                    CanonicalKey = item.CanonicalKey,
                    GroupKey = item.GroupKey,
                    GroupOrder = item.GroupOrder,
                    SortOrder = item.SortOrder,
                    GoalType = item.GoalType,
                    NameKey = item.NameKey,
                    Progress = item.Progress,
                    Target = item.Target,
                    IsCompleted = item.IsCompleted,
                    NextRewardAmount = item.NextRewardAmount,
                    CompletionRewardAmount = item.CompletionRewardAmount,
                    TotalRewardEarned = item.TotalRewardEarned,
                    LastRewardAmount = item.LastRewardAmount,
                    UpdatedAtUtc = item.UpdatedAtUtc,
                    CompletedStepCount = item.CompletedStepCount,
                    TotalStepCount = item.TotalStepCount,
                    ClaimedThresholds = [.. item.ClaimedThresholds],
                    CurrentThreshold = item.CurrentThreshold,
                    NextThreshold = item.NextThreshold,
                    RewardLadder = [.. item.RewardLadder.Select(step => new DailyAchievementRewardStepDto
                    {
                        Threshold = step.Threshold,
                        RewardAmount = step.RewardAmount
                    })],
                    LegacyAliases = [.. item.LegacyAliases],
                    CategoryKey = item.CategoryKey,
                    SourceHintKey = item.SourceHintKey,
                    IsBadgeOnly = item.IsBadgeOnly,
                    CompletionContext = item.CompletionContext,
                    IsStale = item.IsStale,
                    ErrorMessageKey = item.ErrorMessageKey
                })],
                OnlineGrowth = new DailyAchievementOnlineGrowthDto
                {
                    State = onlineGrowth.State,
                    Status = onlineGrowth.Status,
                    OnlineMinutesToday = onlineGrowth.OnlineMinutesToday,
                    EarnedToday = onlineGrowth.EarnedToday,
                    DailyCap = onlineGrowth.DailyCap,
                    CurrentMilestoneMinutes = onlineGrowth.CurrentMilestoneMinutes,
                    NextMilestoneMinutes = onlineGrowth.NextMilestoneMinutes,
                    NextRewardAmount = onlineGrowth.NextRewardAmount,
                    LastHeartbeatAtUtc = onlineGrowth.LastHeartbeatAtUtc,
                    TodayKeyUtc = onlineGrowth.TodayKeyUtc
                },
                LatestNotification = snapshot.LatestNotification is null
                    ? null
                    : new DailyAchievementNotificationDto
                    {
                        NotificationId = snapshot.LatestNotification.NotificationId,
                        SourceKind = snapshot.LatestNotification.SourceKind,
                        AchievementType = snapshot.LatestNotification.AchievementType,
                        CanonicalKey = snapshot.LatestNotification.CanonicalKey,
                        GroupKey = snapshot.LatestNotification.GroupKey,
                        GoalType = snapshot.LatestNotification.GoalType,
                        ProgressBefore = snapshot.LatestNotification.ProgressBefore,
                        ProgressAfter = snapshot.LatestNotification.ProgressAfter,
                        Target = snapshot.LatestNotification.Target,
                        ProgressIncrement = snapshot.LatestNotification.ProgressIncrement,
                        RewardAmount = snapshot.LatestNotification.RewardAmount,
                        IsCompleted = snapshot.LatestNotification.IsCompleted,
                        OccurredAtUtc = snapshot.LatestNotification.OccurredAtUtc,
                        OnlineGrowthState = snapshot.LatestNotification.OnlineGrowthState,
                        OnlineGrowthStatus = snapshot.LatestNotification.OnlineGrowthStatus,
                        OnlineMinutesToday = snapshot.LatestNotification.OnlineMinutesToday,
                        NextRewardAmount = snapshot.LatestNotification.NextRewardAmount,
                        ThresholdReached = snapshot.LatestNotification.ThresholdReached,
                        NextThreshold = snapshot.LatestNotification.NextThreshold,
                        CompletedStepCountBefore = snapshot.LatestNotification.CompletedStepCountBefore,
                        CompletedStepCountAfter = snapshot.LatestNotification.CompletedStepCountAfter,
                        TotalStepCount = snapshot.LatestNotification.TotalStepCount
                    },
                ProductBehaviorGroups = [.. productGroups.Select(MapProductBehaviorGroup)],
                LatestUnlock = MapUnlockContext(snapshot.LatestUnlock),
                IsStale = snapshot.IsStale,
                ErrorMessageKey = snapshot.ErrorMessageKey
            };
        }

        /// <summary>
        /// Used by both the daily and global snapshot mappers, so a change to group mapping affects
        /// both DTO shapes. The achievement keys are copied into a new collection.
        /// </summary>
        private static AchievementProductBehaviorGroupDto MapProductBehaviorGroup(AchievementProductBehaviorGroup group)
        {
            return new AchievementProductBehaviorGroupDto
            {
                GroupKey = group.GroupKey,
                CategoryKey = group.CategoryKey,
                GroupOrder = group.GroupOrder,
                AchievementKeys = [.. group.AchievementKeys]
            };
        }

        private static AchievementUnlockContextDto? MapUnlockContext(AchievementUnlockContext? context)
        {
            // No unlock yet maps to a null DTO rather than an empty one, so callers can tell
            // "nothing unlocked" apart from a zeroed unlock.
            if (context is null)
            {
                return null;
            }

            return new AchievementUnlockContextDto
            {
                NotificationId = context.NotificationId,
                AchievementType = context.AchievementType,
                GroupKey = context.GroupKey,
                CategoryKey = context.CategoryKey,
                Threshold = context.Threshold,
                Milestone = context.Milestone,
                RewardAmount = context.RewardAmount,
                OccurredAtUtc = context.OccurredAtUtc
            };
        }

        private Task<DshImageInputDecision> ResolveDshImageInputAsync(
            HeroAgentCliSettingConfiguration primary,
            CancellationToken cancellationToken)
        {
            var defaultParameters = primary.DefaultParameters;
            // The startup timeout comes from the "startupTimeoutMs" default parameter. A missing
            // key gives null, which TryParse rejects, and non-numeric, zero or negative values
            // also fall back to DefaultDshStartupTimeoutMs. "5000" yields 5000 ms, while "0", "-1"
            // or "abc" yield the default.
            var startupTimeoutMs = int.TryParse(
                defaultParameters.GetValueOrDefault("startupTimeoutMs"),
                out var parsedTimeout)
                && parsedTimeout > 0
                    ? parsedTimeout
                    : DefaultDshStartupTimeoutMs;

            // The resolver's task is returned directly without awaiting, so its exceptions and
            // cancellation surface to whoever awaits this method.
            return _dshImageInputResolver.ResolveAsync(
                new global::TallaTia.Libs.Providers.Dsh.DshOptions
                {
                    // The "binary", "provider" and "model" default parameters are each passed
                    // through NormalizeOptional before they fill the executable path, provider and
                    // model.
                    ExecutablePath = NormalizeOptional(defaultParameters.GetValueOrDefault("binary")),
                    Provider = NormalizeOptional(defaultParameters.GetValueOrDefault("provider")),
                    Model = NormalizeOptional(defaultParameters.GetValueOrDefault("model")),
                    StartupTimeout = TimeSpan.FromMilliseconds(startupTimeoutMs)
                },
                cancellationToken);
        }

        private static List<string> BuildDshAwareSupportedFeatures(
            HeroAgentCliSettingConfiguration primary,
            DshImageInputDecision? imageInput)
        {
            // ToList copies the configured features, so adding "image" here does not change
            // primary.Features.
            var features = primary.Features.ToList();
            // "image" is appended only when a decision exists, reports Supported, and is not
            // already listed. The check is ordinal and case-sensitive, so an existing "Image" does
            // not prevent "image" from being added. ["text"] with a Supported decision becomes
            // ["text", "image"], and any other status leaves the list as configured.
            if (imageInput is not null &&
                imageInput.Status == DshImageInputStatus.Supported &&
                !features.Contains("image", StringComparer.Ordinal))
            {
                features.Add("image");
            }

            return features;
        }

        /// <inheritdoc />
        public async Task<GlobalAchievementSnapshotDto> GetGlobalAchievementSnapshotAsync(CancellationToken cancellationToken = default)
        {
            // The token is checked once before the grain call and is not passed to the grain, so
            // cancellation after this point does not stop the snapshot read.
            cancellationToken.ThrowIfCancellationRequested();
            return MapGlobalAchievementSnapshot(await _grainFactory.GetGlobalAchievementGrain().GetSnapshotAsync());
        }

        /// <summary>
        /// Unlike the daily mapper, Tracks and ProductBehaviorGroups are enumerated directly with
        /// no empty fallback. Groups and the unlock context go through the same shared mappers as
        /// daily snapshots.
        /// </summary>
        private static GlobalAchievementSnapshotDto MapGlobalAchievementSnapshot(GlobalAchievementSnapshot snapshot)
        {
            return new GlobalAchievementSnapshotDto
            {
                UserId = snapshot.UserId,
                UpdatedAtUtc = snapshot.UpdatedAtUtc,
                TotalRewardEarned = snapshot.TotalRewardEarned,
                Tracks = [.. snapshot.Tracks.Select(item => new GlobalAchievementTrackDto
                {
                    AchievementType = item.AchievementType,
                    LifetimeCount = item.LifetimeCount,
                    LastCompletedMilestone = item.LastCompletedMilestone,
                    NextMilestone = item.NextMilestone,
                    CurrentMilestoneFloor = item.CurrentMilestoneFloor,
                    ProgressInCurrentMilestone = item.ProgressInCurrentMilestone,
                    ProgressTarget = item.ProgressTarget,
                    CompletedAllMilestones = item.CompletedAllMilestones,
                    RewardPerMilestone = item.RewardPerMilestone,
                    TotalRewardEarned = item.TotalRewardEarned,
                    LastRewardAmount = item.LastRewardAmount,
                    UpdatedAtUtc = item.UpdatedAtUtc,
                    RawProgressValue = item.RawProgressValue,
                    ProgressUnitSize = item.ProgressUnitSize,
                    RemainingRawProgressToNextMilestone = item.RemainingRawProgressToNextMilestone,
                    GroupKey = item.GroupKey,
                    CategoryKey = item.CategoryKey,
                    NameKey = item.NameKey,
                    SourceHintKey = item.SourceHintKey,
                    CompletedAtUtc = item.CompletedAtUtc,
                    IsFirstExperience = item.IsFirstExperience
                })],
                LatestNotification = snapshot.LatestNotification is null
                    ? null
                    : new GlobalAchievementNotificationDto
                    {
                        NotificationId = snapshot.LatestNotification.NotificationId,
                        SourceKind = snapshot.LatestNotification.SourceKind,
                        AchievementType = snapshot.LatestNotification.AchievementType,
                        LifetimeCount = snapshot.LatestNotification.LifetimeCount,
                        CompletedMilestone = snapshot.LatestNotification.CompletedMilestone,
                        RewardAmount = snapshot.LatestNotification.RewardAmount,
                        NextMilestone = snapshot.LatestNotification.NextMilestone,
                        CompletedAllMilestones = snapshot.LatestNotification.CompletedAllMilestones,
                        OccurredAtUtc = snapshot.LatestNotification.OccurredAtUtc,
                        ProgressUnitSize = snapshot.LatestNotification.ProgressUnitSize,
                        RemainingRawProgressToNextMilestone = snapshot.LatestNotification.RemainingRawProgressToNextMilestone
                    },
                ProductBehaviorGroups = [.. snapshot.ProductBehaviorGroups.Select(MapProductBehaviorGroup)],
                LatestUnlock = MapUnlockContext(snapshot.LatestUnlock),
                IsStale = snapshot.IsStale,
                ErrorMessageKey = snapshot.ErrorMessageKey
            };
        }

        /// <inheritdoc />
        public async Task<QuavazoStatusDto> GetQuavazoStatusAsync(
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The grain is always queried with the fixed key "__global_single_user__", so every
            // caller receives the same snapshot regardless of who is signed in.
            var snapshot = await _grainFactory
                .GetQuavazoGrain()
                .GetSnapshotForUserAsync("__global_single_user__");

            // A negative stored balance is reported as zero, and PublicBalance and TotalBalance
            // both receive this clamped value. For example, -20 becomes 0 for both. The daily
            // consumed amount is clamped the same way, and a null day key becomes an empty string.
            var balance = Math.Max(0L, snapshot.PublicBalance);
            return new QuavazoStatusDto
            {
                PublicBalance = balance,
                TotalBalance = balance,
                UpdatedAtUtc = snapshot.UpdatedAtUtc,
                DailyConsumedAmount = Math.Max(0L, snapshot.DailyConsumedAmount),
                TodayKeyUtc = snapshot.TodayKeyUtc ?? string.Empty,
                ViewerAutoGrowth = snapshot.ViewerAutoGrowth is null
                    ? null
                    : new QuavazoAutoGrowthStatusDto
                    {
                        Status = snapshot.ViewerAutoGrowth.Status,
                        OnlineMinutesToday = snapshot.ViewerAutoGrowth.OnlineMinutesToday,
                        EarnedToday = snapshot.ViewerAutoGrowth.EarnedToday,
                        DailyCap = snapshot.ViewerAutoGrowth.DailyCap,
                        CurrentMilestoneMinutes = snapshot.ViewerAutoGrowth.CurrentMilestoneMinutes,
                        NextMilestoneMinutes = snapshot.ViewerAutoGrowth.NextMilestoneMinutes,
                        NextRewardAmount = snapshot.ViewerAutoGrowth.NextRewardAmount,
                        LastHeartbeatAtUtc = snapshot.ViewerAutoGrowth.LastHeartbeatAtUtc,
                        TodayKeyUtc = snapshot.ViewerAutoGrowth.TodayKeyUtc
                    }
            };
        }

        /// <inheritdoc />
        public async Task<HeroSystemSettingsDto> GetHeroSystemSettingsAsync(CancellationToken cancellationToken = default)
        {
            // Delegates to the shared settings builder, which the create and update paths also use
            // before and after they write.
            return await BuildHeroSystemSettingsAsync(cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HeroSystemSettingsDto> CreateModelAsync(
            CreateHeroModelDto input,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(input);

            // Current settings are needed first, because the target agent CLI is resolved from
            // them and because their default-source models feed the mutation check.
            var currentSettings = await BuildHeroSystemSettingsAsync(cancellationToken);
            var primary = GetRequiredAgentCli(currentSettings, input.AgentCliId);

            var grain = _grainFactory.GetModelCatalogGrain(ResolveModelCatalogUserId());
            var currentCatalog = await grain.GetCatalogAsync();
            // Only models whose Source matches DefaultModelSource, ignoring case, are passed on as
            // built-in definitions. Custom entries come from currentCatalog instead.
            var currentDefinitions = currentSettings.Models
                .Where(item => string.Equals(item.Source, DefaultModelSource, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // A blank id is replaced by one generated from the CLI id and the model name. A
            // supplied id is trimmed, so " m1 " and "m1" name the same model.
            var normalizedId = string.IsNullOrWhiteSpace(input.Id)
                ? GenerateCustomModelId(primary.Id, input.Name)
                : input.Id.Trim();
            // isCreate true lets the check apply create-specific rules before anything is written
            // to the grain.
            EnsureModelMutationAllowed(normalizedId, input.AgentCliId, currentCatalog, currentDefinitions, isCreate: true);
            var entry = BuildCustomStateEntry(
                normalizedId,
                primary,
                currentCatalog,
                currentDefinitions,
                input.Name,
                input.Family,
                input.Summary,
                input.Icon,
                input.SourceLabel,
                input.SortOrder,
                input.DefaultParameters,
                input.FieldConstraints);

            // The catalog is rebuilt after the upsert, so the returned settings include the new
            // entry as the settings builder sees it.
            await grain.UpsertAsync(entry);
            return await BuildHeroSystemSettingsAsync(cancellationToken);
        }

        /// <inheritdoc />
        public async Task<UpdateHeroModelResultDto> UpdateModelAsync(
            string modelId,
            UpdateHeroModelDto input,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(input);
            // A blank model id is rejected with a user-facing message before any settings or grain
            // state is read.
            if (string.IsNullOrWhiteSpace(modelId))
            {
                throw new UserFriendlyException("Model id is required.");
            }

            var currentSettings = await BuildHeroSystemSettingsAsync(cancellationToken);
            var primary = GetRequiredAgentCli(currentSettings, input.AgentCliId);

            var grain = _grainFactory.GetModelCatalogGrain(ResolveModelCatalogUserId());
            var currentCatalog = await grain.GetCatalogAsync();
            var currentDefinitions = currentSettings.Models
                .Where(item => string.Equals(item.Source, DefaultModelSource, StringComparison.OrdinalIgnoreCase))
                .ToList();

            var normalizedModelId = modelId.Trim();
            EnsureModelMutationAllowed(normalizedModelId, input.AgentCliId, currentCatalog, currentDefinitions, isCreate: false);
            // The earlier custom entry is looked up under the resolved CLI id. It is converted to
            // a DTO only so that a fingerprint of the pre-update state can be taken. With no
            // earlier entry, the fingerprint stays null and sync detection is skipped.
            var existingEntry = TryGetCustomModelEntry(currentCatalog, primary.Id, normalizedModelId);
            var previousSettings = existingEntry is null
                ? null
                : ToModelDto(normalizedModelId, existingEntry, primary, CustomModelSource, isEditable: true, sourceTemplateId: existingEntry.Id);
            var previousFingerprint = previousSettings is null ? null : BuildModelFingerprint(previousSettings);
            var entry = BuildCustomStateEntry(
                normalizedModelId,
                primary,
                currentCatalog,
                currentDefinitions,
                input.Name,
                input.Family,
                input.Summary,
                input.Icon,
                input.SourceLabel,
                input.SortOrder,
                input.DefaultParameters,
                input.FieldConstraints);

            await grain.UpsertAsync(entry);
            var updatedSettings = await BuildHeroSystemSettingsAsync(cancellationToken);
            // The result starts with an empty sync impact, so SyncImpact is never null even when
            // detection is skipped or fails.
            var syncImpact = CreateEmptyModelSyncImpact(normalizedModelId, primary.Id);

            // Sync impact is computed only when an earlier custom entry existed to compare
            // against.
            if (!string.IsNullOrWhiteSpace(previousFingerprint))
            {
                try
                {
                    // The updated model is located again in the rebuilt settings by id and CLI id,
                    // ignoring case. If the settings builder no longer exposes it, the empty
                    // impact is kept.
                    var updatedModel = updatedSettings.Models.FirstOrDefault(item =>
                        string.Equals(item.Id, normalizedModelId, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase));
                    if (updatedModel is not null)
                    {
                        syncImpact = await BuildModelSyncImpactAsync(
                            normalizedModelId,
                            primary.Id,
                            updatedModel,
                            previousFingerprint,
                            cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    // By this point the upsert has already been committed. A detection failure is
                    // therefore logged and swallowed, so the caller still gets the new settings
                    // with the empty impact instead of an error.
                    Logger.LogError(
                        ex,
                        "Model catalog update succeeded but sync detection failed for {ModelId} under {AgentCliId}.",
                        normalizedModelId,
                        primary.Id);
                }
            }

            // Returns the rebuilt settings together with the computed impact, or the empty one
            // when there was no earlier entry, no match or a failure.
            return new UpdateHeroModelResultDto
            {
                Settings = updatedSettings,
                SyncImpact = syncImpact
            };
        }
    }
}
