/*
 * Declares a string-keyed Orleans grain contract for hero progression: initialization, a curve
 * anchor XP value, execution reports and flushing. ReportExecutionAndFlushAsync combines a report
 * and a flush in one grain call instead of two.
 */
using Orleans;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.IHeroProgressionGrain")]
    public interface IHeroProgressionGrain : IGrainWithStringKey
    {
        [Alias("EnsureInitializedAsync")]
        Task EnsureInitializedAsync();

        [Alias("GetCurveAnchorXpAsync")]
        Task<long> GetCurveAnchorXpAsync();

        [Alias("ReportExecutionAsync")]
        Task ReportExecutionAsync(HeroProgressionEvent progressionEvent);

        [Alias("ReportExecutionAndFlushAsync")]
        Task ReportExecutionAndFlushAsync(HeroProgressionEvent progressionEvent);

        [Alias("FlushAsync")]
        Task FlushAsync();
    }
}
