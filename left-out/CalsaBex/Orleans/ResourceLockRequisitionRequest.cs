using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Consultation request of client (for requesting resource lock).
/// </summary>
[GenerateSerializer]
public sealed class ResourceLockRequisitionRequest
{
    /// <summary>
    /// User ID of resource lock owner (current user).
    /// </summary>
    [Id(0)]
    public string? OwnerId { get; set; }

    /// <summary>
    /// Lock request reason (optional).
    /// </summary>
    [Id(1)]
    public string? Reason { get; set; }

    /// <summary>
    /// Resource lock label (optional, for display and debugging).
    /// </summary>
    [Id(2)]
    public string? Label { get; set; }

    /// <summary>
    /// Session ID (optional, for debugging).
    /// </summary>
    [Id(3)]
    public string? SessionId { get; set; }

    /// <summary>
    /// Lease duration in seconds (optional, default uses system default value).
    /// </summary>
    [Id(4)]
    public int? LeaseSeconds { get; set; }
}

/// <summary>
/// Snapshot of resource lock.
/// </summary>
[GenerateSerializer]
public sealed class ResourceLockSnapshot
{
    /// <summary>
    /// Lock ID.
    /// </summary>
    [Id(0)]
    public string? LockId { get; set; }

    /// <summary>
    /// Lock epoch number.
    /// </summary>
    [Id(1)]
    public long Epoch { get; set; }

    /// <summary>
    /// Current lock holder (null indicates no one holds the lock).
    /// </summary>
    [Id(2)]
    public ResourceLockHolderView? Holder { get; set; }

    /// <summary>
    /// Waiting queue.
    /// </summary>
    [Id(3)]
    public List<ResourceLockWaiterView>? Waiters { get; set; }

    /// <summary>
    /// Server time.
    /// </summary>
    [Id(4)]
    public DateTime ServerTime { get; set; }
}
