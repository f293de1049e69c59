/*
 * Orleans-serializable data contracts for a resource lock service plus a recently changed
 * repository entry. Request types carry the caller's owner ID with optional label, session ID,
 * lease length, reason or epoch; result types report status, errors and the holder and waiter
 * views. Each [Id] number identifies a member in the serialized payload and each Alias names the
 * type on the wire, so changing or reusing them breaks compatibility with existing peers or stored
 * data. Success on the result types is derived from ErrorCode being null rather than sent as a
 * field.
 */
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Repository entry in a catalog of recently changed repositories.
/// <see cref="ProjectId"/> identifies the project the entry belongs to.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.RecentChangedRepoEntry")]
public sealed class RecentChangedRepoEntry
{
    [Id(0)]
    public string RemoteUrl { get; set; } = string.Empty;

    [Id(1)]
    public string DisplayName { get; set; } = string.Empty;

    [Id(2)]
    public string Host { get; set; } = string.Empty;

    [Id(3)]
    public bool IsGitHub { get; set; }

    [Id(4)]
    public DateTime LastChangedAtUtc { get; set; }

    [Id(5)]
    public Guid ProjectId { get; set; }

    [Id(6)]
    public string RepositoryPath { get; set; } = string.Empty;
}

/// <summary>
/// OwnerId defaults to an empty string, which TryNormalizeOwnerId rejects, so an unset owner fails
/// when checked with it.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockAcquireRequest")]
public sealed class ResourceLockAcquireRequest
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    /// <summary>
    /// Raw values; NormalizeLabel and NormalizeSessionId trim them, turn blank into null and cut to
    /// 200 and 128 characters.
    /// </summary>
    [Id(1)]
    public string? Label { get; set; }

    [Id(2)]
    public string? SessionId { get; set; }

    /// <summary>
    /// Nullable so a caller can leave the lease length unspecified instead of sending zero.
    /// </summary>
    [Id(3)]
    public int? LeaseSeconds { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockRenewRequest")]
public sealed class ResourceLockRenewRequest
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    /// <summary>
    /// Nullable so a caller can omit the epoch; when present it is compared as a 64-bit number.
    /// </summary>
    [Id(1)]
    public long? Epoch { get; set; }

    [Id(2)]
    public int? LeaseSeconds { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockReleaseRequest")]
public sealed class ResourceLockReleaseRequest
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public long? Epoch { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockRequisitionRequest")]
public sealed class ResourceLockRequisitionRequest
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    /// <summary>
    /// TryNormalizeRequisitionReason accepts this only when it is 1 to 200 characters after
    /// trimming.
    /// </summary>
    [Id(1)]
    public string? Reason { get; set; }

    [Id(2)]
    public string? Label { get; set; }

    [Id(3)]
    public string? SessionId { get; set; }

    [Id(4)]
    public int? LeaseSeconds { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockHolderView")]
public sealed class ResourceLockHolderView
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public string? Label { get; set; }

    [Id(2)]
    public string? SessionId { get; set; }

    [Id(3)]
    public long Epoch { get; set; }

    [Id(4)]
    public DateTime GrantedAt { get; set; }

    [Id(5)]
    public DateTime LeaseExpiresAt { get; set; }

    /// <summary>
    /// A separate deadline from LeaseExpiresAt, which together bound how long the holder keeps the
    /// lock.
    /// </summary>
    [Id(6)]
    public DateTime MaxHoldExpiresAt { get; set; }

    [Id(7)]
    public bool Claimed { get; set; }

    [Id(8)]
    public int LeaseSeconds { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockWaiterView")]
public sealed class ResourceLockWaiterView
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public string? Label { get; set; }

    [Id(2)]
    public string? SessionId { get; set; }

    [Id(3)]
    public int Position { get; set; }

    [Id(4)]
    public DateTime EnqueuedAt { get; set; }

    [Id(5)]
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Combines the caller's own state (Status, Position, Epoch) with the lock's overall state
/// (CurrentEpoch, QueueLength, Holder) and timing hints, so one reply covers both.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockStatusResult")]
public sealed class ResourceLockStatusResult
{
    [Id(0)]
    public string LockId { get; set; } = string.Empty;

    [Id(1)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(2)]
    public ResourceLockOwnerStatus Status { get; set; }

    [Id(3)]
    public string? ErrorCode { get; set; }

    [Id(4)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Nullable, unlike CurrentEpoch, so it can be absent when the caller holds no epoch of its
    /// own.
    /// </summary>
    [Id(5)]
    public long? Epoch { get; set; }

    [Id(6)]
    public long CurrentEpoch { get; set; }

    [Id(7)]
    public int? Position { get; set; }

    [Id(8)]
    public int QueueLength { get; set; }

    [Id(9)]
    public ResourceLockHolderView? Holder { get; set; }

    [Id(10)]
    public DateTime? LeaseExpiresAt { get; set; }

    [Id(11)]
    public DateTime? MaxHoldExpiresAt { get; set; }

    [Id(12)]
    public bool ClaimPending { get; set; }

    [Id(13)]
    public DateTime? CheckInEarliestAt { get; set; }

    [Id(14)]
    public DateTime? CheckInLatestAt { get; set; }

    [Id(15)]
    public DateTime? TurnEarliestAt { get; set; }

    [Id(16)]
    public DateTime? TurnLatestAt { get; set; }

    [Id(17)]
    public TimeSpan SuggestedPollInterval { get; set; }

    [Id(18)]
    public TimeSpan SuggestedHeartbeatInterval { get; set; }

    [Id(19)]
    public DateTime ServerTime { get; set; }

    [Id(20)]
    public ResourceLockOutcomeReason? LossReason { get; set; }

    [Id(21)]
    public DateTime? LostAt { get; set; }

    [Id(22)]
    public string? RequisitionedByOwnerId { get; set; }

    [Id(23)]
    public string? RequisitionReason { get; set; }

    [Id(24)]
    public DateTime? RequisitionedAt { get; set; }

    [Id(25)]
    public bool Repeated { get; set; }

    [Id(26)]
    public bool ClaimConfirmed { get; set; }

    [Id(27)]
    public string? DisplacedOwnerId { get; set; }

    [Id(28)]
    public int? LeaseSeconds { get; set; }

    /// <summary>
    /// Has no [Id], so it is not serialized; the receiver recomputes it from ErrorCode, and any
    /// non-null code, even an empty string, counts as failure.
    /// </summary>
    public bool Succeeded => ErrorCode is null;
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockReleaseResult")]
public sealed class ResourceLockReleaseResult
{
    [Id(0)]
    public string LockId { get; set; } = string.Empty;

    [Id(1)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(2)]
    public bool Released { get; set; }

    [Id(3)]
    public ResourceLockReleasedRole ReleasedRole { get; set; }

    [Id(4)]
    public string? ErrorCode { get; set; }

    [Id(5)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Starts as a new instance so readers never meet null here unless it is set to null; its own
    /// Succeeded is separate from this result's.
    /// </summary>
    [Id(6)]
    public ResourceLockStatusResult Status { get; set; } = new();

    [Id(7)]
    public string? HandedOverToOwnerId { get; set; }

    public bool Succeeded => ErrorCode is null;
}

[GenerateSerializer]
[Alias("PCode.Orleans.ResourceLockSnapshot")]
public sealed class ResourceLockSnapshot
{
    [Id(0)]
    public string LockId { get; set; } = string.Empty;

    [Id(1)]
    public long Epoch { get; set; }

    [Id(2)]
    public ResourceLockHolderView? Holder { get; set; }

    /// <summary>
    /// Defaults to an empty list; QueueLength and IsBusy are computed from it and are not sent.
    /// </summary>
    [Id(3)]
    public List<ResourceLockWaiterView> Waiters { get; set; } = new();

    [Id(4)]
    public DateTime ServerTime { get; set; }

    public int QueueLength => Waiters.Count;

    /// <summary>
    /// For example, no holder but one waiter still counts as busy; only no holder and an empty list
    /// gives false.
    /// </summary>
    public bool IsBusy => Holder is not null || Waiters.Count > 0;
}
