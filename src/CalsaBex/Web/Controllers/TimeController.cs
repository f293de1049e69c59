/*
 * Reports the server's current UTC instant together with the local calendar day it falls in, as
 * resolved by LocalDayBoundary from the injected TimeProvider. It also returns the zone's current
 * UTC offset and the UTC start of that day and of the next day.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class TimeController : AbpControllerBase
{
    private readonly TimeProvider _timeProvider;

    public TimeController(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    [HttpGet]
    [ProducesResponseType(typeof(ServerTimeDto), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public ActionResult<ServerTimeDto> GetServerTime()
    {
        // The clock is read once, so the UTC time, the local date, the day bounds and the offset
        // all derive from the same instant.
        var now = _timeProvider.GetUtcNow();
        var nowUtc = now.UtcDateTime;
        var boundary = LocalDayBoundary.FromTimeProvider(_timeProvider);
        var todayLocal = boundary.GetLocalDate(nowUtc);
        // The day bounds are computed from the local date rather than the instant, so they cover
        // the whole local day containing now.
        var (dayStartUtc, nextDayStartUtc) = boundary.GetDayRangeUtc(todayLocal);

        return Ok(new ServerTimeDto
        {
            ServerNowUtc = nowUtc,
            TimeZoneId = boundary.TimeZoneId,
            UtcOffsetMinutes = (int)_timeProvider.LocalTimeZone.GetUtcOffset(now).TotalMinutes,
            LocalDate = LocalDayBoundary.FormatDateKey(todayLocal),
            DayStartUtc = dayStartUtc,
            NextDayStartUtc = nextDayStartUtc
        });
    }
}
