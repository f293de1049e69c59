/*
 * Orleans contract for a resource lock on a string-keyed grain, and none of its methods is marked
 * to interleave, so acquire, renew, release and requisition calls wait for one another on an
 * activation.
 */
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>资源锁执行单例 Grain。</summary>
[Alias("CalsaBex.Orleans.IResourceLockGrain")]
public interface IResourceLockGrain : IGrainWithStringKey
{
    [Alias("AcquireAsync")]
    Task<ResourceLockStatusResult> AcquireAsync(ResourceLockAcquireRequest request);
    /// <summary>
    /// Status is looked up by ownerId, while the other calls take request objects.
    /// </summary>
    [Alias("GetStatusAsync")]
    Task<ResourceLockStatusResult> GetStatusAsync(string ownerId);
    [Alias("RenewAsync")]
    Task<ResourceLockStatusResult> RenewAsync(ResourceLockRenewRequest request);
    [Alias("ReleaseAsync")]
    Task<ResourceLockReleaseResult> ReleaseAsync(ResourceLockReleaseRequest request);
    [Alias("RequisitionAsync")]
    Task<ResourceLockStatusResult> RequisitionAsync(ResourceLockRequisitionRequest request);
    [Alias("GetSnapshotAsync")]
    Task<ResourceLockSnapshot> GetSnapshotAsync();
}
