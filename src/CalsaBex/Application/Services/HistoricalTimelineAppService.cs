/*
 * Turns timeline queries from the API into grain queries, and grain events into DTOs.
 * GetTimelineAsync forwards one page with blank filters dropped and reports the paging state.
 * GetTimelineSamplesAsync pages through each sampled entity type to build a list of event codes
 * with an example event for each. Both methods call the same grain, and the class keeps no state
 * between calls.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the historical timeline through its grain, which flushes buffered events before it
/// queries the sharded timeline storage.
/// </summary>
public sealed class HistoricalTimelineAppService : IHistoricalTimelineAppService
{
    /// <summary>
    /// Only these four entity types are sampled. Events of any other type never appear in the
    /// samples response.
    /// </summary>
    private static readonly string[] SampledEntityTypes =
    [
        HistoricalTimelineEntityTypes.Project,
        HistoricalTimelineEntityTypes.Session,
        HistoricalTimelineEntityTypes.Proposal,
        HistoricalTimelineEntityTypes.Agent
    ];

    /// <summary>
    /// Together these constants cap sampling at 10 pages of 200. That is at most 2,000 events and
    /// 10 grain queries per entity type, or 40 queries for all four types.
    /// </summary>
    private const int SamplePageSize = 200;
    private const int MaxSamplePagesPerEntityType = 10;

    private readonly IGrainFactory _grainFactory;

    public HistoricalTimelineAppService(IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public async Task<HistoricalTimelineQueryResponseDto> GetTimelineAsync(
        HistoricalTimelineQueryRequestDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        cancellationToken.ThrowIfCancellationRequested();

        // Blank filter strings become null and the rest are trimmed. A whitespace-only filter from
        // the client therefore means no filter rather than a match on spaces. Page size and time
        // range pass through unchanged.
        var result = await _grainFactory.GetHistoricalTimelineGrain().QueryAsync(new HistoricalTimelineQuery
        {
            EntityType = NullWhenBlank(input.EntityType),
            EntityId = NullWhenBlank(input.EntityId),
            ProjectId = NullWhenBlank(input.ProjectId),
            SessionId = NullWhenBlank(input.SessionId),
            RangeStartUtc = input.RangeStartUtc,
            RangeEndUtc = input.RangeEndUtc,
            Cursor = NullWhenBlank(input.Cursor),
            PageSize = input.PageSize
        });

        // PageSize repeats the size the caller asked for. ReturnedCount is the number of items the
        // grain actually returned for this page.
        return new HistoricalTimelineQueryResponseDto
        {
            Items = result.Items.Select(MapEvent).ToList(),
            Pagination = new HistoricalTimelinePaginationDto
            {
                PageSize = input.PageSize,
                ReturnedCount = result.Items.Count,
                HasMore = result.HasMore,
                NextCursor = result.NextCursor
            }
        };
    }

    /// <summary>
    /// One sample per entity type and code: the newest event of that code within the storage's
    /// default window, read newest first a bounded number of pages per entity type.
    /// </summary>
    public async Task<HistoricalTimelineSamplesResponseDto> GetTimelineSamplesAsync(CancellationToken cancellationToken = default)
    {
        var grain = _grainFactory.GetHistoricalTimelineGrain();
        var samples = new List<HistoricalTimelineEventSampleDto>();
        foreach (var entityType in SampledEntityTypes)
        {
            // The set is reset for each entity type, so the same code under two entity types
            // yields two samples.
            var seenCodes = new HashSet<string>(StringComparer.Ordinal);
            string? cursor = null;
            for (var page = 0; page < MaxSamplePagesPerEntityType; page++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = await grain.QueryAsync(new HistoricalTimelineQuery
                {
                    EntityType = entityType,
                    Cursor = cursor,
                    PageSize = SamplePageSize
                });

                // HashSet.Add returns true only the first time a code is seen. Each code therefore
                // keeps the first event met for it, which is the newest given the newest-first
                // order, and later events with that code are skipped.
                foreach (var item in result.Items.Where(item => seenCodes.Add(item.Code)))
                {
                    samples.Add(new HistoricalTimelineEventSampleDto
                    {
                        EntityType = item.EntityType,
                        Code = item.Code,
                        SampleEntityId = item.EntityId,
                        SampleProjectId = item.ScopeProjectId,
                        SampleSessionId = item.ScopeSessionId,
                        SampleSource = item.Source,
                        SampleActorId = item.ActorId,
                        SampleCorrelationId = item.CorrelationId,
                        MetadataExample = HistoricalTimelineJson.ParseOrEmptyObject(item.MetadataJson)
                    });
                }

                // A blank cursor cannot move the query forward, so paging stops here even when
                // HasMore is true.
                if (!result.HasMore || string.IsNullOrWhiteSpace(result.NextCursor))
                {
                    break;
                }

                cursor = result.NextCursor;
            }
        }

        // Samples are sorted by entity type, then by code, in ordinal order. The response order
        // therefore does not depend on the order in which the pages came back.
        return new HistoricalTimelineSamplesResponseDto
        {
            Items = samples
                .OrderBy(item => item.EntityType, StringComparer.Ordinal)
                .ThenBy(item => item.Code, StringComparer.Ordinal)
                .ToList()
        };
    }

    private static HistoricalTimelineEventDto MapEvent(HistoricalTimelineEvent item)
    {
        return new HistoricalTimelineEventDto
        {
            EventId = item.EventId,
            OccurredAtUtc = item.OccurredAtUtc,
            CreatedAtUtc = item.CreatedAtUtc,
            EntityType = item.EntityType,
            EntityId = item.EntityId,
            ProjectId = item.ScopeProjectId,
            SessionId = item.ScopeSessionId,
            Code = item.Code,
            Metadata = HistoricalTimelineJson.ParseOrEmptyObject(item.MetadataJson),
            Source = item.Source,
            ActorId = item.ActorId,
            CorrelationId = item.CorrelationId
        };
    }

    /// <summary>
    /// Example: "  p1 " becomes "p1", while "" or "   " becomes null.
    /// </summary>
    private static string? NullWhenBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
