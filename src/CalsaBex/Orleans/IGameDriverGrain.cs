/*
 * Declares a string-keyed Orleans grain contract that runs probe cycles, records probe
 * acknowledgements and per-connection adventure readiness, and returns the current probe round
 * snapshot.
 */
using Orleans;
using System.Threading.Tasks;

namespace CalsaBex.Orleans
{
    /// <summary>
    /// Alias strings are the grain's stable wire names; changing them breaks calls from already
    /// deployed clients.
    /// </summary>
    [Alias("CalsaBex.Orleans.IGameDriverGrain")]
    public interface IGameDriverGrain : IGrainWithStringKey
    {
        [Alias("EnsureInitializedAsync")]
        Task EnsureInitializedAsync();

        [Alias("RefreshConfigurationAsync")]
        Task RefreshConfigurationAsync();

        [Alias("RunProbeCycleAsync")]
        Task RunProbeCycleAsync();

        [Alias("AcknowledgeProbeAsync")]
        Task AcknowledgeProbeAsync(QuavazoGameProbeAckRequest request);

        [Alias("ReportAdventureReadinessAsync")]
        public Task ReportAdventureReadinessAsync(QuavazoAdventureReadinessReportRequest request);

        [Alias("ClearAdventureReadinessAsync")]
        Task ClearAdventureReadinessAsync(string connectionId);

        [Alias("GetCurrentProbeRoundAsync")]
        Task<GameDriverProbeRoundSnapshot> GetCurrentProbeRoundAsync();
    }
}
