/*
 * Turns domain snapshots and status objects into SignalR DTOs and pushes them to browser clients
 * through the typed MessageHub context, with one public method per client event. A typical method
 * checks its argument for null, builds or forwards a DTO, writes a Debug log line and then awaits
 * a hub call. Private static mappers build the nested DTOs for git snapshots, Quavazo balances,
 * product-behavior groups and unlock contexts. Most events go to every connected client. The
 * generic message and the agent-work update go only to a session group named through
 * SignalRDtoBase, and a Quavazo update for a named viewer is also sent to that user. The class
 * holds only injected services and no mutable state, so its methods can be called in any order.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using CalsaBex.SignalR.Hubs;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using Volo.Abp.Uow;

namespace CalsaBex.SignalR;

/// <summary>
/// Service for sending messages via SignalR to target clients.
/// </summary>
[AutoConstructor]
public partial class MessageService : IMessageService
{
    /// <summary>
    /// Typed hub context: each call such as ReceiveMessage or SessionUpdated invokes the
    /// IMessageClient method of the same name on the selected clients, so the client event name is
    /// fixed by that interface, not by strings here.
    /// </summary>
    private readonly IHubContext<MessageHub, IMessageClient> _hubContext;
    /// <summary>
    /// Every send writes its log line at Debug level before the hub call, so the line appears even
    /// if the send itself then fails.
    /// </summary>
    private readonly ILogger<MessageService> _logger;
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Sends a generic message to a specific session/agent group.
    /// </summary>
    public async Task SendToSessionAsync<T>(SessionId sessionId, T payload)
        where T : SignalRDtoBase
    {
        // The payload's Target is set to the group it goes to, so clients receiving the generic
        // message can tell which session it belongs to.
        var groupName = GetSessionGroupName(sessionId);
        // The payload is a reference type (T derives from the SignalRDtoBase class), so this
        // changes the caller's own object, which keeps the group name as Target after the call
        // returns.
        payload.Target = groupName;

        // Only connections that joined this group name receive the message. If none have joined,
        // the call completes and no one is reached.
        await _hubContext.Clients.Group(groupName).ReceiveMessage(payload);
    }

    /// <summary>
    /// Sends a session update to all connected clients.
    /// </summary>
    public async Task SendSessionUpdatedAsync(SessionId sessionId, SessionResponseDto sessionDto)
    {
        // The DTO is built from both the session id and the session response. Unlike the group
        // sends, no Target is set here.
        var dto = SessionUpdatedDto.Create(sessionId, sessionDto);
        _logger.LogDebug("Broadcasting SessionUpdatedDto for session {SessionId} to all clients", sessionId);
        // Every connected client gets the update, whether or not it joined this session's group.
        await _hubContext.Clients.All.SessionUpdated(dto);
    }

    /// <summary>
    /// Sends a token throughput statistics update to all connected clients.
    /// </summary>
    public async Task SendTokenThroughputUpdatedAsync(
        int inputTokensPerMinute,
        int regularInputTokensPerMinute,
        int cacheInputTokensPerMinute,
        int outputTokensPerMinute,
        long totalInputTokens,
        long totalRegularInputTokens,
        long totalCacheInputTokens,
        long totalOutputTokens)
    {
        // Create takes the eight figures positionally in the same order as this method's
        // parameters, so reordering either list silently swaps values of the same type.
        var dto = TokenThroughputUpdatedDto.Create(
            inputTokensPerMinute,
            regularInputTokensPerMinute,
            cacheInputTokensPerMinute,
            outputTokensPerMinute,
            totalInputTokens,
            totalRegularInputTokens,
            totalCacheInputTokens,
            totalOutputTokens);

        // The log shows the per-minute and total counts side by side, so the regular and cache
        // parts can be checked against the input figure.
        _logger.LogDebug(
            "Broadcasting TokenThroughputUpdatedDto: Input={Input}/min (Regular={RegularInput}/min, Cache={CacheInput}/min), Output={Output}/min, TotalIn={TotalIn} (Regular={TotalRegularIn}, Cache={TotalCacheIn}), TotalOut={TotalOut}",
            inputTokensPerMinute, regularInputTokensPerMinute, cacheInputTokensPerMinute, outputTokensPerMinute, totalInputTokens, totalRegularInputTokens, totalCacheInputTokens, totalOutputTokens);

        // Throughput is global, so it goes to all clients with no Target.
        await _hubContext.Clients.All.TokenThroughputUpdated(dto);
    }

    /// <summary>
    /// Sends a Quavazo snapshot update through the SignalR hub.
    /// Includes shared balance (all users) and viewer-specific adaptive auto-growth state.
    /// </summary>
    public async Task SendQuavazoSnapshotUpdatedAsync(
        QuavazoSnapshot snapshot,
        string? viewerUserId = null,
        bool broadcastSharedBalanceUpdate = true)
    {
        // A null snapshot throws here, before anything is logged or sent.
        ArgumentNullException.ThrowIfNull(snapshot);

        // A negative public balance is clamped to zero before the DTO is built, so clients never
        // show a negative figure. For example, -40 is sent as 0.
        var publicBalance = Math.Max(0, snapshot.PublicBalance);
        // The clamped value is passed in rather than the raw one, and the builder uses it for both
        // balance fields.
        var dto = BuildQuavazoSnapshotDto(snapshot, publicBalance);

        // The logged balances come from the DTO, so they show the clamped values the clients
        // receive, not the raw snapshot.
        _logger.LogDebug(
            "Broadcasting QuavazoSnapshotUpdatedDto: Public={PublicBalance}, Total={TotalBalance}, ViewerUserId={ViewerUserId}, BroadcastSharedBalanceUpdate={BroadcastSharedBalanceUpdate}",
            dto.PublicBalance,
            dto.TotalBalance,
            viewerUserId,
            broadcastSharedBalanceUpdate);

        // A blank viewer id or the "__global_single_user__" marker has no one user to address, so
        // the full snapshot, viewer auto-growth state included, goes to every client and the
        // method returns. Any other id takes the split path below.
        if (string.IsNullOrWhiteSpace(viewerUserId) ||
            string.Equals(viewerUserId, "__global_single_user__", StringComparison.Ordinal))
        {
            // Here the ViewerAutoGrowth part is sent to all clients as well, since no single
            // viewer can be picked out.
            await _hubContext.Clients.All.QuavazoSnapshotUpdated(dto);
            // Returning here keeps the per-user send below from running with a blank id or the
            // marker value.
            return;
        }

        // With a named viewer and broadcasting enabled, clients first get a copy with
        // ViewerAutoGrowth cleared, so one user's adaptive growth state never reaches the rest.
        // Only the balance fields are shared.
        if (broadcastSharedBalanceUpdate)
        {
            // A new DTO is built rather than the shared one being changed, because the full dto
            // with ViewerAutoGrowth is still needed for the per-user send that follows.
            await _hubContext.Clients.All.QuavazoSnapshotUpdated(new QuavazoSnapshotUpdatedDto
            {
                PublicBalance = dto.PublicBalance,
                TotalBalance = dto.TotalBalance,
                DailyConsumedAmount = dto.DailyConsumedAmount,
                TodayKeyUtc = dto.TodayKeyUtc,
                UpdatedAtUtc = dto.UpdatedAtUtc,
                ViewerAutoGrowth = null
            });
        }

        // The named viewer always gets the full DTO, auto-growth included. With broadcasting
        // enabled this user therefore gets two messages: the shared copy first, then this one.
        // Swapping the order would let the stripped copy arrive last and overwrite the viewer's
        // auto-growth state. When broadcastSharedBalanceUpdate is false, only this user is told
        // and the others keep their last balance.
        await _hubContext.Clients.User(viewerUserId).QuavazoSnapshotUpdated(dto);
    }

    /// <summary>
    /// Maps a daily achievement snapshot field by field into its SignalR DTO, including per-item
    /// reward ladders, the online-growth summary, the latest notification, product-behavior groups
    /// and the latest unlock, then broadcasts it.
    /// </summary>
    public async Task SendDailyAchievementSnapshotUpdatedAsync(DailyAchievementSnapshot snapshot)
    {
        // A null snapshot throws before any mapping starts.
        ArgumentNullException.ThrowIfNull(snapshot);

        // Null collections and a null online-growth summary on the snapshot are replaced with
        // empty ones. The DTO then always carries empty lists and a default summary instead of
        // nulls. Per-item collections such as ClaimedThresholds, RewardLadder and LegacyAliases
        // get no such guard and are read directly.
        var achievements = snapshot.Achievements ?? new List<DailyAchievementBucket>();
        // With a null summary, a new default DailyAchievementOnlineGrowthSummary supplies the
        // values for OnlineGrowth, so the DTO never carries a null OnlineGrowth.
        var onlineGrowth = snapshot.OnlineGrowth ?? new DailyAchievementOnlineGrowthSummary();
        var productBehaviorGroups = snapshot.ProductBehaviorGroups ?? new List<AchievementProductBehaviorGroup>();

        // Each collection is turned into a new list with ToList, so the DTO holds its own lists
        // rather than the snapshot's collections. The latest notification stays null when the
        // snapshot has none.
        var dto = new DailyAchievementSnapshotUpdatedDto
        {
            UserId = snapshot.UserId,
            CycleKey = snapshot.CycleKey,
            CycleStartedAtUtc = snapshot.CycleStartedAtUtc,
            LastSeenAtUtc = snapshot.LastSeenAtUtc,
            NextRefreshAtUtc = snapshot.NextRefreshAtUtc,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            TotalProgress = snapshot.TotalProgress,
            TotalTarget = snapshot.TotalTarget,
            Achievements = achievements.Select(item => new DailyAchievementItemSignalRDto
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
                ClaimedThresholds = item.ClaimedThresholds.ToList(),
                CurrentThreshold = item.CurrentThreshold,
                NextThreshold = item.NextThreshold,
                RewardLadder = item.RewardLadder.Select(step => new DailyAchievementRewardStepSignalRDto
                {
                    Threshold = step.Threshold,
                    RewardAmount = step.RewardAmount
                }).ToList(),
                LegacyAliases = item.LegacyAliases.ToList(),
                CategoryKey = item.CategoryKey,
                SourceHintKey = item.SourceHintKey,
                IsBadgeOnly = item.IsBadgeOnly,
                CompletionContext = item.CompletionContext,
                IsStale = item.IsStale,
                ErrorMessageKey = item.ErrorMessageKey
            }).ToList(),
            OnlineGrowth = new DailyAchievementOnlineGrowthSignalRDto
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
            LatestNotification = snapshot.LatestNotification == null
                ? null
                : new DailyAchievementNotificationSignalRDto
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
            ProductBehaviorGroups = productBehaviorGroups.Select(MapProductBehaviorGroup).ToList(),
            LatestUnlock = MapUnlockContext(snapshot.LatestUnlock),
            IsStale = snapshot.IsStale,
            ErrorMessageKey = snapshot.ErrorMessageKey
        };

        // The log reports overall progress as TotalProgress over TotalTarget, for example 3/5,
        // taken from the built DTO.
        _logger.LogDebug(
            "Broadcasting DailyAchievementSnapshotUpdatedDto cycle {CycleKey} progress {Progress}/{Target}",
            dto.CycleKey,
            dto.TotalProgress,
            dto.TotalTarget);

        // The daily snapshot carries a UserId but goes to all clients, not to that user alone.
        await _hubContext.Clients.All.DailyAchievementSnapshotUpdated(dto);
    }

    /// <summary>
    /// Maps a lifetime (global) achievement snapshot into its SignalR DTO, covering milestone
    /// tracks, the latest notification, product-behavior groups and the latest unlock, then
    /// broadcasts it to all clients.
    /// </summary>
    public async Task SendGlobalAchievementSnapshotUpdatedAsync(GlobalAchievementSnapshot snapshot)
    {
        // A null snapshot throws before mapping. A null Tracks or ProductBehaviorGroups would
        // throw inside the initializer below, and then nothing is sent.
        ArgumentNullException.ThrowIfNull(snapshot);

        // Unlike the daily snapshot, Tracks and ProductBehaviorGroups are read without null
        // fallbacks here, so the snapshot must supply both.
        var dto = new GlobalAchievementSnapshotUpdatedDto
        {
            UserId = snapshot.UserId,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            TotalRewardEarned = snapshot.TotalRewardEarned,
            Tracks = snapshot.Tracks.Select(item => new GlobalAchievementTrackSignalRDto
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
            }).ToList(),
            LatestNotification = snapshot.LatestNotification == null
                ? null
                : new GlobalAchievementNotificationSignalRDto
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
            ProductBehaviorGroups = snapshot.ProductBehaviorGroups.Select(MapProductBehaviorGroup).ToList(),
            LatestUnlock = MapUnlockContext(snapshot.LatestUnlock),
            IsStale = snapshot.IsStale,
            ErrorMessageKey = snapshot.ErrorMessageKey
        };

        // The track count logged is that of the mapped list, which equals the number of tracks in
        // the snapshot.
        _logger.LogDebug(
            "Broadcasting GlobalAchievementSnapshotUpdatedDto reward total {RewardTotal} across {TrackCount} tracks",
            dto.TotalRewardEarned,
            dto.Tracks.Count);

        // The global snapshot also carries a UserId but goes to all clients.
        await _hubContext.Clients.All.GlobalAchievementSnapshotUpdated(dto);
    }

    /// <summary>
    /// Builds a git-status update for one project and broadcasts it. A blank or whitespace reason
    /// is sent as null, so clients see either a real reason or none.
    /// </summary>
    public async Task SendProjectGitSnapshotUpdatedAsync(ProjectGitSnapshot snapshot, string? reason = null)
    {
        // A null snapshot throws before the DTO is built.
        ArgumentNullException.ThrowIfNull(snapshot);

        // RefreshedAtUtc prefers the last successful refresh and falls back to the last attempt.
        // For example, if no refresh has ever succeeded, the attempt time is sent. The project id
        // uses the "D" Guid format, 32 hex digits in hyphenated groups, both here and inside the
        // nested snapshot, so the two strings match.
        var dto = new ProjectGitSnapshotUpdatedDto
        {
            ProjectId = snapshot.ProjectId.ToString("D"),
            Snapshot = MapProjectGitSnapshot(snapshot),
            Reason = string.IsNullOrWhiteSpace(reason) ? null : reason,
            RefreshedAtUtc = snapshot.LastSuccessfulRefreshAtUtc ?? snapshot.LastAttemptedRefreshAtUtc,
            Target = $"project:{snapshot.ProjectId:D}"
        };

        // A null reason is logged as "(none)" so the log line never shows an empty slot.
        _logger.LogDebug(
            "Broadcasting ProjectGitSnapshotUpdatedDto for project {ProjectId}. RepositoryCount={RepositoryCount} Reason={Reason}",
            dto.ProjectId,
            snapshot.Repositories.Count,
            dto.Reason ?? "(none)");

        // Target carries the "project:" plus id label, but the send still goes to all clients, so
        // any filtering by project happens on the receiving side.
        await _hubContext.Clients.All.ProjectGitSnapshotUpdated(dto);
    }

    /// <summary>
    /// Sends the list of recently changed git remotes to all clients, keeping the order of the
    /// given entries.
    /// </summary>
    public async Task SendRecentChangedRemotesUpdatedAsync(IReadOnlyList<RecentChangedRepoEntry> entries)
    {
        // A null list throws. An empty list is still sent, as an update with no Items.
        ArgumentNullException.ThrowIfNull(entries);

        // Each entry becomes one item with the same five fields, and nothing is filtered or
        // deduplicated.
        var dto = new RecentChangedRemotesUpdatedDto
        {
            Items = entries.Select(entry => new RecentChangedRemoteSignalRDto
            {
                RemoteUrl = entry.RemoteUrl,
                DisplayName = entry.DisplayName,
                Host = entry.Host,
                IsGitHub = entry.IsGitHub,
                LastChangedAtUtc = entry.LastChangedAtUtc
            }).ToList()
        };

        // Logs only how many items are sent, not the remote URLs.
        _logger.LogDebug(
            "Broadcasting RecentChangedRemotesUpdatedDto. ItemCount={ItemCount}",
            dto.Items.Count);

        // Broadcast to all clients with no Target.
        await _hubContext.Clients.All.RecentChangedRemotesUpdated(dto);
    }

    /// <summary>
    /// Sends the latest health-probe result for one agent CLI to all clients.
    /// </summary>
    public async Task SendAgentCliMonitoringSnapshotUpdatedAsync(AgentCliMonitoringChannelDto snapshot)
    {
        // A null snapshot throws before the DTO is built.
        ArgumentNullException.ThrowIfNull(snapshot);

        // Status is sent as its enum name string, not its number, and Target is "agent-cli:"
        // followed by the CliId, so clients can tell which CLI each update is about.
        var dto = new AgentCliMonitoringSnapshotUpdatedDto
        {
            CliId = snapshot.CliId,
            DisplayName = snapshot.DisplayName,
            ProviderType = snapshot.ProviderType,
            DisplayOrder = snapshot.DisplayOrder,
            Status = snapshot.Status.ToString(),
            ResponseTimeMs = snapshot.ResponseTimeMs,
            LastCheckTime = snapshot.LastCheckTime,
            Error = snapshot.Error,
            Version = snapshot.Version,
            ResolvedExecutablePath = snapshot.ResolvedExecutablePath,
            ValidationMode = snapshot.ValidationMode,
            CheckedModel = snapshot.CheckedModel,
            ValidationPassed = snapshot.ValidationPassed,
            ExpectedResponse = snapshot.ExpectedResponse,
            ActualResponse = snapshot.ActualResponse,
            NormalizedResponse = snapshot.NormalizedResponse,
            IsProbeRunning = snapshot.IsProbeRunning,
            IsStale = snapshot.IsStale,
            IsRecovered = snapshot.IsRecovered,
            SnapshotVersion = snapshot.SnapshotVersion,
            ProbeStartedAtUtc = snapshot.ProbeStartedAtUtc,
            ProbeFinishedAtUtc = snapshot.ProbeFinishedAtUtc,
            ProbeReason = snapshot.ProbeReason,
            Target = $"agent-cli:{snapshot.CliId}"
        };

        // SnapshotVersion is logged so that successive updates for the same CLI can be told apart
        // in the log.
        _logger.LogDebug(
            "Broadcasting AgentCliMonitoringSnapshotUpdatedDto for cliId {CliId} status {Status} version {SnapshotVersion}",
            snapshot.CliId,
            snapshot.Status,
            snapshot.SnapshotVersion);

        // Every client receives every CLI's update, and the Target label is the only way to tell
        // them apart.
        await _hubContext.Clients.All.AgentCliMonitoringSnapshotUpdated(dto);
    }

    /// <summary>
    /// Sends the latest code-server health-probe result to all clients.
    /// </summary>
    public async Task SendCodeServerHealthSnapshotUpdatedAsync(CodeServerHealthSnapshotDto snapshot)
    {
        // A null snapshot throws before the DTO is built.
        ArgumentNullException.ThrowIfNull(snapshot);

        // Status is sent as its enum name string. Target is the fixed label "code-server", since
        // there is only one such health channel.
        var dto = new CodeServerHealthSnapshotUpdatedDto
        {
            Status = snapshot.Status.ToString(),
            LastCheckTime = snapshot.LastCheckTime,
            ResponseTimeMs = snapshot.ResponseTimeMs,
            Error = snapshot.Error,
            Version = snapshot.Version,
            ResolvedExecutablePath = snapshot.ResolvedExecutablePath,
            ValidationMode = snapshot.ValidationMode,
            IsProbeRunning = snapshot.IsProbeRunning,
            IsStale = snapshot.IsStale,
            IsRecovered = snapshot.IsRecovered,
            SnapshotVersion = snapshot.SnapshotVersion,
            ProbeStartedAtUtc = snapshot.ProbeStartedAtUtc,
            ProbeFinishedAtUtc = snapshot.ProbeFinishedAtUtc,
            ProbeReason = snapshot.ProbeReason,
            BaseUrl = snapshot.BaseUrl,
            StatusMessage = snapshot.StatusMessage,
            Target = "code-server"
        };

        // Only the status is logged, not the error text or the paths.
        _logger.LogDebug("Broadcasting CodeServerHealthSnapshotUpdatedDto status={Status}", snapshot.Status);
        await _hubContext.Clients.All.CodeServerHealthSnapshotUpdated(dto);
    }

    /// <summary>
    /// Sends token-monitor usage to all clients, with the mapping left to
    /// TokenMonitorSnapshotMapper.
    /// </summary>
    public async Task SendTokenMonitorUsageUpdatedAsync(TokenMonitorUsageSnapshotDto snapshot)
    {
        // A null snapshot throws before the mapper is called.
        ArgumentNullException.ThrowIfNull(snapshot);
        // The mapper alone decides the DTO's content, so field changes for this event belong
        // there, not here.
        var dto = TokenMonitorSnapshotMapper.ToUpdatedDto(snapshot);
        _logger.LogDebug("Broadcasting TokenMonitorUsageUpdatedDto status={Status} source={Source}",
            snapshot.Status, snapshot.Source);
        await _hubContext.Clients.All.TokenMonitorUsageUpdated(dto);
    }

    /// <summary>
    /// Forwards a token-usage alert to all clients as received, without building a new DTO.
    /// </summary>
    public async Task SendTokenUsageAlertAsync(TokenUsageAlertRaisedDto alert)
    {
        // A null alert throws, so nothing is sent for it.
        ArgumentNullException.ThrowIfNull(alert);
        _logger.LogDebug("Broadcasting TokenUsageAlertRaisedDto kind={Kind} provider={Provider} windowKind={WindowKind}",
            alert.Kind, alert.Provider, alert.WindowKind);
        // The same alert object passed in is the one sent.
        await _hubContext.Clients.All.TokenUsageAlertRaised(alert);
    }

    /// <summary>
    /// Forwards the activity summary unchanged to all clients.
    /// </summary>
    public async Task SendSessionActivitySummaryUpdatedAsync(SessionActivitySummaryUpdatedDto summary)
    {
        // Besides the null check, RecentFailures must be non-null: its Count is read as a log
        // argument, and that argument is evaluated even when Debug logging is off.
        ArgumentNullException.ThrowIfNull(summary);
        _logger.LogDebug(
            "Broadcasting SessionActivitySummaryUpdatedDto rev {Revision}: running={Running} queued={Queued} awaiting={Awaiting} failures={Failures}",
            summary.Revision, summary.RunningCount, summary.QueuedCount, summary.AwaitingInputCount, summary.RecentFailures.Count);
        // The summary's Revision travels with it, and the log shows the same value.
        await _hubContext.Clients.All.SessionActivitySummaryUpdated(summary);
    }

    /// <summary>
    /// Broadcasts a per-session <c>Notification</c> hook-event snapshot to all connected clients.
    /// </summary>
    public async Task SendSessionNotificationUpdatedAsync(SessionId sessionId, SessionNotificationDto notification)
    {
        // Only the notification is checked; sessionId goes straight into the DTO.
        ArgumentNullException.ThrowIfNull(notification);
        // Create combines the session id with the notification into the DTO that is sent.
        var dto = SessionNotificationUpdatedDto.Create(sessionId, notification);
        _logger.LogDebug(
            "Broadcasting SessionNotificationUpdatedDto kind {Kind} observed at {ObservedAt} for session {SessionId}",
            notification.Kind, notification.ObservedAt, sessionId);
        // Although tied to one session, this notification goes to all clients. Only the agent-work
        // update and the generic message are limited to the session group.
        await _hubContext.Clients.All.SessionNotificationUpdated(dto);
    }

    /// <summary>
    /// Sends a per-session agent-work update to every group member of the specified session.
    /// </summary>
    public async Task SendSessionAgentWorkUpdatedAsync(SessionId sessionId, SessionAgentWorkUpdatedDto update)
    {
        // A null update throws before Target is set or anything is sent.
        ArgumentNullException.ThrowIfNull(update);

        // Ensure the Target group name is set.
        update.Target = GetSessionGroupName(sessionId);

        // Items must be non-null, since its Count is read for the log arguments.
        _logger.LogDebug(
            "Sending SessionAgentWorkUpdatedDto rev {Revision} run {RunId} with {ItemCount} items to session {SessionId}",
            update.Revision, update.RunId, update.Items.Count, sessionId);
        // The group comes from update.Target, which was just set, so the routing and the label on
        // the DTO always match.
        await _hubContext.Clients.Group(update.Target).SessionAgentWorkUpdated(update);
    }

    /// <summary>
    /// Builds the nested project snapshot DTO, mapping each repository and its git status in the
    /// snapshot's order.
    /// </summary>
    private static ProjectGitSnapshotSignalRDto MapProjectGitSnapshot(ProjectGitSnapshot snapshot)
    {
        // A null Repositories collection would throw here. Each repository's Status is passed
        // through MapProjectGitStatus, which keeps a missing status as null.
        return new ProjectGitSnapshotSignalRDto
        {
            ProjectId = snapshot.ProjectId.ToString("D"),
            ProjectPath = snapshot.ProjectPath,
            IsMonoSpecs = snapshot.IsMonoSpecs,
            LastAttemptedRefreshAtUtc = snapshot.LastAttemptedRefreshAtUtc,
            LastSuccessfulRefreshAtUtc = snapshot.LastSuccessfulRefreshAtUtc,
            FailureMessage = snapshot.FailureMessage,
            ServedStaleSnapshot = snapshot.ServedStaleSnapshot,
            Repositories = snapshot.Repositories.Select(repository => new ProjectGitRepositorySignalRDto
            {
                RepositoryPath = repository.RepositoryPath,
                FullPath = repository.FullPath,
                Repository = repository.Repository,
                Status = MapProjectGitStatus(repository.Status),
                RefreshedAtUtc = repository.RefreshedAtUtc,
                StatusSource = repository.StatusSource
            }).ToList()
        };
    }

    /// <summary>
    /// A repository with no status maps to null, not to an empty status object.
    /// </summary>
    private static ProjectGitStatusSignalRDto? MapProjectGitStatus(DomainServices.GitStatusDto? status)
    {
        if (status is null)
        {
            return null;
        }

        // Copies the status fields one by one, including its own stale flag and refresh time,
        // which are separate from the project-level ones.
        return new ProjectGitStatusSignalRDto
        {
            Branch = status.Branch,
            RemoteUrl = status.RemoteUrl,
            RemoteHost = status.RemoteHost,
            IsGitHubRemote = status.IsGitHubRemote,
            StatusSource = status.StatusSource,
            ServedStaleSnapshot = status.ServedStaleSnapshot,
            RefreshedAtUtc = status.RefreshedAtUtc
        };
    }

    /// <summary>
    /// Broadcasts a single system-timeline event to every connected client.
    /// </summary>
    public async Task SendSystemTimelineUpdatedAsync(HistoricalTimelineEventWriteModel item)
    {
        // A null timeline item throws before the DTO is built.
        ArgumentNullException.ThrowIfNull(item);

        // A default CreatedAtUtc (an unset value) is sent as null rather than as the minimum date,
        // and blank MetadataJson becomes "{}". For example, whitespace-only metadata reaches
        // clients as an empty JSON object.
        var dto = new SystemTimelineUpdatedDto
        {
            EventId = item.EventId,
            OccurredAtUtc = item.OccurredAtUtc,
            CreatedAtUtc = item.CreatedAtUtc == default ? null : item.CreatedAtUtc,
            EntityType = item.EntityType,
            EntityId = item.EntityId,
            ProjectId = item.ScopeProjectId,
            SessionId = item.ScopeSessionId,
            Code = item.Code,
            MetadataJson = string.IsNullOrWhiteSpace(item.MetadataJson) ? "{}" : item.MetadataJson,
            Source = item.Source,
            ActorId = item.ActorId,
            CorrelationId = item.CorrelationId
        };

        // Logs the event id, code and entity so a broadcast event can be matched to its source
        // record.
        _logger.LogDebug(
            "Broadcasting SystemTimelineUpdatedDto for event {EventId} code {Code} entity {EntityType}/{EntityId}",
            item.EventId,
            item.Code,
            item.EntityType,
            item.EntityId);

        // Each call sends exactly one timeline event.
        await _hubContext.Clients.All.SystemTimelineUpdated(dto);
    }

    /// <summary>
    /// Gets the session group name for SignalR.
    /// </summary>
    private static string GetSessionGroupName(SessionId sessionId)
    {
        // Group names come from SignalRDtoBase, so every sender and group join uses the same
        // naming rule for a session.
        return SignalRDtoBase.GetSessionGroupName(sessionId);
    }

    /// <summary>
    /// PublicBalance and TotalBalance are both set from the clamped public balance, so the two
    /// values the clients get are always equal. DailyConsumedAmount is clamped the same way, and a
    /// null TodayKeyUtc becomes an empty string.
    /// </summary>
    private static QuavazoSnapshotUpdatedDto BuildQuavazoSnapshotDto(
        QuavazoSnapshot snapshot,
        long publicBalance)
    {
        // DailyConsumedAmount is clamped to zero just like the balance; for example, -5 is sent as
        // 0. A null ViewerAutoGrowth stays null, and a present one is copied field by field.
        return new QuavazoSnapshotUpdatedDto
        {
            PublicBalance = publicBalance,
            TotalBalance = publicBalance,
            DailyConsumedAmount = Math.Max(0, snapshot.DailyConsumedAmount),
            TodayKeyUtc = snapshot.TodayKeyUtc ?? string.Empty,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            ViewerAutoGrowth = snapshot.ViewerAutoGrowth == null
                ? null
                : new QuavazoViewerAutoGrowthSignalRDto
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

    /// <summary>
    /// Shared by the daily and global snapshot mappings. AchievementKeys must be non-null, because
    /// it is copied with ToList.
    /// </summary>
    private static AchievementProductBehaviorGroupSignalRDto MapProductBehaviorGroup(AchievementProductBehaviorGroup group)
    {
        // GroupOrder is copied unchanged, and the group's key list is copied in its existing
        // order.
        return new AchievementProductBehaviorGroupSignalRDto
        {
            GroupKey = group.GroupKey,
            CategoryKey = group.CategoryKey,
            GroupOrder = group.GroupOrder,
            AchievementKeys = group.AchievementKeys.ToList()
        };
    }

    /// <summary>
    /// Used by both achievement snapshot methods, so they send the same unlock shape.
    /// </summary>
    private static AchievementUnlockContextSignalRDto? MapUnlockContext(AchievementUnlockContext? context)
    {
        // A missing unlock context stays null in the DTO.
        return context == null ? null : new AchievementUnlockContextSignalRDto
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
}
