/*
 * Keeps daily achievement progress for the current UTC day and turns incoming proposal, product,
 * presence and concurrency events into bucket progress, claimed ladder steps, rewards and
 * notifications. Most entry points first call EnsureCycleAsync, which archives the ended day's
 * report and resets the day's state when the UTC date has moved on. Events then flow through
 * Advance, AdvanceDistinct or TrackSessionLifecycle into SetProgress, the single place where
 * progress changes, steps are claimed and grants are queued. Each mutating call writes state
 * before FlushPendingAsync delivers queued points grants, Quavazo rewards and global forwards,
 * then PublishSnapshotAsync pushes BuildSnapshot to clients. Persisted state lives in _state; the
 * points queue and online-growth summary live only in memory.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Orleans.State;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// Tracks the daily achievements of the UTC day: progress per catalog entry, reward ladder steps
/// claimed once per cycle and paid into the Quavazo pool, the user points of daily activity and
/// completed steps, the online-growth summary and the product events forwarded to the global
/// achievement ledger. An ended cycle's report is archived under its day; changes are pushed to
/// clients.
/// </summary>
internal sealed class DailyAchievementGrain : Grain, IDailyAchievementGrain
{
    /// <summary>
    /// Array order fixes each stage's bit in the per-session mask built by TrackSessionLifecycle:
    /// create is bit 0, generate bit 1, execute bit 2 and archive bit 3.
    /// </summary>
    private static readonly string[] FullCycleStages =
    [
        DailyAchievementKinds.ProposalCreate,
        DailyAchievementKinds.ProposalGenerate,
        DailyAchievementKinds.ProposalExecute,
        DailyAchievementKinds.ProposalArchive
    ];

    private readonly IPersistentState<DailyAchievementState> _state;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<DailyAchievementGrain> _logger;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Points grants queued by SetProgress and ApplyAchievementEventAsync wait here until the next
    /// FlushPendingAsync. They are held in memory only and are not part of the persisted state.
    /// </summary>
    private readonly List<UserPointsGrantRequest> _pendingPointsGrants = [];
    /// <summary>
    /// Mirrors the Quavazo viewer auto-growth status from the last presence report. It is not
    /// persisted, so a fresh activation shows the empty summary until ReportPresenceAsync runs
    /// again.
    /// </summary>
    private DailyAchievementOnlineGrowthSummary _onlineGrowth = new();
    /// <summary>
    /// Holds the one pending midnight refresh so it can be disposed before a new one is registered.
    /// </summary>
    private IGrainTimer? _cycleRefreshTimer;

    public DailyAchievementGrain(
        [PersistentState("daily-achievement", "Default")]
        IPersistentState<DailyAchievementState> state,
        IGrainFactory grainFactory,
        ILogger<DailyAchievementGrain> logger,
        IMessageService messageService)
    {
        _state = state;
        _grainFactory = grainFactory;
        _logger = logger;
        _messageService = messageService;
    }

    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Arms the midnight refresh on every activation, so an idle but active grain still rolls
        // over to the new day.
        ScheduleCycleRefresh();
        return base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Runs the cycle refresh check when the next UTC day starts, so the ended day is archived and
    /// clients get the new cycle without waiting for an event.
    /// </summary>
    private void ScheduleCycleRefresh()
    {
        var nowUtc = DateTime.UtcNow;
        // Disposing first keeps at most one pending refresh, because this method is also called
        // from inside the timer callback to re-arm itself.
        _cycleRefreshTimer?.Dispose();
        _cycleRefreshTimer = this.RegisterGrainTimer(
            async _ =>
            {
                await EnsureCycleAsync(DateTime.UtcNow);
                // The snapshot is published even if the day had not changed by the time the
                // callback ran.
                await PublishSnapshotAsync();
                // Re-arming measures from the current time again, so each firing targets the
                // following midnight.
                ScheduleCycleRefresh();
            },
            nowUtc.Date.AddDays(1) - nowUtc,
            TimeSpan.FromMilliseconds(-1));
    }

    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(
            _state,
            () =>
            {
                // The in-memory online-growth summary is reset alongside the persisted state, so
                // no stale growth status outlives the reset.
                _state.State = new DailyAchievementState();
                _onlineGrowth = new DailyAchievementOnlineGrowthSummary();
            },
            () => DeactivateOnIdle());
    }

    public async Task EnsureActivatedAsync()
    {
        await EnsureCycleAsync(DateTime.UtcNow);
        // Flushing here gives reward grants and global forwards that earlier failures left pending
        // a retry on activation.
        await FlushPendingAsync();
    }

    public async Task<DailyAchievementSnapshot> GetSnapshotAsync()
    {
        await EnsureCycleAsync(DateTime.UtcNow);
        return BuildSnapshot();
    }

    public async Task<DailyAchievementSnapshot> RunCycleRefreshCheckAsync(DateTime currentUtc)
    {
        // The caller's time decides the cycle. Any date that differs from the stored cycle's date,
        // earlier or later, starts a new cycle.
        await EnsureCycleAsync(NormalizeUtc(currentUtc));
        return BuildSnapshot();
    }

    /// <summary>
    /// Hands the heartbeat to the Quavazo authority and mirrors its viewer auto-growth status as the
    /// online-growth summary.
    /// </summary>
    public async Task<DailyAchievementSnapshot> ReportPresenceAsync(QuavazoPresenceReportRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var nowUtc = DateTime.UtcNow;
        await EnsureCycleAsync(nowUtc);
        var quavazoGrain = _grainFactory.GetQuavazoGrain();
        await quavazoGrain.ReportPresenceAsync(request);
        // Reads the viewer's status back after the heartbeat, so the summary reflects the
        // authority's updated minutes and milestone.
        var viewer = (await quavazoGrain.GetSnapshotForUserAsync(request.UserId)).ViewerAutoGrowth;
        _onlineGrowth = viewer is null
            ? new DailyAchievementOnlineGrowthSummary()
            : new DailyAchievementOnlineGrowthSummary
            {
                State = "tracking",
                Status = viewer.Status,
                OnlineMinutesToday = viewer.OnlineMinutesToday,
                EarnedToday = viewer.EarnedToday,
                DailyCap = viewer.DailyCap,
                CurrentMilestoneMinutes = viewer.CurrentMilestoneMinutes,
                NextMilestoneMinutes = viewer.NextMilestoneMinutes,
                NextRewardAmount = viewer.NextRewardAmount,
                LastHeartbeatAtUtc = viewer.LastHeartbeatAtUtc,
                TodayKeyUtc = viewer.TodayKeyUtc
            };

        var state = _state.State;
        state.LastSeenAtUtc = nowUtc;
        // The identity pairs the authority's day key with the current milestone. For example,
        // reaching the 30-minute milestone gives "<day>:30", and further heartbeats at that
        // milestone produce the same identity and no new notification.
        var identity = $"{viewer?.TodayKeyUtc}:{viewer?.CurrentMilestoneMinutes}";
        // A milestone of zero never notifies. Because the day key is part of the identity, the
        // same milestone on a new day notifies again even though this field survives the cycle
        // reset.
        if (viewer is { CurrentMilestoneMinutes: > 0 }
            && !string.Equals(state.LastOnlineGrowthNotificationIdentity, identity, StringComparison.Ordinal))
        {
            state.LastOnlineGrowthNotificationIdentity = identity;
            state.LatestNotification = new DailyAchievementNotification
            {
                NotificationId = $"online-growth:{identity}",
                SourceKind = "online-growth",
                OccurredAtUtc = nowUtc,
                OnlineGrowthState = _onlineGrowth.State,
                OnlineGrowthStatus = viewer.Status,
                OnlineMinutesToday = viewer.OnlineMinutesToday,
                NextRewardAmount = viewer.NextRewardAmount
            };
        }

        // Presence reports do not queue grants, so this path writes and publishes without calling
        // FlushPendingAsync.
        await _state.WriteStateAsync();
        return await PublishSnapshotAsync();
    }

    /// <summary>
    /// Applies a proposal lifecycle timeline event once per dedupe key and achievement type.
    /// </summary>
    public async Task<DailyAchievementSnapshot> ApplyTimelineEventAsync(DailyAchievementTimelineEventRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The cycle is chosen by the current time, not by the event's time, so a late event from
        // an earlier day counts toward today's goals.
        var occurredAtUtc = NormalizeUtc(request.OccurredAtUtc);
        await EnsureCycleAsync(DateTime.UtcNow);
        // The dedupe key falls back to the source event id. If both are blank, every resolved type
        // is skipped and nothing changes.
        var sourceKey = string.IsNullOrWhiteSpace(request.SourceDedupeKey) ? request.SourceEventId : request.SourceDedupeKey;
        var changed = false;
        foreach (var achievementType in ProposalLifecycleAchievementRouting.ResolveAchievementTypes(request.Code, request.MetadataJson))
        {
            // Keys are prefixed with the achievement type, so one event that routes to several
            // types advances each type once. A replay of the same key advances none of them.
            // ProcessedSourceKeys is cleared each cycle, so deduplication holds within a day only.
            if (string.IsNullOrWhiteSpace(sourceKey) || !_state.State.ProcessedSourceKeys.Add($"{achievementType}:{sourceKey}"))
            {
                continue;
            }

            Advance(achievementType, 1, occurredAtUtc, "proposal", request.SourceSessionId);
            changed = true;
            if (!string.IsNullOrWhiteSpace(request.SourceSessionId))
            {
                // Only events that carry a session id can take part in the full-cycle goal.
                TrackSessionLifecycle(request.SourceSessionId, achievementType, occurredAtUtc);
            }
        }

        if (changed)
        {
            // Grand completion is recomputed after the per-type advances, so a goal completed by
            // this event already counts toward it.
            UpdateGrandCompletion(occurredAtUtc);
            await _state.WriteStateAsync();
            await FlushPendingAsync();
            return await PublishSnapshotAsync();
        }

        // A fully deduplicated or unrouted event returns the current snapshot without writing,
        // flushing or publishing.
        return BuildSnapshot();
    }

    /// <summary>
    /// Applies a product event once per source action and dedupe key; actions that the global
    /// ledger handles are forwarded to it, and kept for a retry when it can't be reached.
    /// </summary>
    public async Task<DailyAchievementSnapshot> ApplyAchievementEventAsync(AchievementEventRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var action = AchievementEventActions.Normalize(request.SourceAction);
        // Unsupported actions and events without a dedupe key return before the cycle check, so
        // they neither roll over the day nor touch state.
        if (!AchievementEventActions.IsSupported(action) || string.IsNullOrWhiteSpace(request.SourceDedupeKey))
        {
            return BuildSnapshot();
        }

        await EnsureCycleAsync(DateTime.UtcNow);
        if (!_state.State.ProcessedSourceKeys.Add($"{action}:{request.SourceDedupeKey}"))
        {
            return BuildSnapshot();
        }

        var occurredAtUtc = NormalizeUtc(request.OccurredAtUtc);
        switch (action)
        {
            case AchievementEventActions.SessionAdvanced:
                // Counts distinct project ids for the day rather than events. Repeated events for
                // the same project add nothing.
                AdvanceDistinct(DailyAchievementKinds.ProjectMultiAdvance, request.ProjectId, occurredAtUtc);
                break;
            case AchievementEventActions.MonoSpecProposalAdvanced:
                AdvanceDistinct(DailyAchievementKinds.MonoSpecCrossRepoAdvance, request.RepositoryId, occurredAtUtc);
                // One repository id feeds two distinct-value goals, each with its own set of seen
                // values.
                AdvanceDistinct(DailyAchievementKinds.MonoSpecSubrepoCollaborator, request.RepositoryId, occurredAtUtc);
                break;
            case AchievementEventActions.StandardWordingUsed:
                Advance(DailyAchievementKinds.StandardWordingCalibration, 1, occurredAtUtc, "product", request.SessionId);
                break;
            case AchievementEventActions.ReviewSubmitted:
                Advance(DailyAchievementKinds.ReviewSubmission, 1, occurredAtUtc, "product", request.SessionId);
                break;
            case AchievementEventActions.MonoSpecDetected:
                // The project id is preferred as the completion context, with the repository id
                // used when the project id is null.
                Advance(DailyAchievementKinds.MonoSpecDetected, 1, occurredAtUtc, "product", request.ProjectId ?? request.RepositoryId);
                break;
            case AchievementEventActions.MonoSpecArchiveAutoCommitted:
                Advance(DailyAchievementKinds.MonoSpecArchiveAutoCommit, 1, occurredAtUtc, "product", request.RepositoryId);
                break;
            case AchievementEventActions.GitAiCommitGenerated:
                Advance(DailyAchievementKinds.GitAiCommitGeneration, 1, occurredAtUtc, "product", request.RepositoryId);
                break;
        }

        // Supported actions that have no progress case above still reach the activity grant and
        // the global forward below. The mapper may return null, and only a non-null grant is
        // queued.
        var activityGrant = UserPointsGrantMapper.MapDailyActivity(
            request.ViewerId,
            CycleKey(_state.State),
            action,
            request.SourceDedupeKey,
            occurredAtUtc);
        if (activityGrant is not null)
        {
            _pendingPointsGrants.Add(activityGrant);
        }

        if (AchievementEventActions.HasGlobalHandler(action))
        {
            // The forward is added to persisted state before the write below, so it survives until
            // FlushPendingAsync delivers it, even across a failed delivery.
            _state.State.PendingGlobalForwards.Add(new DailyAchievementPendingGlobalForwardState
            {
                ViewerId = request.ViewerId,
                SourceAction = action,
                SourceDedupeKey = request.SourceDedupeKey,
                OccurredAtUtc = occurredAtUtc,
                ProjectId = request.ProjectId,
                RepositoryId = request.RepositoryId,
                SessionId = request.SessionId,
                MetadataJson = request.MetadataJson
            });
        }

        // State is written before flushing, so claimed steps and pending grants are durable before
        // any delivery is tried.
        await _state.WriteStateAsync();
        await FlushPendingAsync();
        return await PublishSnapshotAsync();
    }

    /// <summary>
    /// Records the number of sessions running at once; the day's peak drives the multi-Hero goal.
    /// </summary>
    public async Task<DailyAchievementSnapshot> UpdateConcurrencyAsync(DailyAchievementConcurrencyUpdateRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var occurredAtUtc = NormalizeUtc(request.OccurredAtUtc);
        await EnsureCycleAsync(DateTime.UtcNow);
        var state = _state.State;
        // Negative counts are clamped to zero. The current count is stored on every report, even
        // when the peak does not move.
        state.CurrentConcurrentSessions = Math.Max(0, request.CurrentConcurrentSessions);
        if (state.CurrentConcurrentSessions > state.PeakConcurrentSessions)
        {
            // The peak only rises within a day. Reports of 2, then 3, then 1 leave a peak of 3,
            // and the multi-Hero progress follows the peak, not the current count.
            state.PeakConcurrentSessions = state.CurrentConcurrentSessions;
            SetProgress(DailyAchievementKinds.MultiHero, state.PeakConcurrentSessions, occurredAtUtc, "concurrency", request.SourceSessionId);
            UpdateGrandCompletion(occurredAtUtc);
        }

        await _state.WriteStateAsync();
        await FlushPendingAsync();
        return await PublishSnapshotAsync();
    }

    /// <summary>
    /// Starts a new cycle when the UTC day has changed and writes it; the report of the ended cycle
    /// is archived under its day first.
    /// </summary>
    private async Task EnsureCycleAsync(DateTime nowUtc)
    {
        var state = _state.State ??= new DailyAchievementState();
        var endedCycleStart = state.CycleStartedAtUtc;
        // The report must be built before EnsureCycle runs, because the reset clears the buckets
        // and notifications it reads. It uses the same date comparison as EnsureCycle. When no
        // cycle has started yet there is nothing to archive, but a cycle still starts.
        var report = endedCycleStart is { } started && started.Date != nowUtc.Date
            ? BuildReportArchive(state, nowUtc)
            : null;
        if (!EnsureCycle(nowUtc))
        {
            return;
        }

        if (report is not null)
        {
            try
            {
                // endedCycleStart is non-null here because a report is only built when it had a
                // value.
                await _grainFactory.GetAchievementReportArchiveGrain(DateOnly.FromDateTime(endedCycleStart!.Value)).SetSnapshotAsync(report);
            }
            catch (Exception ex)
            {
                // A failed archive is logged and does not stop the new cycle from being written.
                _logger.LogWarning(ex, "Failed to archive the daily achievement report of {ReportDate}", report.ReportDate);
            }
        }

        await _state.WriteStateAsync();
    }

    /// <summary>
    /// The day's report: goals completed out of the catalog, the latest unlocked step and a hint
    /// for every goal left open.
    /// </summary>
    private static AchievementReportArchiveSnapshot BuildReportArchive(DailyAchievementState state, DateTime archivedAtUtc)
    {
        // Catalog entries with no bucket count as zero progress, so the report always covers the
        // whole catalog.
        var progress = DailyAchievementCatalog.All
            .Select(definition => (Definition: definition, Progress: state.Buckets.TryGetValue(definition.CanonicalKey, out var bucket) ? bucket.Progress : 0))
            .ToList();
        var completedCount = progress.Count(item => item.Progress >= item.Definition.Target);
        var latest = state.LatestAchievementNotification;
        return new AchievementReportArchiveSnapshot
        {
            ReportDate = CycleKey(state),
            ArchivedAtUtc = archivedAtUtc,
            HasArchiveData = true,
            CompletedCount = completedCount,
            TotalCount = progress.Count,
            CompletionRate = progress.Count == 0 ? 0 : (double)completedCount / progress.Count,
            LatestUnlocked = latest is null
                ? null
                : new AchievementReportLatestUnlockedSnapshot
                {
                    CanonicalKey = latest.CanonicalKey ?? string.Empty,
                    NameKey = DailyAchievementCatalog.TryGet(latest.CanonicalKey ?? string.Empty, out var unlocked) ? unlocked.NameKey : string.Empty,
                    SourceKind = latest.SourceKind,
                    UnlockedAtUtc = latest.OccurredAtUtc,
                    ProgressAfter = latest.ProgressAfter,
                    Target = latest.Target,
                    RewardAmount = latest.RewardAmount
                },
            PendingHints = progress
                .Where(item => item.Progress < item.Definition.Target)
                .Select(item => new AchievementReportPendingHintSnapshot
                {
                    CanonicalKey = item.Definition.CanonicalKey,
                    NameKey = item.Definition.NameKey,
                    GoalType = item.Definition.GoalType,
                    Progress = item.Progress,
                    Target = item.Definition.Target,
                    RemainingCount = item.Definition.Target - item.Progress,
                    CompletionRate = (double)item.Progress / item.Definition.Target
                })
                .ToList()
        };
    }

    private async Task<DailyAchievementSnapshot> PublishSnapshotAsync()
    {
        var snapshot = BuildSnapshot();
        await _messageService.SendDailyAchievementSnapshotUpdatedAsync(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Starts a new cycle when the UTC day has changed; returns whether the state was reset.
    /// Pending reward grants and global forwards survive the reset.
    /// </summary>
    private bool EnsureCycle(DateTime nowUtc)
    {
        // A null state is replaced so a fresh or reset grain can start its first cycle.
        var state = _state.State ??= new DailyAchievementState();
        var cycleStart = nowUtc.Date;
        // The comparison checks date equality, not order, so a time on any other day, including an
        // earlier one, resets the state.
        if (state.CycleStartedAtUtc is { } started && started.Date == cycleStart)
        {
            return false;
        }

        // The date part of a UTC time keeps its Kind, and SpecifyKind makes the stored start
        // explicitly UTC for any caller-supplied time.
        state.CycleStartedAtUtc = DateTime.SpecifyKind(cycleStart, DateTimeKind.Utc);
        // Everything that measures the day is cleared. UserId, LastSeenAtUtc and the last
        // online-growth identity are kept.
        state.Buckets.Clear();
        state.ProcessedSourceKeys.Clear();
        state.SessionLifecycleStages.Clear();
        state.CompletedFullCycleSessionIds.Clear();
        state.CurrentConcurrentSessions = 0;
        state.PeakConcurrentSessions = 0;
        state.DistinctSourceValues.Clear();
        state.CompletionContexts.Clear();
        state.ForwardedDerivedGlobalSignals.Clear();
        state.LatestNotification = null;
        state.LatestAchievementNotification = null;
        state.UpdatedAtUtc = nowUtc;
        return true;
    }

    private void AdvanceDistinct(string achievementType, string? value, DateTime occurredAtUtc)
    {
        // Blank values are ignored and never counted as a distinct source.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        if (!_state.State.DistinctSourceValues.TryGetValue(achievementType, out var values))
        {
            // Comparison ignores case, so repository ids "A", "a" and "B" count as 2.
            values = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _state.State.DistinctSourceValues[achievementType] = values;
        }

        if (values.Add(value))
        {
            // Progress is set to the distinct count rather than incremented, so replays of a seen
            // value do nothing.
            SetProgress(achievementType, values.Count, occurredAtUtc, "product", value);
        }
    }

    private void Advance(string achievementType, int increment, DateTime occurredAtUtc, string sourceKind, string? context)
    {
        // The current progress is looked up by the key the caller passed, and SetProgress then
        // caps the sum at the target.
        var current = _state.State.Buckets.TryGetValue(achievementType, out var bucket) ? bucket.Progress : 0;
        SetProgress(achievementType, current + increment, occurredAtUtc, sourceKind, context);
    }

    /// <summary>
    /// Moves a bucket to the given progress (capped at the catalog target) and claims every ladder
    /// step reached, queueing its reward for the Quavazo pool.
    /// </summary>
    private void SetProgress(string achievementType, int progress, DateTime occurredAtUtc, string sourceKind, string? context)
    {
        // Types unknown to the catalog are dropped silently.
        if (!DailyAchievementCatalog.TryGet(achievementType, out var definition))
        {
            return;
        }

        var state = _state.State;
        // Buckets are keyed by the definition's canonical key.
        if (!state.Buckets.TryGetValue(definition.CanonicalKey, out var bucket))
        {
            bucket = new DailyAchievementBucketState();
            state.Buckets[definition.CanonicalKey] = bucket;
        }

        var before = bucket.Progress;
        // Progress never moves down and never passes the target. With target 5 and before 3, a
        // value of 7 gives 5, and a value of 2 gives 3. Both an unchanged result and a lower
        // request return early without any notification.
        var after = Math.Min(Math.Max(before, progress), definition.Target);
        if (after == before)
        {
            return;
        }

        var stepsBefore = bucket.ClaimedThresholds.Count;
        long reward = 0;
        int? reached = null;
        // A single jump can claim several steps. Moving from 0 to 5 with thresholds 1, 3 and 5
        // claims all three in this call, sums their rewards and leaves reached at the last
        // threshold visited in catalog order.
        foreach (var threshold in definition.Thresholds.Where(threshold => threshold <= after && !bucket.ClaimedThresholds.Contains(threshold)))
        {
            bucket.ClaimedThresholds.Add(threshold);
            reached = threshold;
            // The reward id is fixed by day, goal and step, so the pending-grant dictionary holds
            // at most one entry per step. The same id is also passed to the points mapper.
            var rewardId = $"daily:{CycleKey(state)}:{definition.CanonicalKey}:{threshold}";
            var completionGrant = UserPointsGrantMapper.MapDailyCompletion(
                state.UserId,
                CycleKey(state),
                definition.CanonicalKey,
                threshold,
                rewardId,
                occurredAtUtc);
            // A points grant is queued for every claimed step, even one whose Quavazo reward
            // amount is zero.
            if (completionGrant is not null)
            {
                _pendingPointsGrants.Add(completionGrant);
            }

            var amount = DailyAchievementCatalog.ResolveReward(definition, threshold);
            // A step with no positive amount stays claimed but queues no Quavazo grant and adds
            // nothing to the reward totals.
            if (amount <= 0)
            {
                continue;
            }

            reward += amount;
            state.PendingRewardGrants[rewardId] = new DailyAchievementPendingRewardGrantState
            {
                RewardId = rewardId,
                Amount = amount,
                OccurredAtUtc = occurredAtUtc,
                SourceCategory = "daily-achievement"
            };
        }

        bucket.Progress = after;
        bucket.UpdatedAtUtc = occurredAtUtc;
        state.UpdatedAtUtc = occurredAtUtc;
        if (reward > 0)
        {
            // LastRewardAmount is the sum over all steps claimed by this call, not the amount of a
            // single step.
            bucket.TotalRewardEarned += reward;
            bucket.LastRewardAmount = reward;
        }

        if (after >= definition.Target && !string.IsNullOrWhiteSpace(context))
        {
            // TryAdd keeps the context of the first event that completed the goal. Later events at
            // the target do not replace it.
            state.CompletionContexts.TryAdd(definition.CanonicalKey, context);
        }

        var notification = new DailyAchievementNotification
        {
            NotificationId = $"{definition.CanonicalKey}:{CycleKey(state)}:{after}",
            SourceKind = sourceKind,
            AchievementType = definition.CanonicalKey,
            ProgressBefore = before,
            ProgressAfter = after,
            Target = definition.Target,
            ProgressIncrement = after - before,
            RewardAmount = reward,
            IsCompleted = after >= definition.Target,
            OccurredAtUtc = occurredAtUtc,
            CanonicalKey = definition.CanonicalKey,
            GroupKey = definition.GroupKey,
            GoalType = definition.GoalType,
            ThresholdReached = reached,
            NextThreshold = NextThreshold(definition, bucket),
            CompletedStepCountBefore = stepsBefore,
            CompletedStepCountAfter = bucket.ClaimedThresholds.Count,
            TotalStepCount = definition.Thresholds.Count
        };
        state.LatestNotification = notification;
        if (reached is not null)
        {
            // Only a change that claimed a step becomes the latest achievement notification used
            // by the report and the LatestUnlock snapshot.
            state.LatestAchievementNotification = notification;
        }
    }

    private void TrackSessionLifecycle(string sessionId, string achievementType, DateTime occurredAtUtc)
    {
        // Types that are not proposal lifecycle stages leave the session mask untouched.
        var stageIndex = Array.IndexOf(FullCycleStages, achievementType);
        if (stageIndex < 0)
        {
            return;
        }

        var state = _state.State;
        // Stages may arrive in any order. Create, generate, execute and archive set bits 1, 2, 4
        // and 8, and the full mask is 15.
        var stages = state.SessionLifecycleStages.GetValueOrDefault(sessionId) | (1 << stageIndex);
        state.SessionLifecycleStages[sessionId] = stages;
        // The completed-session set makes each session count once, and the progress is the number
        // of sessions that finished all four stages today. Because the masks are cleared each
        // cycle, all four stages must fall on the same UTC day.
        if (stages == (1 << FullCycleStages.Length) - 1 && state.CompletedFullCycleSessionIds.Add(sessionId))
        {
            SetProgress(DailyAchievementKinds.FullCycle, state.CompletedFullCycleSessionIds.Count, occurredAtUtc, "proposal", sessionId);
        }
    }

    /// <summary>
    /// The grand completion goal counts the grand-completion goals completed today.
    /// </summary>
    private void UpdateGrandCompletion(DateTime occurredAtUtc)
    {
        // Only goals listed in GrandCompletionGoals that have reached their catalog target are
        // counted. Since SetProgress never lowers progress, the grand goal can only rise within a
        // day.
        var completed = DailyAchievementKinds.GrandCompletionGoals.Count(key =>
            _state.State.Buckets.TryGetValue(key, out var bucket)
            && bucket.Progress >= DailyAchievementCatalog.Get(key).Target);
        // A null context means grand completion never records a completion context.
        SetProgress(DailyAchievementKinds.GeneralComplete, completed, occurredAtUtc, "grand-completion", null);
    }

    private async Task FlushPendingAsync()
    {
        if (_pendingPointsGrants.Count > 0)
        {
            try
            {
                // Points grants are handed to the batcher in one call. A failure is logged rather
                // than thrown, so the caller's write and publish still happen.
                await UserPointsGrantBatcher.FlushAsync(_grainFactory, _pendingPointsGrants);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to flush daily achievement user points grants");
            }

            _pendingPointsGrants.Clear();
        }

        var state = _state.State;
        if (state.PendingRewardGrants.Count == 0 && state.PendingGlobalForwards.Count == 0)
        {
            // When nothing is pending, the method returns without a state write.
            return;
        }

        var quavazoGrain = _grainFactory.GetQuavazoGrain();
        // Grants go oldest first over a copied list, because successful grants are removed from
        // the dictionary during the loop.
        foreach (var pending in state.PendingRewardGrants.Values.OrderBy(item => item.OccurredAtUtc).ToList())
        {
            try
            {
                await quavazoGrain.GrantRewardAsync(new QuavazoRewardGrantRequest
                {
                    RewardId = pending.RewardId,
                    Amount = pending.Amount,
                    OccurredAtUtc = pending.OccurredAtUtc,
                    SourceCategory = pending.SourceCategory
                });
                state.PendingRewardGrants.Remove(pending.RewardId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to grant daily achievement reward {RewardId}; it stays pending", pending.RewardId);
                // Stopping at the first failure keeps that grant and every later one pending, in
                // order, for the next flush.
                break;
            }
        }

        var globalGrain = _grainFactory.GetGlobalAchievementGrain();
        // Forwards go in the order they were added, over a copy, since delivered entries are
        // removed from the live list.
        foreach (var forward in state.PendingGlobalForwards.ToList())
        {
            try
            {
                await globalGrain.ApplyAchievementEventAsync(new AchievementEventRequest
                {
                    ViewerId = forward.ViewerId,
                    SourceAction = forward.SourceAction,
                    OccurredAtUtc = forward.OccurredAtUtc,
                    SourceDedupeKey = forward.SourceDedupeKey,
                    ProjectId = forward.ProjectId,
                    RepositoryId = forward.RepositoryId,
                    SessionId = forward.SessionId,
                    MetadataJson = forward.MetadataJson
                });
                state.PendingGlobalForwards.Remove(forward);
                // Records the action and dedupe key of each forward the global ledger accepted,
                // for the rest of the cycle.
                state.ForwardedDerivedGlobalSignals.Add($"{forward.SourceAction}:{forward.SourceDedupeKey}");
            }
            catch (Exception ex)
            {
                forward.AttemptCount++;
                _logger.LogWarning(
                    ex,
                    "Failed to forward achievement event {SourceAction} ({Attempt}) to the global ledger; it stays pending",
                    forward.SourceAction,
                    forward.AttemptCount);
                // The failed forward stays first in the list with its attempt count raised. Later
                // forwards wait behind it.
                break;
            }
        }

        // Persists removed grants, removed forwards and raised attempt counts, including after a
        // partial failure.
        await _state.WriteStateAsync();
    }

    private DailyAchievementSnapshot BuildSnapshot()
    {
        var state = _state.State;
        var achievements = DailyAchievementCatalog.All.Select(definition =>
        {
            state.Buckets.TryGetValue(definition.CanonicalKey, out var bucket);
            // Goals with no bucket yet appear as zero-progress entries, so every catalog entry is
            // listed.
            bucket ??= new DailyAchievementBucketState();
            // Claimed steps are sorted, so CurrentThreshold is the highest claimed step.
            // NextThreshold follows catalog order instead.
            var claimed = bucket.ClaimedThresholds.OrderBy(threshold => threshold).ToList();
            var next = NextThreshold(definition, bucket);
            return new DailyAchievementBucket
            {
                AchievementType = definition.CanonicalKey,
                Progress = bucket.Progress,
                Target = definition.Target,
                IsCompleted = bucket.Progress >= definition.Target,
                NextRewardAmount = next is { } threshold ? DailyAchievementCatalog.ResolveReward(definition, threshold) : null,
                CompletionRewardAmount = definition.RewardAmounts.Sum(),
                TotalRewardEarned = bucket.TotalRewardEarned,
                LastRewardAmount = bucket.LastRewardAmount,
                UpdatedAtUtc = bucket.UpdatedAtUtc,
                CanonicalKey = definition.CanonicalKey,
                GroupKey = definition.GroupKey,
                GroupOrder = definition.GroupOrder,
                SortOrder = definition.SortOrder,
                GoalType = definition.GoalType,
                NameKey = definition.NameKey,
                CompletedStepCount = claimed.Count,
                TotalStepCount = definition.Thresholds.Count,
                ClaimedThresholds = claimed,
                CurrentThreshold = claimed.Count == 0 ? null : claimed[^1],
                NextThreshold = next,
                RewardLadder = DailyAchievementCatalog.BuildRewardLadder(definition).ToList(),
                LegacyAliases = definition.LegacyAliases.ToList(),
                CategoryKey = definition.CategoryKey,
                SourceHintKey = definition.SourceHintKey,
                IsBadgeOnly = definition.IsBadgeOnly,
                CompletionContext = state.CompletionContexts.GetValueOrDefault(definition.CanonicalKey)
            };
        }).ToList();

        var latest = state.LatestAchievementNotification;
        return new DailyAchievementSnapshot
        {
            UserId = state.UserId,
            CycleKey = CycleKey(state),
            CycleStartedAtUtc = state.CycleStartedAtUtc,
            LastSeenAtUtc = state.LastSeenAtUtc,
            NextRefreshAtUtc = state.CycleStartedAtUtc?.AddDays(1),
            UpdatedAtUtc = state.UpdatedAtUtc,
            TotalProgress = achievements.Sum(bucket => bucket.Progress),
            TotalTarget = achievements.Sum(bucket => bucket.Target),
            Achievements = achievements,
            OnlineGrowth = _onlineGrowth,
            LatestNotification = state.LatestNotification,
            ProductBehaviorGroups = achievements
                .Where(bucket => !string.IsNullOrEmpty(bucket.CategoryKey))
                .GroupBy(bucket => bucket.GroupKey, StringComparer.Ordinal)
                .Select(group => new AchievementProductBehaviorGroup
                {
                    GroupKey = group.Key,
                    CategoryKey = group.First().CategoryKey,
                    GroupOrder = group.Min(bucket => bucket.GroupOrder),
                    AchievementKeys = group.OrderBy(bucket => bucket.SortOrder).Select(bucket => bucket.CanonicalKey).ToList()
                })
                .OrderBy(group => group.GroupOrder)
                .ToList(),
            LatestUnlock = latest is null
                ? null
                : new AchievementUnlockContext
                {
                    NotificationId = latest.NotificationId,
                    AchievementType = latest.AchievementType ?? string.Empty,
                    GroupKey = latest.GroupKey ?? string.Empty,
                    CategoryKey = DailyAchievementCatalog.TryGet(latest.AchievementType ?? string.Empty, out var definition) ? definition.CategoryKey : string.Empty,
                    Threshold = latest.ThresholdReached,
                    RewardAmount = latest.RewardAmount,
                    OccurredAtUtc = latest.OccurredAtUtc
                }
        };
    }

    private static int? NextThreshold(DailyAchievementDefinition definition, DailyAchievementBucketState bucket)
    {
        // Returns the first unclaimed threshold in catalog order, and null once every step is
        // claimed.
        foreach (var threshold in definition.Thresholds)
        {
            if (!bucket.ClaimedThresholds.Contains(threshold))
            {
                return threshold;
            }
        }

        return null;
    }

    private static string CycleKey(DailyAchievementState state) =>
        state.CycleStartedAtUtc?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Unspecified times are taken as already UTC without shifting; only Local times are converted.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
    };
}
