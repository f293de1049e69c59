/*
 * Reports the server's current UTC time together with the local calendar date and that date's UTC
 * bounds. Everything comes from one GetUtcNow reading on the injected TimeProvider, and
 * LocalDayBoundary is built from the same provider, so the date, offset and day range all describe
 * the same instant.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Web.Services;

/// <summary>
/// 服务器时间应用服务实现
/// </summary>
public sealed class ServerTimeAppService : IServerTimeAppService
{
    /// <summary>
    /// This is the only source of both the clock and the local time zone; a substitute provider
    /// changes both.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public ServerTimeAppService(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <inheritdoc />
    public ServerTimeDto GetServerTime()
    {
        // The clock is read once so every field below is derived from the same moment.
        var now = _timeProvider.GetUtcNow();
        var nowUtc = now.UtcDateTime;
        var boundary = CalsaBex.Models.LocalDayBoundary.FromTimeProvider(_timeProvider);
        var localDate = boundary.GetLocalDate(nowUtc);
        var (dayStartUtc, nextDayStartUtc) = boundary.GetDayRangeUtc(localDate);
        // The offset is taken at this instant, so it reflects daylight saving in effect now; for
        // example, +08:00 gives 480 minutes.
        var utcOffset = _timeProvider.LocalTimeZone.GetUtcOffset(now);

        return new ServerTimeDto
        {
            // API 时间锚点继续使用 UTC，ABP 的动态 UTC 转换依赖这个语义。
            ServerNowUtc = nowUtc,
            // 日期元数据统一使用本地日历日，避免把凌晨本地事件误判成前一天。
            TimeZoneId = boundary.TimeZoneId,
            UtcOffsetMinutes = (int)utcOffset.TotalMinutes,
            LocalDate = CalsaBex.Models.LocalDayBoundary.FormatDateKey(localDate),
            DayStartUtc = dayStartUtc,
            NextDayStartUtc = nextDayStartUtc
        };
    }
}
