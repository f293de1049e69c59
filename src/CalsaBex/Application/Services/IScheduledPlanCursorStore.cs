/*
 * Keeps cursor state for scheduled plans. It reconciles against the current plans at a given time,
 * saves, marks quota triggers, removes a plan or clears its pending state, and computes plan
 * fingerprints.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public interface IScheduledPlanCursorStore
    {
        /// <summary>
        /// Reconciles at the caller's now; skipMissed defaults to false and keepPlanIds to null.
        /// </summary>
        Task ReconcileAsync(
            IReadOnlyList<ScheduledPlan> plans,
            DateTimeOffset now,
            bool skipMissed = false,
            IReadOnlySet<string>? keepPlanIds = null,
            CancellationToken cancellationToken = default);

        Task SaveAsync(IEnumerable<ScheduledPlan> plans, CancellationToken cancellationToken = default);

        Task MarkQuotaTriggeredAsync(
            IEnumerable<ScheduledPlan> plans,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Remove and ClearPending each act on one plan id only.
        /// </summary>
        Task RemoveAsync(string planId, CancellationToken cancellationToken = default);

        Task ClearPendingAsync(string planId, CancellationToken cancellationToken = default);

        /// <summary>
        /// 从用户拥有的内容字段计算指纹；返回字段必须稳定排序，避免 GUID 随机顺序造成误判。
        /// </summary>
        string ComputeFingerprint(ScheduledPlan plan);
    }
}
