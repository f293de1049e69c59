/*
 * Converts application-layer hero, achievement, points and quavazo results into the gRPC contract
 * messages that the hero services return, plus one request message for achievement events. The
 * snapshot mappers at the top hand their nested parts to the smaller mappers below. A daily or
 * global snapshot therefore fans out into item, reward-step, notification, online-growth, track,
 * unlock-context and behavior-group conversions. Collections on a message are filled with AddRange
 * after it is built. Optional fields are set only when the source value is non-null and are
 * otherwise left absent. All methods are static and keep no state.
 */
using CalsaBex.HttpApi.GrpcContracts.Auth.V1;
using CalsaBex.HttpApi.GrpcContracts.Common;
using CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.HttpApi.GrpcContracts.Ryze.V1;
using CalsaBex.Application.Contracts.Dtos.Common;
using CalsaBex.Application.Contracts.Dtos.Hero;

namespace CalsaBex.HttpApi.GrpcMappers;

public static class HeroGrpcMapper
{
    /// <summary>
    /// Builds the daily snapshot message in three steps: scalars and timestamps go in the
    /// initializer, nested objects go through the sibling mappers, and the two lists are appended
    /// afterwards. LatestUnlock may end up null, because ToAchievementUnlockContextDto returns null
    /// for a null input.
    /// </summary>
    public static DailyAchievementSnapshotDto ToDailyAchievementSnapshotDto(DailyAchievementSnapshot source)
    {
        var response = new DailyAchievementSnapshotDto
        {
            UserId = source.UserId,
            CycleKey = source.CycleKey,
            CycleStartedAtUtc = source.CycleStartedAtUtc.ToUtcTimestamp(),
            LastSeenAtUtc = source.LastSeenAtUtc.ToUtcTimestamp(),
            NextRefreshAtUtc = source.NextRefreshAtUtc.ToUtcTimestamp(),
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp(),
            TotalProgress = source.TotalProgress,
            TotalTarget = source.TotalTarget,
            OnlineGrowth = ToDailyAchievementOnlineGrowthDto(source.OnlineGrowth),
            LatestNotification = ToDailyAchievementNotificationDto(source.LatestNotification),
            LatestUnlock = ToAchievementUnlockContextDto(source.LatestUnlock),
            IsStale = source.IsStale
        };
        // Achievements and ProductBehaviorGroups are appended to the message's own collections
        // instead of being assigned. Their order follows the source sequences.
        response.Achievements.AddRange(source.Achievements.Select(ToDailyAchievementItemDto));
        response.ProductBehaviorGroups.AddRange(source.ProductBehaviorGroups.Select(ToAchievementProductBehaviorGroupDto));
        // The error key is copied only when present, so a snapshot without an error leaves the
        // optional field unset.
        if (source.ErrorMessageKey != null)
        {
            response.ErrorMessageKey = source.ErrorMessageKey;
        }
        return response;
    }

    /// <summary>
    /// Has the same shape as the daily mapper but carries lifetime progress: tracks instead of
    /// daily items, a global notification, and no cycle or online-growth data. Behavior groups
    /// reuse the same group mapper as the daily snapshot.
    /// </summary>
    public static GlobalAchievementSnapshotDto ToGlobalAchievementSnapshotDto(GlobalAchievementSnapshot source)
    {
        var response = new GlobalAchievementSnapshotDto
        {
            UserId = source.UserId,
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp(),
            TotalRewardEarned = source.TotalRewardEarned,
            LatestNotification = ToGlobalAchievementNotificationDto(source.LatestNotification),
            LatestUnlock = ToAchievementUnlockContextDto(source.LatestUnlock),
            IsStale = source.IsStale
        };
        response.Tracks.AddRange(source.Tracks.Select(ToGlobalAchievementTrackDto));
        response.ProductBehaviorGroups.AddRange(source.ProductBehaviorGroups.Select(ToAchievementProductBehaviorGroupDto));
        if (source.ErrorMessageKey != null)
        {
            response.ErrorMessageKey = source.ErrorMessageKey;
        }
        return response;
    }

    /// <summary>
    /// Packs the daily and global snapshots produced by one ingested event into a single result. It
    /// reuses the two snapshot mappers, so both halves are shaped exactly like the responses of
    /// GetDailyAchievements and GetGlobalAchievements.
    /// </summary>
    public static AchievementEventIngestionResultDto ToAchievementEventIngestionResult(AchievementEventIngestionResult source)
    {
        return new AchievementEventIngestionResultDto
        {
            Daily = ToDailyAchievementSnapshotDto(source.Daily),
            Global = ToGlobalAchievementSnapshotDto(source.Global)
        };
    }

    /// <summary>
    /// Turns an application event request into the contract request message. IngestAchievementEvent
    /// uses GrpcDtoMapper.FromAchievementEventRequestDto for the reverse step. ViewerId,
    /// SourceAction, OccurredAtUtc and SourceDedupeKey are always assigned, and the three ids are
    /// copied only when non-null.
    /// </summary>
    public static AchievementEventRequestDto ToAchievementEventRequestDto(AchievementEventRequest source)
    {
        var response = new AchievementEventRequestDto
        {
            ViewerId = source.ViewerId,
            SourceAction = source.SourceAction,
            OccurredAtUtc = source.OccurredAtUtc.ToUtcTimestamp(),
            SourceDedupeKey = source.SourceDedupeKey
        };
        if (source.ProjectId != null)
        {
            response.ProjectId = source.ProjectId;
        }
        if (source.RepositoryId != null)
        {
            response.RepositoryId = source.RepositoryId;
        }
        if (source.SessionId != null)
        {
            response.SessionId = source.SessionId;
        }
        // A null Metadata leaves the message's map as constructed.
        if (source.Metadata != null)
        {
            // Entries are copied one at a time through the indexer, which overwrites a key that is
            // already present instead of failing.
            foreach (var kvp in source.Metadata)
            {
                response.Metadata[kvp.Key] = kvp.Value;
            }
        }
        return response;
    }

    public static UserPointsSnapshotDto ToUserPointsSnapshotDto(UserPointsSnapshot source)
    {
        return new UserPointsSnapshotDto
        {
            UserId = source.UserId,
            Balance = source.Balance,
            RulesVersion = source.RulesVersion,
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp()
        };
    }

    /// <summary>
    /// Copies the balances and the UTC day key, and takes the viewer's auto-growth block from
    /// ToQuavazoAutoGrowthStatusDto. This method guards no field for null.
    /// </summary>
    public static QuavazoStatusDto ToQuavazoStatusDto(QuavazoStatusView source)
    {
        var response = new QuavazoStatusDto
        {
            PublicBalance = source.PublicBalance,
            TotalBalance = source.TotalBalance,
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp(),
            DailyConsumedAmount = source.DailyConsumedAmount,
            TodayKeyUtc = source.TodayKeyUtc,
            ViewerAutoGrowth = ToQuavazoAutoGrowthStatusDto(source.ViewerAutoGrowth)
        };
        return response;
    }

    public static HeroUnlockSnapshotDto ToHeroUnlockSnapshotDto(HeroUnlockSnapshot source)
    {
        var response = new HeroUnlockSnapshotDto();

        // Each entry is projected inline rather than through a separate mapper. The nested
        // UnlockedSkinIds initializer calls Add on the new message's existing collection, passing
        // the whole source list as one argument, so every skin id of that entry is appended. An
        // entry with no skins yields an empty list.
        response.Entries.AddRange(source.Entries.Select(entry => new HeroProgressionEntryDto
        {
            HeroPoolId = entry.HeroPoolId,
            IsMainIntroUnlocked = entry.IsMainIntroUnlocked,
            UnlockedSkinIds =
            {
                entry.UnlockedSkinIds
            }
        }));

        return response;
    }

    /// <summary>
    /// Required values go in the initializer, then three lists are appended, then six optional
    /// fields are set only when the source holds them. Nullable numbers are unwrapped with .Value
    /// inside their checks. For example, a null NextThreshold leaves the field unset rather than
    /// sending 0.
    /// </summary>
    public static DailyAchievementItemDto ToDailyAchievementItemDto(DailyAchievementItem source)
    {
        var response = new DailyAchievementItemDto
        {
            AchievementType = source.AchievementType,
            CanonicalKey = source.CanonicalKey,
            GroupKey = source.GroupKey,
            GroupOrder = source.GroupOrder,
            SortOrder = source.SortOrder,
            GoalType = source.GoalType,
            NameKey = source.NameKey,
            Progress = source.Progress,
            Target = source.Target,
            IsCompleted = source.IsCompleted,
            CompletionRewardAmount = source.CompletionRewardAmount,
            TotalRewardEarned = source.TotalRewardEarned,
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp(),
            CompletedStepCount = source.CompletedStepCount,
            TotalStepCount = source.TotalStepCount,
            CategoryKey = source.CategoryKey,
            SourceHintKey = source.SourceHintKey,
            IsBadgeOnly = source.IsBadgeOnly,
            IsStale = source.IsStale
        };
        response.ClaimedThresholds.AddRange(source.ClaimedThresholds);
        // Reward steps map one to one through ToDailyAchievementRewardStepDto and keep the
        // ladder's source order.
        response.RewardLadder.AddRange(source.RewardLadder.Select(ToDailyAchievementRewardStepDto));
        response.LegacyAliases.AddRange(source.LegacyAliases);
        if (source.NextRewardAmount != null)
        {
            response.NextRewardAmount = source.NextRewardAmount.Value;
        }
        if (source.LastRewardAmount != null)
        {
            response.LastRewardAmount = source.LastRewardAmount.Value;
        }
        if (source.CurrentThreshold != null)
        {
            response.CurrentThreshold = source.CurrentThreshold.Value;
        }
        if (source.NextThreshold != null)
        {
            response.NextThreshold = source.NextThreshold.Value;
        }
        if (source.CompletionContext != null)
        {
            response.CompletionContext = source.CompletionContext;
        }
        if (source.ErrorMessageKey != null)
        {
            response.ErrorMessageKey = source.ErrorMessageKey;
        }
        return response;
    }

    public static DailyAchievementRewardStepDto ToDailyAchievementRewardStepDto(DailyAchievementRewardStep source)
    {
        return new DailyAchievementRewardStepDto
        {
            Threshold = source.Threshold,
            RewardAmount = source.RewardAmount
        };
    }

    /// <summary>
    /// The progress numbers, step counts and timestamp are always copied. Identifying keys,
    /// online-growth details and threshold values are copied only when present. For example, a
    /// notification with a null AchievementType leaves that field unset in the message.
    /// </summary>
    public static DailyAchievementNotificationDto ToDailyAchievementNotificationDto(DailyAchievementNotification source)
    {
        var response = new DailyAchievementNotificationDto
        {
            NotificationId = source.NotificationId,
            SourceKind = source.SourceKind,
            ProgressBefore = source.ProgressBefore,
            ProgressAfter = source.ProgressAfter,
            Target = source.Target,
            ProgressIncrement = source.ProgressIncrement,
            RewardAmount = source.RewardAmount,
            IsCompleted = source.IsCompleted,
            OccurredAtUtc = source.OccurredAtUtc.ToUtcTimestamp(),
            CompletedStepCountBefore = source.CompletedStepCountBefore,
            CompletedStepCountAfter = source.CompletedStepCountAfter,
            TotalStepCount = source.TotalStepCount
        };
        if (source.AchievementType != null)
        {
            response.AchievementType = source.AchievementType;
        }
        if (source.CanonicalKey != null)
        {
            response.CanonicalKey = source.CanonicalKey;
        }
        if (source.GroupKey != null)
        {
            response.GroupKey = source.GroupKey;
        }
        if (source.GoalType != null)
        {
            response.GoalType = source.GoalType;
        }
        if (source.OnlineGrowthState != null)
        {
            response.OnlineGrowthState = source.OnlineGrowthState;
        }
        if (source.OnlineGrowthStatus != null)
        {
            response.OnlineGrowthStatus = source.OnlineGrowthStatus;
        }
        // Nullable integers are unwrapped only after the check, so an absent value stays absent
        // instead of turning into a default number.
        if (source.OnlineMinutesToday != null)
        {
            response.OnlineMinutesToday = source.OnlineMinutesToday.Value;
        }
        if (source.NextRewardAmount != null)
        {
            response.NextRewardAmount = source.NextRewardAmount.Value;
        }
        if (source.ThresholdReached != null)
        {
            response.ThresholdReached = source.ThresholdReached.Value;
        }
        if (source.NextThreshold != null)
        {
            response.NextThreshold = source.NextThreshold.Value;
        }
        return response;
    }

    /// <summary>
    /// Status is optional in the proto here. The field of the same name in the quavazo
    /// auto-growth message is a plain string and is always assigned.
    /// </summary>
    public static DailyAchievementOnlineGrowthDto ToDailyAchievementOnlineGrowthDto(DailyAchievementOnlineGrowth source)
    {
        var response = new DailyAchievementOnlineGrowthDto
        {
            State = source.State,
            OnlineMinutesToday = source.OnlineMinutesToday,
            EarnedToday = source.EarnedToday,
            DailyCap = source.DailyCap,
            CurrentMilestoneMinutes = source.CurrentMilestoneMinutes,
            LastHeartbeatAtUtc = source.LastHeartbeatAtUtc.ToUtcTimestamp(),
            TodayKeyUtc = source.TodayKeyUtc
        };
        if (source.Status != null)
        {
            response.Status = source.Status;
        }
        // When NextMilestoneMinutes or NextRewardAmount is null, the message omits that field
        // instead of carrying zero.
        if (source.NextMilestoneMinutes != null)
        {
            response.NextMilestoneMinutes = source.NextMilestoneMinutes.Value;
        }
        if (source.NextRewardAmount != null)
        {
            response.NextRewardAmount = source.NextRewardAmount.Value;
        }
        return response;
    }

    /// <summary>
    /// LifetimeCount, CompletedMilestone, RewardAmount and CompletedAllMilestones are always set.
    /// NextMilestone and the two progress-unit values are optional and copied only when non-null.
    /// </summary>
    public static GlobalAchievementNotificationDto ToGlobalAchievementNotificationDto(GlobalAchievementNotification source)
    {
        var response = new GlobalAchievementNotificationDto
        {
            NotificationId = source.NotificationId,
            SourceKind = source.SourceKind,
            AchievementType = source.AchievementType,
            LifetimeCount = source.LifetimeCount,
            CompletedMilestone = source.CompletedMilestone,
            RewardAmount = source.RewardAmount,
            CompletedAllMilestones = source.CompletedAllMilestones,
            OccurredAtUtc = source.OccurredAtUtc.ToUtcTimestamp()
        };
        if (source.NextMilestone != null)
        {
            response.NextMilestone = source.NextMilestone.Value;
        }
        if (source.ProgressUnitSize != null)
        {
            response.ProgressUnitSize = source.ProgressUnitSize.Value;
        }
        if (source.RemainingRawProgressToNextMilestone != null)
        {
            response.RemainingRawProgressToNextMilestone = source.RemainingRawProgressToNextMilestone.Value;
        }
        return response;
    }

    /// <summary>
    /// Milestone progress is split into two parts. The floor and the progress within the current
    /// milestone are always present. The last and next milestones, target, raw progress and unit
    /// values are optional.
    /// </summary>
    public static GlobalAchievementTrackDto ToGlobalAchievementTrackDto(GlobalAchievementTrack source)
    {
        var response = new GlobalAchievementTrackDto
        {
            AchievementType = source.AchievementType,
            LifetimeCount = source.LifetimeCount,
            CurrentMilestoneFloor = source.CurrentMilestoneFloor,
            ProgressInCurrentMilestone = source.ProgressInCurrentMilestone,
            CompletedAllMilestones = source.CompletedAllMilestones,
            RewardPerMilestone = source.RewardPerMilestone,
            TotalRewardEarned = source.TotalRewardEarned,
            UpdatedAtUtc = source.UpdatedAtUtc.ToUtcTimestamp(),
            GroupKey = source.GroupKey,
            CategoryKey = source.CategoryKey,
            NameKey = source.NameKey,
            SourceHintKey = source.SourceHintKey,
            IsFirstExperience = source.IsFirstExperience
        };
        if (source.LastCompletedMilestone != null)
        {
            response.LastCompletedMilestone = source.LastCompletedMilestone.Value;
        }
        if (source.NextMilestone != null)
        {
            response.NextMilestone = source.NextMilestone.Value;
        }
        if (source.ProgressTarget != null)
        {
            response.ProgressTarget = source.ProgressTarget.Value;
        }
        if (source.LastRewardAmount != null)
        {
            response.LastRewardAmount = source.LastRewardAmount.Value;
        }
        if (source.RawProgressValue != null)
        {
            response.RawProgressValue = source.RawProgressValue.Value;
        }
        if (source.ProgressUnitSize != null)
        {
            response.ProgressUnitSize = source.ProgressUnitSize.Value;
        }
        if (source.RemainingRawProgressToNextMilestone != null)
        {
            response.RemainingRawProgressToNextMilestone = source.RemainingRawProgressToNextMilestone.Value;
        }
        // CompletedAtUtc is nullable, so its value is unwrapped before ToUtcTimestamp, and a null
        // leaves the field absent.
        if (source.CompletedAtUtc != null)
        {
            response.CompletedAtUtc = source.CompletedAtUtc.Value.ToUtcTimestamp();
        }
        return response;
    }

    /// <summary>
    /// Status is assigned directly here; only the two next-milestone values are treated as
    /// optional.
    /// </summary>
    public static QuavazoAutoGrowthStatusDto ToQuavazoAutoGrowthStatusDto(QuavazoAutoGrowthStatusView source)
    {
        var response = new QuavazoAutoGrowthStatusDto
        {
            Status = source.Status,
            OnlineMinutesToday = source.OnlineMinutesToday,
            EarnedToday = source.EarnedToday,
            DailyCap = source.DailyCap,
            CurrentMilestoneMinutes = source.CurrentMilestoneMinutes,
            LastHeartbeatAtUtc = source.LastHeartbeatAtUtc.ToUtcTimestamp(),
            TodayKeyUtc = source.TodayKeyUtc
        };
        if (source.NextMilestoneMinutes != null)
        {
            response.NextMilestoneMinutes = source.NextMilestoneMinutes.Value;
        }
        if (source.NextRewardAmount != null)
        {
            response.NextRewardAmount = source.NextRewardAmount.Value;
        }
        return response;
    }

    /// <summary>
    /// This is the only mapper here that accepts and returns null. Both snapshot mappers assign its
    /// result straight to LatestUnlock, so a missing unlock yields no unlock context.
    /// </summary>
    public static AchievementUnlockContextDto? ToAchievementUnlockContextDto(AchievementUnlockContext? source)
    {
        if (source == null)
        {
            return null;
        }
        var response = new AchievementUnlockContextDto
        {
            NotificationId = source.NotificationId,
            AchievementType = source.AchievementType,
            GroupKey = source.GroupKey,
            CategoryKey = source.CategoryKey,
            RewardAmount = source.RewardAmount,
            OccurredAtUtc = source.OccurredAtUtc.ToUtcTimestamp()
        };
        if (source.Threshold != null)
        {
            response.Threshold = source.Threshold.Value;
        }
        if (source.Milestone != null)
        {
            response.Milestone = source.Milestone.Value;
        }
        return response;
    }

    public static AchievementProductBehaviorGroupDto ToAchievementProductBehaviorGroupDto(AchievementProductBehaviorGroup source)
    {
        var response = new AchievementProductBehaviorGroupDto
        {
            GroupKey = source.GroupKey,
            CategoryKey = source.CategoryKey,
            GroupOrder = source.GroupOrder
        };
        // Achievement keys are appended after construction and keep their source order.
        response.AchievementKeys.AddRange(source.AchievementKeys);
        return response;
    }
}
