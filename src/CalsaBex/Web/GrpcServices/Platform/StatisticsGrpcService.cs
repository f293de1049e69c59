/*
 * Answers statistics, token-monitor, report and timeline queries over gRPC. Most calls forward to
 * one application service and pass its result through GrpcMessageMapper. The token-monitor history
 * and hourly calls instead resolve their own time window, page size and range limit from the
 * request, the constants and TokenMonitorHistoryOptions, then query TokenMonitorHistoryStore
 * directly and map each row with TokenMonitorHistoryMapper. Absent optional fields are detected
 * with the generated Has* flags or null message checks. Invalid input surfaces either as an
 * RpcException with InvalidArgument or as a BusinessException.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.HttpApi.GrpcContracts.Platform.V1;
using TokenMonitorHistoryPageDto = CalsaBex.Application.Contracts.Dto.TokenMonitorHistoryPageDto;
using TokenMonitorTimeOfDayRatesDto = CalsaBex.Application.Contracts.Dto.TokenMonitorTimeOfDayRatesDto;

namespace CalsaBex.Web.GrpcServices.Platform;

/// <summary>
/// gRPC adapter for statistics, historical telemetry queries, and report reads.
/// Query semantics and defaults remain in the existing application services.
/// </summary>
public sealed class StatisticsGrpcService(
    IDataAggregationQueryAppService dataAggregation,
    ITokenMonitorUsageMonitor tokenMonitor,
    ITokenThroughputAppService tokenThroughput,
    IReportsAppService reports,
    IHistoricalTimelineQueryAppService historicalTimeline,
    IHistoricalTimelineAppService historicalTimelineSamples,
    TokenMonitorHistoryStore tokenMonitorHistory,
    TokenMonitorHistoryOptions tokenMonitorHistoryOptions,
    TokenMonitorTimeOfDayRatesService tokenMonitorTimeOfDayRates,
    GrpcMessageMapper mapper) : StatisticsService.StatisticsServiceBase
{
    /// <summary>
    /// Fallbacks for omitted fields: 24 hours of history, 7 days of hourly usage, 30 minutes of
    /// throughput history and 50 timeline rows per page.
    /// </summary>
    private const int DefaultTokenMonitorHistoryRangeHours = 24;
    private const int DefaultTokenMonitorHourlyRangeDays = 7;
    private const int DefaultTokenThroughputMinutes = 30;
    private const int DefaultTimelinePageSize = 50;

    public override async Task<GetAggregatedDataResponse> GetAggregatedData(
        GetAggregatedDataRequest request,
        ServerCallContext context)
    {
        // ForceRefresh is read as a plain bool that is false when unset, while the git
        // auto-refresh flag stays nullable so that "not sent" differs from an explicit false.
        var result = await dataAggregation.GetAggregatedDataAsync(
            request.ForceRefresh,
            request.HasGitAutoRefreshEnabled ? request.GitAutoRefreshEnabled : null,
            context.CancellationToken);

        return mapper.ToResponse<GetAggregatedDataResponse>(result);
    }

    public override Task<GetTokenMonitorUsageResponse> GetTokenMonitorUsage(
        GetTokenMonitorUsageRequest request,
        ServerCallContext context)
    {
        // Latest is read without awaiting anything, so the mapped result is wrapped in an already
        // completed task.
        var result = tokenMonitor.Latest;
        return Task.FromResult(mapper.ToResponse<GetTokenMonitorUsageResponse>(result));
    }

    public override async Task<GetTokenMonitorHistoryResponse> GetTokenMonitorHistory(
        GetTokenMonitorHistoryRequest request,
        ServerCallContext context)
    {
        // Timestamps are message fields, so absence is a null check. The end defaults to now and
        // the start is derived from the resolved end: with no From and a To of 12:00 UTC, the
        // window starts at 12:00 the previous day.
        var to = request.To is null
            ? DateTimeOffset.UtcNow
            : ToDateTimeOffset(request.To);
        var from = request.From is null
            ? to.AddHours(-DefaultTokenMonitorHistoryRangeHours)
            : ToDateTimeOffset(request.From);
        // A positive requested size is clamped to MaxPageSize, while zero, negative or absent
        // sizes fall back to DefaultPageSize. With a maximum of 500, a request for 1000 yields 500
        // and a request for 0 yields the default.
        var pageSize = request.HasPageSize && request.PageSize > 0
            ? Math.Min(request.PageSize, tokenMonitorHistoryOptions.MaxPageSize)
            : tokenMonitorHistoryOptions.DefaultPageSize;

        TokenMonitorHistoryQueryResult result;

        try
        {
            // An empty page token means the first page, so it is passed as null.
            result = await tokenMonitorHistory.QuerySamplesAsync(
                from,
                to,
                string.IsNullOrEmpty(request.PageToken) ? null : request.PageToken,
                pageSize,
                context.CancellationToken);
        }
        catch (ArgumentException)
        {
            // Every ArgumentException from the history query becomes InvalidArgument with this
            // page-token message; other exceptions propagate unchanged.
            throw new RpcException(new Status(StatusCode.InvalidArgument, "The page token is not valid."));
        }

        // Samples are converted row by row and the store's continuation token is passed through
        // unchanged.
        var response = new TokenMonitorHistoryPageDto
        {
            Samples = result.Samples.Select(TokenMonitorHistoryMapper.ToDto).ToList(),
            NextPageToken = result.NextPageToken
        };

        return mapper.ToResponse<GetTokenMonitorHistoryResponse>(response);
    }

    public override async Task<GetTokenMonitorHourlyUsageResponse> GetTokenMonitorHourlyUsage(
        GetTokenMonitorHourlyUsageRequest request,
        ServerCallContext context)
    {
        // Same window resolution as the history query, except the default span reaches 7 days back
        // from the resolved end.
        var to = request.To is null
            ? DateTimeOffset.UtcNow
            : ToDateTimeOffset(request.To);
        var from = request.From is null
            ? to.AddDays(-DefaultTokenMonitorHourlyRangeDays)
            : ToDateTimeOffset(request.From);

        // Only the upper bound of the span is checked. With MaxHourlyRangeDays of 31, a 7-day span
        // passes and a 40-day span is rejected. A From later than To gives a negative span, which
        // this check does not reject.
        if (to - from > TimeSpan.FromDays(tokenMonitorHistoryOptions.MaxHourlyRangeDays))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument,
                $"The hourly usage range must not exceed {tokenMonitorHistoryOptions.MaxHourlyRangeDays} days."));
        }

        var hourly = await tokenMonitorHistory.QueryHourlyAsync(from, to, context.CancellationToken);
        var response = hourly.Select(TokenMonitorHistoryMapper.ToDto).ToList();
        return mapper.ToResponse<GetTokenMonitorHourlyUsageResponse>(response);
    }

    public override async Task<GetTokenMonitorTimeOfDayRatesResponse> GetTokenMonitorTimeOfDayRates(
        GetTokenMonitorTimeOfDayRatesRequest request,
        ServerCallContext context)
    {
        TokenMonitorTimeOfDayRatesDto response;

        // The exception filter turns any failure into Unavailable only while the call is still
        // live; once the client has cancelled, the original exception propagates instead.
        try
        {
            response = await tokenMonitorTimeOfDayRates.GetAsync(context.CancellationToken);
        }
        catch (Exception) when (!context.CancellationToken.IsCancellationRequested)
        {
            throw new RpcException(new Status(StatusCode.Unavailable, "The time-of-day rates are not available."));
        }

        return mapper.ToResponse<GetTokenMonitorTimeOfDayRatesResponse>(response);
    }

    private static DateTimeOffset ToDateTimeOffset(Timestamp timestamp)
    {
        // Timestamp.ToDateTime yields a UTC DateTime, and pinning the offset to zero keeps the
        // result in UTC.
        return new DateTimeOffset(timestamp.ToDateTime(), TimeSpan.Zero);
    }

    public override async Task<GetTokenThroughputStatisticsResponse> GetTokenThroughputStatistics(
        GetTokenThroughputStatisticsRequest request,
        ServerCallContext context)
    {
        var result = await tokenThroughput.GetStatisticsAsync();
        return mapper.ToResponse<GetTokenThroughputStatisticsResponse>(result);
    }

    public override async Task<GetTokenThroughputHistoryResponse> GetTokenThroughputHistory(
        GetTokenThroughputHistoryRequest request,
        ServerCallContext context)
    {
        // An omitted minutes field uses the 30-minute default, while an explicit zero or negative
        // value is forwarded unchanged.
        var result = await tokenThroughput.GetHistoryAsync(
            request.HasMinutes ? request.Minutes : DefaultTokenThroughputMinutes);

        return mapper.ToResponse<GetTokenThroughputHistoryResponse>(result);
    }

    public override async Task<GetHeroBattleReportResponse> GetHeroBattleReport(
        GetHeroBattleReportRequest request,
        ServerCallContext context)
    {
        // Date here and Range below are optional fields, and when unset they reach the reports
        // service as null.
        var result = await reports.GetHeroBattleReportAsync(request.HasDate ? request.Date : null, context.CancellationToken);
        return mapper.ToResponse<GetHeroBattleReportResponse>(result);
    }

    public override async Task<GetQuavazoHistoryReportResponse> GetQuavazoHistoryReport(
        GetQuavazoHistoryReportRequest request,
        ServerCallContext context)
    {
        var result = await reports.GetQuavazoHistoryReportAsync(request.HasRange ? request.Range : null, context.CancellationToken);
        return mapper.ToResponse<GetQuavazoHistoryReportResponse>(result);
    }

    public override async Task<GetHistoricalTimelineResponse> GetHistoricalTimeline(
        GetHistoricalTimelineRequest request,
        ServerCallContext context)
    {
        // Project and session ids are validated as GUIDs and re-emitted through Guid.ToString, so
        // any accepted spelling, such as braces or upper case, arrives in lower-case hyphenated
        // form. An absent page size becomes 50, while an explicit value, including 0, is forwarded
        // as it is.
        var dto = new HistoricalTimelineQueryRequestDto
        {
            EntityType = request.HasEntityType ? request.EntityType : null,
            EntityId = request.HasEntityId ? request.EntityId : null,
            ProjectId = ParseGuid(request.HasProjectId ? request.ProjectId : null, "projectId")?.ToString(),
            SessionId = ParseGuid(request.HasSessionId ? request.SessionId : null, "sessionId")?.ToString(),
            RangeStartUtc = request.RangeStartUtc?.ToDateTime(),
            RangeEndUtc = request.RangeEndUtc?.ToDateTime(),
            Cursor = request.HasCursor ? request.Cursor : null,
            PageSize = request.HasPageSize ? request.PageSize : DefaultTimelinePageSize
        };

        var result = await historicalTimeline.QueryAsync(dto);
        return mapper.ToResponse<GetHistoricalTimelineResponse>(result);
    }

    public override async Task<GetHistoricalTimelineSamplesResponse> GetHistoricalTimelineSamples(
        GetHistoricalTimelineSamplesRequest request,
        ServerCallContext context)
    {
        var result = await historicalTimelineSamples.GetTimelineSamplesAsync(context.CancellationToken);
        return mapper.ToResponse<GetHistoricalTimelineSamplesResponse>(result);
    }

    /// <summary>
    /// Returns null for an absent value so optional ids stay optional. An unparsable string is
    /// rejected naming both the field and the value: "abc" for projectId gives "The value 'abc' is
    /// not valid for projectId." An explicitly set empty string is not null and so fails parsing.
    /// </summary>
    private static Guid? ParseGuid(string? value, string field)
    {
        if (value == null)
        {
            return null;
        }

        if (!Guid.TryParse(value, out var parsed))
        {
            throw new Volo.Abp.BusinessException(
                message: $"The value '{value}' is not valid for {field}.");
        }

        return parsed;
    }
}
