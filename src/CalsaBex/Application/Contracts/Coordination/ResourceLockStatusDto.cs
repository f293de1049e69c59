/*
 * Serializable view of one owner's standing on a resource lock. It carries the status, queue
 * position and epoch, the current holder, the lease and maximum-hold deadlines, the requisition
 * details, the check-in and turn windows, and suggested polling and heartbeat intervals in
 * milliseconds. ServerTime travels with it, so the DateTime deadlines can be compared against the
 * server's clock.
 */
using System;

namespace CalsaBex.Application.Contracts.Coordination;

[GenerateSerializer]
public class ResourceLockStatusDto
{
    [Id(0)] public string LockId { get; set; } = string.Empty;
    [Id(1)] public string OwnerId { get; set; } = string.Empty;
    [Id(2)] public string Status { get; set; } = string.Empty;
    [Id(3)] public int Position { get; set; }
    [Id(4)] public long Epoch { get; set; }
    [Id(5)] public DateTime? LeaseExpiresAt { get; set; }
    [Id(6)] public DateTime? MaxHoldExpiresAt { get; set; }
    [Id(7)] public string? HolderOwnerId { get; set; }
    [Id(8)] public string? HolderLabel { get; set; }
    [Id(9)] public int QueueLength { get; set; }
    [Id(10)] public int SuggestedPollIntervalMs { get; set; }
    [Id(11)] public int SuggestedHeartbeatIntervalMs { get; set; }
    [Id(12)] public DateTime ServerTime { get; set; }
    [Id(13)] public string? RequisitionedByOwnerId { get; set; }
    [Id(14)] public string? RequisitionReason { get; set; }
    [Id(15)] public DateTime? RequisitionedAt { get; set; }
    [Id(16)] public DateTime? CheckInEarliestAt { get; set; }
    [Id(17)] public DateTime? CheckInLatestAt { get; set; }
    [Id(18)] public DateTime? TurnEarliestAt { get; set; }
    [Id(19)] public DateTime? TurnLatestAt { get; set; }
}
