/*
 * Validates a historical timeline query and passes it unchanged to the timeline service. Three
 * checks run in order (entity type, date range, page size), and the first failure throws a
 * warning-level business exception whose data names the offending values.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Web.Services;

/// <summary>
/// Thin query boundary that bridges HTTP requests to <see cref="IHistoricalTimelineAppService"/>.
/// Validates supported entity types and page bounds before delegating to the aggregation layer.
/// </summary>
public sealed class HistoricalTimelineQueryAppService : IHistoricalTimelineQueryAppService
{
    private readonly IHistoricalTimelineAppService _historicalTimelineAppService;

    public HistoricalTimelineQueryAppService(
        IHistoricalTimelineAppService historicalTimelineAppService)
    {
        _historicalTimelineAppService = historicalTimelineAppService;
    }

    public Task<HistoricalTimelineQueryResponseDto> QueryAsync(
        HistoricalTimelineQueryRequestDto input)
    {
        // A blank entity type skips this check; a non-blank one is trimmed for the lookup, but the
        // error data reports the raw value.
        if (!string.IsNullOrWhiteSpace(input.EntityType) &&
            !HistoricalTimelineEntityTypes.IsSupported(input.EntityType.Trim()))
        {
            throw new BusinessException(
                "PCode.HistoricalTimeline.InvalidEntityType",
                logLevel: LogLevel.Warning)
                .WithData("entityType", input.EntityType)
                .WithData("supported", new[] { "project", "session", "proposal", "agent" });
        }

        // The range is checked only when both ends are given; equal start and end pass, and only
        // an end earlier than the start is rejected.
        if (input.RangeStartUtc.HasValue && input.RangeEndUtc.HasValue &&
            input.RangeEndUtc.Value < input.RangeStartUtc.Value)
        {
            throw new BusinessException(
                "PCode.HistoricalTimeline.InvalidRange",
                logLevel: LogLevel.Warning)
                .WithData("rangeStartUtc", input.RangeStartUtc)
                .WithData("rangeEndUtc", input.RangeEndUtc);
        }

        // Page size must be from 1 to 200 inclusive, so 0 and 201 are rejected while 200 passes.
        if (input.PageSize is <= 0 or > 200)
        {
            throw new BusinessException(
                "PCode.HistoricalTimeline.InvalidPageSize",
                logLevel: LogLevel.Warning)
                .WithData("pageSize", input.PageSize)
                .WithData("min", 1)
                .WithData("max", 200);
        }

        return _historicalTimelineAppService.GetTimelineAsync(input);
    }
}
