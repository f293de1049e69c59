/*
 * Write-only sink: each SaveAsync call persists one HeroExecutionStatistic and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices
{
    public interface IHeroExecutionStatisticsStore
    {
        Task SaveAsync(HeroExecutionStatistic statistic, CancellationToken cancellationToken = default);
    }
}
