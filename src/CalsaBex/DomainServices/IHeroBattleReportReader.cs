/*
 * Read-only reporting contract for hero executions: per-day stats over a required UTC window, and
 * execution statistics over a window whose bounds are both optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices
{
    public interface IHeroBattleReportReader
    {
        Task<IReadOnlyList<HeroDailyExecutionStats>> GetDailyHeroStatsAsync(
            DateTime rangeStartUtc,
            DateTime rangeEndUtc,
            CancellationToken cancellationToken = default);

        Task<IReadOnlyList<HeroExecutionStatistic>> GetExecutionStatisticsAsync(
            DateTime? rangeStartUtc = null,
            DateTime? rangeEndUtc = null,
            CancellationToken cancellationToken = default);
    }
}
