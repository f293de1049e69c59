/*
 * Cleans up hero history events and sends each batch either to an Orleans history grain or
 * straight to the repository, and it also cleans up history queries before they reach the
 * repository. Before a write, null events are dropped, as are events whose hero id, source
 * category or summary is blank. Text fields are trimmed and times converted to UTC. Events with
 * the same dedupe key in one batch are reduced to the first. The write goes through the grain only
 * when a grain factory was injected; otherwise the repository writes it directly.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using System.Globalization;

namespace CalsaBex.Application;

/// <summary>
/// 英雄经历领域服务实现（唯一入库入口）。
/// </summary>
public class HeroHistoryService : IHeroHistoryService
{
    private readonly IHeroHistoryRepository _repository;
    private readonly ILogger<HeroHistoryService> _logger;
    /// <summary>
    /// Optional; when it is null, TryGetHistoryGrain returns null and RecordBatchAsync writes
    /// through the repository instead.
    /// </summary>
    private readonly global::Orleans.IGrainFactory? _grainFactory;
    private const int DefaultPageSize = 20;
    private const int MaxPageSize = 100;

    public HeroHistoryService(
        IHeroHistoryRepository repository,
        ILogger<HeroHistoryService> logger,
        global::Orleans.IGrainFactory? grainFactory = null)
    {
        _repository = repository;
        _logger = logger;
        _grainFactory = grainFactory;
    }

    /// <summary>
    /// Cancellation is checked once, before normalization; an empty batch after filtering returns
    /// an empty result without touching storage.
    /// </summary>
    public async Task<HeroHistoryBatchRecordResult> RecordBatchAsync(
        IEnumerable<HeroHistoryEventWriteModel> events,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(events);

        cancellationToken.ThrowIfCancellationRequested();

        // NormalizeWriteModel returns null for rejected events, so the second Where and the Cast
        // drop them. Dedupe keys are compared ignoring case: keys "H1|x" and "h1|X" count as one,
        // and group.First keeps the earlier of the two in input order.
        var normalizedItems = events
            .Where(static item => item != null)
            .Select(NormalizeWriteModel)
            .Where(static item => item != null)
            .Cast<HeroHistoryEventWriteModel>()
            .GroupBy(static item => item.DedupeKey, StringComparer.OrdinalIgnoreCase)
            .Select(static group => group.First())
            .ToList();

        if (normalizedItems.Count == 0)
        {
            return new HeroHistoryBatchRecordResult();
        }

        var historyGrain = TryGetHistoryGrain();
        if (historyGrain == null)
        {
            return await _repository.RecordBatchAsync(normalizedItems, cancellationToken);
        }

        return await historyGrain.EnqueueBatchAsync(normalizedItems);
    }

    /// <summary>
    /// HeroId must be non-blank or an ArgumentException is thrown. EventTypes are de-duplicated,
    /// optional strings are trimmed (blank becomes null) and PageSize is clamped before the
    /// repository sees the query.
    /// </summary>
    public async Task<HeroHistoryQueryResult> QueryAsync(
        HeroHistoryQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        var normalizedHeroId = NormalizeRequired(query.HeroId, nameof(query.HeroId));
        var normalizedQuery = new HeroHistoryQuery
        {
            HeroId = normalizedHeroId,
            Cursor = NormalizeOptional(query.Cursor),
            EventTypes = query.EventTypes.Distinct().ToArray(),
            FromUtc = query.FromUtc?.ToUniversalTime(),
            ToUtc = query.ToUtc?.ToUniversalTime(),
            PageSize = NormalizePageSize(query.PageSize),
            SourceCategory = NormalizeOptional(query.SourceCategory)
        };

        return await _repository.QueryAsync(normalizedQuery, cancellationToken);
    }

    private HeroHistoryEventWriteModel? NormalizeWriteModel(HeroHistoryEventWriteModel writeModel)
    {
        if (writeModel == null)
        {
            return null;
        }

        var heroId = NormalizeOptional(writeModel.HeroId);
        var sourceCategory = NormalizeOptional(writeModel.SourceCategory);
        var summary = NormalizeOptional(writeModel.Summary);

        if (heroId == null || sourceCategory == null || summary == null)
        {
            _logger.LogWarning(
                "Skipping hero history event because required fields are missing. HeroId={HeroId}, SourceCategory={SourceCategory}, SummaryLength={SummaryLength}",
                writeModel.HeroId,
                writeModel.SourceCategory,
                writeModel.Summary?.Length ?? 0);
            return null;
        }

        // An unset time (DateTime default) is replaced with the current UTC time. The fallback key
        // then carries the ticks of that reading, so two such events normalized at different
        // moments get different keys.
        var occurredAtUtc = writeModel.OccurredAtUtc == default
            ? DateTime.UtcNow
            : writeModel.OccurredAtUtc.ToUniversalTime();
        var sourceId = NormalizeOptional(writeModel.SourceId);
        var status = NormalizeOptional(writeModel.Status);
        var payloadJson = NormalizeOptional(writeModel.PayloadJson);
        // A caller-supplied dedupe key, trimmed, takes precedence; the field-based key is built
        // only when it is blank.
        var dedupeKey = NormalizeOptional(writeModel.DedupeKey) ?? BuildFallbackDedupeKey(
            heroId,
            writeModel.EventType,
            sourceCategory,
            sourceId,
            occurredAtUtc,
            summary,
            writeModel.ExperienceDelta,
            writeModel.LevelBefore,
            writeModel.LevelAfter);

        return new HeroHistoryEventWriteModel
        {
            HeroId = heroId,
            EventType = writeModel.EventType,
            OccurredAtUtc = occurredAtUtc,
            SourceCategory = sourceCategory,
            SourceId = sourceId,
            Summary = summary,
            Status = status,
            ExperienceDelta = writeModel.ExperienceDelta,
            LevelBefore = writeModel.LevelBefore,
            LevelAfter = writeModel.LevelAfter,
            PayloadJson = payloadJson,
            DedupeKey = dedupeKey
        };
    }

    /// <summary>
    /// Worked values: 0 or -5 gives 20, 50 stays 50, 500 is capped to 100.
    /// </summary>
    private static int NormalizePageSize(int pageSize)
    {
        if (pageSize <= 0)
        {
            return DefaultPageSize;
        }

        return Math.Min(pageSize, MaxPageSize);
    }

    /// <summary>
    /// Joins the fields with '|', writing missing optional values as empty and numbers in invariant
    /// culture. For example, hero "h1", category "quest", no source id, summary "Won", delta 50 and
    /// levels 3 and 4 give "h1|&lt;wire name&gt;|quest||&lt;ticks&gt;|Won|50|3|4".
    /// </summary>
    private static string BuildFallbackDedupeKey(
        string heroId,
        HeroHistoryEventType eventType,
        string sourceCategory,
        string? sourceId,
        DateTime occurredAtUtc,
        string summary,
        long? experienceDelta,
        int? levelBefore,
        int? levelAfter)
    {
        return string.Join(
            '|',
            heroId,
            eventType.ToWireName(),
            sourceCategory,
            sourceId ?? string.Empty,
            occurredAtUtc.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture),
            summary,
            experienceDelta?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            levelBefore?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            levelAfter?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
    }

    /// <summary>
    /// Returns the trimmed value; null, empty or whitespace throws with paramName naming the field.
    /// </summary>
    private static string NormalizeRequired(string value, string paramName)
    {
        return NormalizeOptional(value)
            ?? throw new ArgumentException("Value is required.", paramName);
    }

    /// <summary>
    /// Null, empty and whitespace-only input all map to null, so callers can test one case.
    /// </summary>
    private static string? NormalizeOptional(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value.Trim();
    }

    private CalsaBex.Orleans.IHeroHistoryGrain? TryGetHistoryGrain()
    {
        var grainFactory = _grainFactory;
        if (grainFactory == null)
        {
            return null;
        }

        return grainFactory.GetHeroHistoryGrain();
    }
}
