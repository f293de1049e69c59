/*
 * Declares a string-keyed Orleans grain contract for adventure runs: start one from a probe
 * payload, read the current run, or advance it to a UTC time.
 */
using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.IHeroGamePlayGrain")]
    public interface IHeroGamePlayGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Start and read calls return a nullable snapshot, so callers must handle null.
        /// </summary>
        [Alias("StartRunAsync")]
        Task<AdventureRunSnapshotDto?> StartRunAsync(
            AdventureProbePayloadDto probe,
            DateTime acknowledgedAtUtc);

        [Alias("StartSettledRunAsync")]
        Task<AdventureRunSnapshotDto?> StartSettledRunAsync(
            AdventureProbePayloadDto probe,
            DateTime occurredAtUtc);

        [Alias("GetCurrentRunAsync")]
        Task<AdventureRunSnapshotDto?> GetCurrentRunAsync();

        [Alias("AdvanceRunAsync")]
        Task AdvanceRunAsync(DateTime nowUtc);
    }
}
