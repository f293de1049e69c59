using CalsaBex.Models;
using Xunit;

namespace CalsaBex.Tests;

public class ModelsTests
{
    [Fact]
    public void LocalDayBoundary_keys_and_ranges_follow_the_zone_midnight()
    {
        var zone = TimeZoneInfo.CreateCustomTimeZone("UTC+9", TimeSpan.FromHours(9), "UTC+9", "UTC+9");
        var boundary = new LocalDayBoundary(zone);

        var instant = new DateTime(2026, 1, 1, 20, 0, 0, DateTimeKind.Utc);

        Assert.Equal("2026-01-02", boundary.GetDateKey(instant));
        Assert.Equal(
            (new DateTime(2026, 1, 1, 15, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 2, 15, 0, 0, DateTimeKind.Utc)),
            boundary.GetDayRangeUtc(new DateOnly(2026, 1, 2)));
    }
}
