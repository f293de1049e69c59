/*
 * Buffers hero history events inside a grain activation, drops any event whose dedupe key is
 * already pending, and writes the events to the database in batches. A flush runs when 100 or more
 * events are pending after an enqueue, on a 5-second grain timer, on an explicit FlushAsync call,
 * and on deactivation. Each flush drains the queue into a snapshot and shows its status-bar form
 * as "flushing" while the write runs. It then adds hero name and icon, merges the records into a
 * newest-first list of at most 64 committed records, and pushes each new record through the
 * message service. Status-bar snapshots combine still-queued events, the in-flight batch and
 * committed records. A compare-exchange flag allows one flush at a time, and a failed flush
 * requeues its events and rethrows.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;

namespace CalsaBex.Orleans;

using CalsaBex.DomainServices;
using CalsaBex.SignalR;
using Volo.Abp.DependencyInjection;

internal sealed class HeroHistoryGrain : global::Orleans.Grain, IHeroHistoryGrain
{
    private readonly ILogger<HeroHistoryGrain> _logger;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IMessageService _messageService;
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Pending count at or above which an enqueue, or the end of a finished flush, starts another
    /// flush.
    /// </summary>
    private const int FlushThreshold = 100;
    /// <summary>
    /// Cap on committed status-bar records kept in memory, and the upper bound applied to requested
    /// snapshot limits.
    /// </summary>
    private const int StatusBarBufferRetention = 64;
    private readonly ConcurrentQueue<HeroHistoryEventWriteModel> _pendingEvents = new();
    /// <summary>
    /// Dedupe keys of events that are queued or in flight, compared case-insensitively; a key is
    /// released only after its batch is fully processed, so a repeat of an in-flight event still
    /// counts as a duplicate.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _pendingDedupeKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards both status-bar list fields, which are replaced with new lists rather than edited in
    /// place.
    /// </summary>
    private readonly object _statusBarSync = new();
    private List<HeroStatusBarHistoryRecord> _committedStatusBarItems = [];
    /// <summary>
    /// Status-bar form of the batch currently being written, so those records stay visible in
    /// snapshots between dequeue and commit.
    /// </summary>
    private List<HeroStatusBarHistoryRecord> _flushingStatusBarItems = [];
    private global::Orleans.Runtime.IGrainTimer? _timer;
    /// <summary>
    /// Counts queued plus in-flight events and drops only after a successful flush, so it can
    /// exceed the queue length during a write.
    /// </summary>
    private int _pendingEventCount;
    private int _isFlushInProgress;

    public HeroHistoryGrain(
        ILogger<HeroHistoryGrain> logger,
        IRootServiceProvider rootServiceProvider,
        IMessageService messageService)
    {
        _logger = logger;
        _rootServiceProvider = rootServiceProvider;
        _messageService = messageService;
    }

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        _timer = this.RegisterGrainTimer(OnFlushTimerAsync, FlushInterval, FlushInterval);
        await base.OnActivateAsync(cancellationToken);
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // The timer is stopped first so no tick can compete with the final flush; if a flush is
        // already running, this call returns at once, and any error is logged and swallowed so
        // deactivation still completes.
        _timer?.Dispose();

        try
        {
            await FlushInternalAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Final hero history flush failed during grain deactivation");
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public async Task<HeroHistoryBatchRecordResult> EnqueueBatchAsync(List<HeroHistoryEventWriteModel> events)
    {
        ArgumentNullException.ThrowIfNull(events);

        if (events.Count == 0)
        {
            return new HeroHistoryBatchRecordResult();
        }

        var acceptedCount = 0;

        foreach (var item in events)
        {
            // Null items, blank keys and keys already pending are all skipped, so DuplicateCount
            // includes them: five events with one null and one repeated key give 3 inserted and 2
            // duplicates.
            if (item is null || string.IsNullOrWhiteSpace(item.DedupeKey) || !_pendingDedupeKeys.TryAdd(item.DedupeKey, 0))
            {
                continue;
            }

            _pendingEvents.Enqueue(item);
            Interlocked.Increment(ref _pendingEventCount);
            acceptedCount++;
        }

        // The flush is awaited inline, so a caller that crosses the threshold waits for the write,
        // and a write failure surfaces here even though its events were accepted and requeued.
        if (Volatile.Read(ref _pendingEventCount) >= FlushThreshold)
        {
            await FlushInternalAsync();
        }

        return new HeroHistoryBatchRecordResult
        {
            RequestedCount = events.Count,
            InsertedCount = acceptedCount,
            DuplicateCount = Math.Max(0, events.Count - acceptedCount)
        };
    }

    public Task<HeroStatusBarHistorySnapshot> GetStatusBarHistorySnapshotAsync(int limit)
    {
        var safeLimit = NormalizeStatusBarLimit(limit);
        return Task.FromResult(new HeroStatusBarHistorySnapshot
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Items = BuildStatusBarSnapshotItems(safeLimit)
        });
    }

    public Task FlushAsync()
    {
        return FlushInternalAsync();
    }

    private async Task FlushInternalAsync(CancellationToken cancellationToken = default)
    {
        // A call made while another flush runs returns at once without waiting, so FlushAsync can
        // complete before pending events are written.
        if (Interlocked.CompareExchange(ref _isFlushInProgress, 1, 0) != 0)
        {
            return;
        }

        List<HeroHistoryEventWriteModel>? snapshot = null;
        List<HeroStatusBarHistoryRecord>? statusBarSnapshot = null;
        try
        {
            if (Volatile.Read(ref _pendingEventCount) == 0)
            {
                return;
            }

            snapshot = new List<HeroHistoryEventWriteModel>();
            // Drains only what is queued at this moment; events enqueued during the write wait for
            // the next flush.
            while (_pendingEvents.TryDequeue(out var item))
            {
                snapshot.Add(item);
            }

            if (snapshot.Count == 0)
            {
                return;
            }

            // Events without a hero id are still written to the database but never appear in the
            // status bar.
            statusBarSnapshot = snapshot
                .Select(MapToStatusBarRecord)
                .Where(item => item is not null)
                .Cast<HeroStatusBarHistoryRecord>()
                .ToList();

            // Published before the database write so snapshots taken during the write still
            // include these records.
            lock (_statusBarSync)
            {
                _flushingStatusBarItems = statusBarSnapshot;
            }

            await _rootServiceProvider.RunInUoWAsync<HeroHistoryGrainDbService>(async dbService =>
            {
                await dbService.RecordBatchAsync(snapshot, cancellationToken);
            });

            if (statusBarSnapshot.Count > 0)
            {
                // Hero metadata is read in a separate unit of work after the batch write has
                // completed.
                var heroMetadataById = await _rootServiceProvider.RunInUoWAsync<HeroHistoryGrainDbService, Dictionary<string, HeroStatusBarHeroMetadata>>(async dbService =>
                {
                    return await dbService.GetHeroMetadataByIdAsync(statusBarSnapshot.Select(item => item.HeroId), cancellationToken);
                });

                var committedStatusBarItems = statusBarSnapshot
                    .Select(item => ApplyHeroMetadata(item, heroMetadataById))
                    .ToList();

                lock (_statusBarSync)
                {
                    // New records go ahead of older committed ones, duplicates by history key are
                    // dropped, and the list is trimmed to 64.
                    _committedStatusBarItems = MergeStatusBarItems(committedStatusBarItems, _committedStatusBarItems, StatusBarBufferRetention);
                    _flushingStatusBarItems = [];
                }

                foreach (var item in OrderStatusBarItems(committedStatusBarItems))
                {
                    await _messageService.SendHeroStatusBarHistoryUpdatedAsync(item);
                }
            }
            else
            {
                lock (_statusBarSync)
                {
                    _flushingStatusBarItems = [];
                }
            }

            // Any exception before this point, including from the metadata lookup or from sending,
            // goes to the catch, which requeues the whole snapshot without releasing these keys or
            // counts.
            foreach (var item in snapshot)
            {
                if (!string.IsNullOrWhiteSpace(item.DedupeKey))
                {
                    _pendingDedupeKeys.TryRemove(item.DedupeKey, out _);
                }

                Interlocked.Decrement(ref _pendingEventCount);
            }
        }
        catch (Exception ex)
        {
            // Requeued items go behind any events that arrived during the flush; their keys stay
            // reserved and their count stays included, so the retry sees them as still pending.
            if (snapshot is not null && snapshot.Count > 0)
            {
                foreach (var item in snapshot)
                {
                    _pendingEvents.Enqueue(item);
                }
            }

            lock (_statusBarSync)
            {
                _flushingStatusBarItems = [];
            }

            _logger.LogError(ex, "Hero history flush failed; pending events will be retried");
            throw;
        }
        finally
        {
            // Released in finally so a failed flush cannot block all later ones.
            Interlocked.Exchange(ref _isFlushInProgress, 0);
        }

        // Reached only after success; events that crossed the threshold during the write had their
        // flush refused by the flag, so this re-check starts another round.
        if (Volatile.Read(ref _pendingEventCount) >= FlushThreshold)
        {
            await FlushInternalAsync(cancellationToken);
        }
    }

    private Task OnFlushTimerAsync(CancellationToken cancellationToken)
    {
        return FlushInternalAsync(cancellationToken);
    }

    private static int NormalizeStatusBarLimit(int limit)
    {
        // For example, 0 becomes 20, 10 stays 10, and 500 becomes 64.
        if (limit <= 0)
        {
            return 20;
        }

        return Math.Min(limit, StatusBarBufferRetention);
    }

    private List<HeroStatusBarHistoryRecord> BuildStatusBarSnapshotItems(int limit)
    {
        // ToArray copies the queue at one point in time without dequeuing, taken outside the lock.
        var pendingItems = _pendingEvents
            .ToArray()
            .Select(MapToStatusBarRecord)
            .Where(item => item is not null)
            .Cast<HeroStatusBarHistoryRecord>()
            .ToList();
        lock (_statusBarSync)
        {
            return MergeStatusBarItems(pendingItems, _flushingStatusBarItems.Concat(_committedStatusBarItems), limit);
        }
    }

    private static List<HeroStatusBarHistoryRecord> MergeStatusBarItems(
        IEnumerable<HeroStatusBarHistoryRecord> newestFirstCandidates,
        IEnumerable<HeroStatusBarHistoryRecord> olderCandidates,
        int limit)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // OrderBy is stable, so when two records share a key and sort as equal, the one from
        // newestFirstCandidates comes first and is the one kept.
        return OrderStatusBarItems(newestFirstCandidates.Concat(olderCandidates))
            .Where(item => seen.Add(item.HistoryKey))
            .Take(limit)
            .ToList();
    }

    private static IEnumerable<HeroStatusBarHistoryRecord> OrderStatusBarItems(IEnumerable<HeroStatusBarHistoryRecord> items)
    {
        // For events at the same time, AdventureCompleted comes before AdventureFailed, which
        // comes before any other type; remaining ties fall back to history key in descending
        // ordinal order.
        return items
            .OrderByDescending(item => item.OccurredAtUtc)
            .ThenByDescending(item => GetEventPriority(item.EventType))
            .ThenByDescending(item => item.HistoryKey, StringComparer.Ordinal);
    }

    private static int GetEventPriority(HeroHistoryEventType eventType)
    {
        return eventType switch
        {
            HeroHistoryEventType.AdventureCompleted => 2,
            HeroHistoryEventType.AdventureFailed => 1,
            _ => 0,
        };
    }

    private static HeroStatusBarHistoryRecord? MapToStatusBarRecord(HeroHistoryEventWriteModel? item)
    {
        // Records without a dedupe key or hero id are dropped here; name and icon stay null until
        // ApplyHeroMetadata fills them.
        if (item is null || string.IsNullOrWhiteSpace(item.DedupeKey) || string.IsNullOrWhiteSpace(item.HeroId))
        {
            return null;
        }

        return new HeroStatusBarHistoryRecord
        {
            HistoryKey = item.DedupeKey,
            HeroId = item.HeroId,
            HeroName = null,
            HeroIcon = null,
            EventType = item.EventType,
            OccurredAtUtc = item.OccurredAtUtc == default ? DateTime.UtcNow : item.OccurredAtUtc.ToUniversalTime(),
            SourceCategory = item.SourceCategory,
            SourceId = item.SourceId,
            Summary = item.Summary,
            Status = item.Status,
            ExperienceDelta = item.ExperienceDelta,
            LevelBefore = item.LevelBefore,
            LevelAfter = item.LevelAfter,
            PayloadJson = item.PayloadJson
        };
    }

    private static HeroStatusBarHistoryRecord ApplyHeroMetadata(
        HeroStatusBarHistoryRecord item,
        IReadOnlyDictionary<string, HeroStatusBarHeroMetadata> heroMetadataById)
    {
        // The dictionary compares case-insensitively; a hero missing from it keeps null name and
        // icon.
        if (!heroMetadataById.TryGetValue(item.HeroId, out var metadata))
        {
            return item;
        }

        return new HeroStatusBarHistoryRecord
        {
            HistoryKey = item.HistoryKey,
            HeroId = item.HeroId,
            HeroName = metadata.Name,
            HeroIcon = metadata.Icon,
            EventType = item.EventType,
            OccurredAtUtc = item.OccurredAtUtc,
            SourceCategory = item.SourceCategory,
            SourceId = item.SourceId,
            Summary = item.Summary,
            Status = item.Status,
            ExperienceDelta = item.ExperienceDelta,
            LevelBefore = item.LevelBefore,
            LevelAfter = item.LevelAfter,
            PayloadJson = item.PayloadJson,
        };
    }
}
