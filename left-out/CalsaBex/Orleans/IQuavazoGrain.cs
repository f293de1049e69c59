/*
 * Declares the calls a string-keyed Orleans grain accepts: adding amounts from executions,
 * presence reports, reward grants, debug balance overrides, hero binding reconciliation and
 * snapshot reads, together with the reset contract of IResettableGrain.
 */
using System;
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Quavazo grain 接口，通过 <see cref="GetSnapshotForUserAsync"/> 返回指定用户的快照。
/// </summary>
public interface IQuavazoGrain : IGrainWithStringKey, IResettableGrain
{
    Task AddFromExecutionAsync(string requestId, string pulseId, long amount, DateTime occurredAtUtc);
    Task ReportPresenceAsync(QuavazoPresenceReportRequest request);
    Task<QuavazoSnapshot> GrantRewardAsync(QuavazoRewardGrantRequest request);
    Task<QuavazoSnapshot> SetDebugBalancesAsync(long amount, DateTime occurredAtUtc);
    Task<QuavazoHeroBindingReconciliationResult> ReconcileHeroBindingsAsync(QuavazoHeroBindingReconciliationRequest request);
    Task<QuavazoSnapshot> GetSnapshotAsync();
    /// <summary>
    /// Takes the user id as an argument, unlike GetSnapshotAsync, which takes none.
    /// </summary>
    Task<QuavazoSnapshot> GetSnapshotForUserAsync(string userId);
}
