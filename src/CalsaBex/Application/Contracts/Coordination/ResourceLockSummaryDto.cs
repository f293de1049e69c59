/*
 * Compact serializable view of one lock: its holder, epoch, lease expiry, hold start and queue
 * length, without any owner's own queue position.
 */
using System;

namespace CalsaBex.Application.Contracts.Coordination;

[GenerateSerializer]
public class ResourceLockSummaryDto
{
    [Id(0)] public string LockId { get; set; } = string.Empty;
    [Id(1)] public string? HolderOwnerId { get; set; }
    [Id(2)] public string? HolderLabel { get; set; }
    [Id(3)] public long Epoch { get; set; }
    [Id(4)] public DateTime? LeaseExpiresAt { get; set; }
    [Id(5)] public DateTime? HoldStartedAt { get; set; }
    [Id(6)] public int QueueLength { get; set; }
}
