/*
 * Buffers timeline events in memory and writes them to the repository in batches inside a unit of
 * work. A flush happens every five seconds from a grain timer, once 100 or more events are
 * pending, before each query, on an explicit FlushAsync call, and on deactivation. After a
 * successful write, only the events whose EventId the repository reports as inserted are pushed
 * through the message service and, when a grain factory was supplied, forwarded to the achievement
 * grains. The grain is reentrant, so the queue, the dedupe keys and the counter are concurrent,
 * and an interlocked flag lets only one flush run at a time. If a write fails, its snapshot goes
 * back on the queue and the exception is rethrown.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.SignalR;
using CalsaBex.Telemetry;
using System.Collections.Concurrent;
using System.Text.Json;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Orleans;

/// <summary>
/// Reentrancy lets a record call or a query interleave with a flush that is waiting on the
/// database, which is why all shared state uses concurrent types and Interlocked.
/// </summary>
[Reentrant]
internal sealed class HistoricalTimelineGrain(
    ILogger<HistoricalTimelineGrain> logger,
    IRootServiceProvider rootServiceProvider,
    IGrainFactory? grainFactory = null)
    : Grain, IHistoricalTimelineGrain
{
    /// <summary>
    /// Used as both the timer's due time and its period, so the first tick comes five seconds after
    /// activation.
    /// </summary>
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(5);
    private const int FlushThreshold = 100;
    /// <summary>
    /// Accepted events wait here until a flush drains them into a snapshot.
    /// </summary>
    private readonly ConcurrentQueue<HistoricalTimelineEventWriteModel> _pendingEvents = new();
    /// <summary>
    /// Holds the DedupeKey of every event that is queued or part of an unfinished flush, so
    /// duplicates are only rejected among events not yet written; the byte value is unused.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _pendingDedupeKeys = new(StringComparer.Ordinal);

    /// <summary>
    /// Grain定时器
    /// </summary>
    private IGrainTimer? _timer;

    /// <summary>
    /// Counts accepted events that are not yet persisted; it only drops after a successful write,
    /// so events that are in flight still count.
    /// </summary>
    private int _pendingEventCount;
    /// <summary>
    /// Set to 1 while a flush runs and 0 otherwise; it is changed only through Interlocked.
    /// </summary>
    private int _isFlushInProgress;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _timer = this.RegisterGrainTimer(
            OnFlushTimerAsync,
            FlushInterval,
            FlushInterval);
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Disposing the timer first stops new ticks from starting during the final flush.
        _timer?.Dispose();
        try
        {
            // The deactivation token is passed to the write, and any failure is only logged so
            // deactivation still completes.
            await FlushInternalAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Final historical timeline flush failed during grain deactivation");
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    /// <summary>
    /// 将事件加入批次缓存，并按需立即刷盘。
    /// </summary>
    public Task<HistoricalTimelineBatchRecordResult> RecordAsync(HistoricalTimelineEventWriteModel timelineEvent)
    {
        ArgumentNullException.ThrowIfNull(timelineEvent);
        return RecordBatchAsync([timelineEvent]);
    }

    /// <summary>
    /// 将一批事件加入单活动 Grain 的内存缓存，并按需刷盘。
    /// </summary>
    public async Task<HistoricalTimelineBatchRecordResult> RecordBatchAsync(List<HistoricalTimelineEventWriteModel> timelineEvents)
    {
        ArgumentNullException.ThrowIfNull(timelineEvents);
        if (timelineEvents.Count == 0)
        {
            // An empty batch returns a default result without touching the buffer or starting a
            // flush.
            return new HistoricalTimelineBatchRecordResult();
        }

        var acceptedCount = 0;
        foreach (var timelineEvent in timelineEvents)
        {
            // Null events and blank keys are skipped but still counted in RequestedCount. For
            // example, three events, one with a blank key and two sharing a key, give
            // InsertedCount 1 and DuplicateCount 2.
            if (timelineEvent is null || string.IsNullOrWhiteSpace(timelineEvent.DedupeKey))
            {
                continue;
            }

            // TryAdd is atomic, so two interleaved calls carrying the same key enqueue that event
            // only once.
            if (_pendingDedupeKeys.TryAdd(timelineEvent.DedupeKey, 0))
            {
                _pendingEvents.Enqueue(timelineEvent);
                Interlocked.Increment(ref _pendingEventCount);
                acceptedCount++;
            }
        }

        // The threshold is checked once, after the whole batch: a batch of 250 new events is
        // enqueued in full and then written as one snapshot.
        if (Volatile.Read(ref _pendingEventCount) >= FlushThreshold)
        {
            // If another flush is already running, this call returns at once and the running
            // flush's trailing threshold check picks up the new events.
            await FlushInternalAsync();
        }

        // InsertedCount means accepted into the buffer, not confirmed by the database.
        return new HistoricalTimelineBatchRecordResult
        {
            RequestedCount = timelineEvents.Count,
            InsertedCount = acceptedCount,
            DuplicateCount = Math.Max(0, timelineEvents.Count - acceptedCount)
        };
    }

    /// <summary>
    /// 执行历史事件查询前先刷盘，确保读取结果包含缓存中尚未落库的事件。
    /// </summary>
    public async Task<HistoricalTimelineQueryResult> QueryAsync(HistoricalTimelineQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Flushing first lets buffered events show up in the query. A flush failure propagates and
        // the query does not run. If another flush is already running, this call returns at once
        // and does not wait for it.
        await FlushInternalAsync();
        return await rootServiceProvider.RunInUoWAsync<HistoricalTimelineGrainDbService, HistoricalTimelineQueryResult>(
            async dbService => await dbService.QueryAsync(query));
    }

    public async Task<HistoricalTimelineDailyActivitySummary> QueryDailyActivitySummaryAsync(DateTime rangeStartUtc, DateTime rangeEndUtc)
    {
        await FlushInternalAsync();
        return await rootServiceProvider.RunInUoWAsync<HistoricalTimelineGrainDbService, HistoricalTimelineDailyActivitySummary>(async dbService =>
            await dbService.QueryDailyActivitySummaryAsync(rangeStartUtc, rangeEndUtc));
    }

    public Task FlushAsync()
    {
        return FlushInternalAsync();
    }

    private async Task FlushInternalAsync(CancellationToken cancellationToken = default)
    {
        // This swaps 0 to 1. Any other prior value means a flush is active, and this call returns
        // without waiting.
        if (Interlocked.CompareExchange(ref _isFlushInProgress, 1, 0) != 0)
        {
            return;
        }

        List<HistoricalTimelineEventWriteModel>? snapshot = null;
        try
        {
            // This early return is inside the try, so the finally still clears the flag.
            if (Volatile.Read(ref _pendingEventCount) == 0)
            {
                return;
            }

            snapshot = [];
            // Draining takes every event queued at this moment, including ones added after the
            // count check.
            while (_pendingEvents.TryDequeue(out var pendingEvent))
            {
                snapshot.Add(pendingEvent);
            }

            if (snapshot.Count == 0)
            {
                return;
            }

            // Flush in Grain using UoW via DI injection
            var result = await rootServiceProvider.RunInUoWAsync<HistoricalTimelineGrainDbService, HistoricalTimelineBatchRecordResult>(
                async dbService => await dbService.RecordBatchAsync(snapshot, cancellationToken));

            // Only after a successful write are the keys released, so the same key can be accepted
            // again, and the counter is decremented once per written event.
            foreach (var pendingEvent in snapshot)
            {
                _pendingDedupeKeys.TryRemove(pendingEvent.DedupeKey, out _);
                Interlocked.Decrement(ref _pendingEventCount);
            }

            // Broadcast failures are caught per event inside the broadcast method, so the write
            // itself still counts as successful.
            await BroadcastInsertedEventsAsync(snapshot, result.InsertedEventIds);
        }
        catch (Exception ex)
        {
            // On failure, the snapshot goes back at the tail, behind events that arrived during
            // the write. The counter and keys were never changed, so they still match the queue.
            if (snapshot is { Count: > 0 })
            {
                foreach (var pendingEvent in snapshot)
                {
                    _pendingEvents.Enqueue(pendingEvent);
                }
            }

            logger.LogWarning(ex, "Historical timeline flush failed; pending events will be retried");
            // Rethrowing sends the failure to whoever triggered the flush: the timer, a record
            // call, a query or deactivation.
            throw;
        }
        finally
        {
            // Clearing the flag in finally covers the early returns and the failure path as well.
            Interlocked.Exchange(ref _isFlushInProgress, 0);
        }

        // Reached only after a successful write: if 100 or more events arrived while it ran,
        // another flush starts right away, repeating until fewer remain.
        if (Volatile.Read(ref _pendingEventCount) >= FlushThreshold)
        {
            await FlushInternalAsync(cancellationToken);
        }
    }

    private Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        return FlushInternalAsync(cancellationToken);
    }

    private async Task BroadcastInsertedEventsAsync(
        IReadOnlyCollection<HistoricalTimelineEventWriteModel> pendingEvents,
        IReadOnlyList<string> insertedEventIds)
    {
        // No event was inserted, so there is nothing to announce.
        if (pendingEvents.Count == 0 || insertedEventIds.Count == 0)
        {
            return;
        }

        // Events are matched to the repository's inserted ids by ordinal EventId, so any event the
        // repository did not report as inserted gets no notification or achievement forwarding.
        var insertedEventIdSet = new HashSet<string>(insertedEventIds, StringComparer.Ordinal);
        // Without a registered message service, achievement forwarding is skipped too, because it
        // runs only in this loop.
        var messageService = rootServiceProvider.GetService<IMessageService>();
        if (messageService is null)
        {
            return;
        }

        foreach (var pendingEvent in pendingEvents)
        {
            if (!insertedEventIdSet.Contains(pendingEvent.EventId))
            {
                continue;
            }

            try
            {
                // Forwarding happens only after the notification succeeds; if the notification
                // throws, this event is not forwarded.
                await messageService.SendSystemTimelineUpdatedAsync(pendingEvent);
                if (grainFactory is not null)
                {
                    await ForwardAchievementEventsAsync(pendingEvent);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning(
                    ex,
                    "Failed to broadcast system timeline update for event {EventId}; the persisted timeline record remains queryable",
                    pendingEvent.EventId);
            }
        }
    }

    private async Task ForwardAchievementEventsAsync(HistoricalTimelineEventWriteModel pendingEvent)
    {
        if (grainFactory is null)
        {
            return;
        }

        // Supported lifecycle codes go to both the daily and the global grain. The normalized
        // mapping below is checked separately, so one event can reach the daily grain twice
        // through different calls.
        if (ProposalLifecycleAchievementRouting.IsSupportedTimelineCode(pendingEvent.Code))
        {
            await ForwardDailyAchievementEventAsync(pendingEvent);
            await ForwardGlobalAchievementEventAsync(pendingEvent);
        }

        var normalizedEvent = BuildAchievementEvent(pendingEvent);
        if (normalizedEvent is not null)
        {
            await ForwardNormalizedAchievementEventAsync(pendingEvent, normalizedEvent);
        }
    }

    private static AchievementEventRequest? BuildAchievementEvent(HistoricalTimelineEventWriteModel pendingEvent)
    {
        // ParseMetadata never throws; bad or empty metadata gives an empty dictionary.
        var metadata = ParseMetadata(pendingEvent.MetadataJson);
        var sourceAction = ResolveAchievementEventAction(pendingEvent.Code, metadata);
        if (sourceAction is null)
        {
            return null;
        }

        // The first non-null key wins, in the order repositoryId, repositoryPath, repositoryName.
        var repositoryId = metadata.GetValueOrDefault("repositoryId")
            ?? metadata.GetValueOrDefault("repositoryPath")
            ?? metadata.GetValueOrDefault("repositoryName");
        // If normalization returns null, the raw value is kept.
        repositoryId = MonoSpecAchievementRepositoryResolver.NormalizeRepositoryId(repositoryId) ?? repositoryId;

        return new AchievementEventRequest
        {
            SourceAction = sourceAction,
            SourceDedupeKey = string.IsNullOrWhiteSpace(pendingEvent.DedupeKey)
                ? pendingEvent.EventId
                : pendingEvent.DedupeKey,
            OccurredAtUtc = pendingEvent.OccurredAtUtc,
            ProjectId = pendingEvent.ScopeProjectId,
            RepositoryId = repositoryId,
            SessionId = pendingEvent.ScopeSessionId,
            MetadataJson = pendingEvent.MetadataJson
        };
    }

    /// <summary>
    ///         严格映射事件类型。
    /// 研究会话创建/归档不会推进 Spec 成就。
    /// 其余方案提议事件按原样推进，方案归档事件则升级为归档成就通知。
    /// </summary>
    private static string? ResolveAchievementEventAction(string code, IReadOnlyDictionary<string, string> metadata)
    {
        // Codes the achievement actions already support pass through in normalized form. Anything
        // else is matched below by raw code, ignoring case.
        var normalizedCode = AchievementEventActions.Normalize(code);
        if (AchievementEventActions.IsSupported(normalizedCode))
        {
            return normalizedCode;
        }

        var sessionType = metadata.GetValueOrDefault("sessionType");

        // For example, session.created with sessionType "research" maps to null, while "Chat" or a
        // missing sessionType maps to session.advanced.
        if (string.Equals(code, "session.created", StringComparison.OrdinalIgnoreCase))
        {
            return string.Equals(sessionType, "Research", StringComparison.OrdinalIgnoreCase)
                ? null
                : "session.advanced";
        }

        if (string.Equals(code, "session.archived", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (string.Equals(code, "proposal.generated", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(code, "proposal.executed", StringComparison.OrdinalIgnoreCase))
        {
            return "session.advanced";
        }

        if (string.Equals(code, "proposal.archived", StringComparison.OrdinalIgnoreCase))
        {
            return "monospec.proposal.archived";
        }

        // Unmatched codes produce no normalized achievement event.
        return null;
    }

    private static Dictionary<string, string> ParseMetadata(string? metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            // Values come back as JSON elements, and ToString gives the text of strings and the
            // raw JSON of other values. JSON nulls are dropped. A non-object document, or keys
            // that differ only by case (which makes the case-insensitive ToDictionary throw),
            // falls to the catch and yields an empty dictionary.
            var document = JsonSerializer.Deserialize<Dictionary<string, object?>>(metadataJson);
            return document?
                .Where(pair => pair.Value is not null)
                .ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value?.ToString() ?? string.Empty,
                    StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private async Task ForwardNormalizedAchievementEventAsync(HistoricalTimelineEventWriteModel pendingEvent, AchievementEventRequest request)
    {
        try
        {
            // The null-forgiving operator relies on ForwardAchievementEventsAsync, the only
            // caller, returning early when grainFactory is null.
            var achievementGrain = grainFactory!.GetDailyAchievementGrain();
            await achievementGrain.ApplyAchievementEventAsync(request);
        }
        catch (Exception ex)
        {
            // 成就事件转发是次要路径（统计观测），
            // 时间线事件的权威性和跨实例可见性已由单活动 Grain 保证。
            logger.LogWarning(
                ex,
                "Failed to forward timeline event {EventId} ({Code}) to product daily achievements",
                pendingEvent.EventId,
                pendingEvent.Code);
        }
    }

    private async Task ForwardDailyAchievementEventAsync(HistoricalTimelineEventWriteModel pendingEvent)
    {
        try
        {
            var achievementGrain = grainFactory!.GetDailyAchievementGrain();
            // Unlike the global request, the daily request also carries the session scope.
            await achievementGrain.ApplyTimelineEventAsync(new DailyAchievementTimelineEventRequest
            {
                Code = pendingEvent.Code,
                SourceEventId = pendingEvent.EventId,
                SourceDedupeKey = pendingEvent.DedupeKey,
                OccurredAtUtc = pendingEvent.OccurredAtUtc,
                MetadataJson = pendingEvent.MetadataJson,
                SourceSessionId = pendingEvent.ScopeSessionId
            });
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex,
                "Failed to forward timeline event {EventId} ({Code}) to the daily achievement grain",
                pendingEvent.EventId,
                pendingEvent.Code);
        }
    }

    private async Task ForwardGlobalAchievementEventAsync(HistoricalTimelineEventWriteModel pendingEvent)
    {
        try
        {
            var globalGrain = grainFactory!.GetGlobalAchievementGrain();
            await globalGrain.ApplyTimelineEventAsync(new GlobalAchievementTimelineEventRequest
            {
                Code = pendingEvent.Code,
                SourceEventId = pendingEvent.EventId,
                SourceDedupeKey = pendingEvent.DedupeKey,
                OccurredAtUtc = pendingEvent.OccurredAtUtc,
                MetadataJson = pendingEvent.MetadataJson
            });
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex,
                "Failed to forward timeline event {EventId} ({Code}) to the global achievement grain",
                pendingEvent.EventId,
                pendingEvent.Code);
        }
    }
}
