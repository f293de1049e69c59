using Orleans;

namespace CalsaBex.Orleans.Grains.ResourceLock;

/// Durable hold and queue facts for one execution resource.
[GenerateSerializer]
[Alias("PCode.Orleans.Grains.ResourceLock.ResourceLockState")]
public sealed class ResourceLockState
{
    /// <summary>
    /// Lock-wide epoch counter kept beside the holder's own epoch.
    /// </summary>
    [Id(0)]
    public long Epoch { get; set; }

    [Id(1)]
    public ResourceLockHolderState? Holder { get; set; }

    /// <summary>
    /// Derived from the holder and queue, never serialized, so it cannot disagree with them after a
    /// reload. A lock with no holder and an empty queue is idle.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsBusy => Holder is not null || Waiters.Count > 0;

    /// <summary>
    /// Initialized empty so a new state reports zero waiters instead of failing on null.
    /// </summary>
    [Id(2)]
    public List<ResourceLockWaiterState> Waiters { get; set; } = [];

    /// Recent terminal outcomes, consulted when a request cannot return a live token.
    [Id(3)]
    public List<ResourceLockOutcomeState> Outcomes { get; set; } = [];
}
/// Current non-transferable lease for one resource.
[GenerateSerializer]
[Alias("PCode.Orleans.Grains.ResourceLock.ResourceLockHolderState")]
public sealed class ResourceLockHolderState
{
    /// <summary>
    /// Defaults to an empty string, so a holder with no assigned owner carries "" rather than null.
    /// </summary>
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public string? Label { get; set; }

    [Id(2)]
    public string? SessionId { get; set; }

    /// <summary>
    /// The epoch under which this lease was granted.
    /// </summary>
    [Id(3)]
    public long Epoch { get; set; }

    [Id(4)]
    public DateTime GrantedAt { get; set; }

    /// <summary>
    /// Lease end time, tracked separately from the hard hold limit below.
    /// </summary>
    [Id(5)]
    public DateTime LeaseExpiresAt { get; set; }

    /// <summary>
    /// Hard upper bound on the whole hold, kept separate from the renewable lease expiry.
    /// </summary>
    [Id(6)]
    public DateTime MaxHoldExpiresAt { get; set; }

    /// <summary>
    /// Whether the grantee has confirmed the grant.
    /// </summary>
    [Id(7)]
    public bool Claimed { get; set; }

    [Id(8)]
    public int LeaseSeconds { get; set; }
}

/// FIFO contender retained only until its longest supported poll plus grace expires.
[GenerateSerializer]
[Alias("PCode.Orleans.Grains.ResourceLock.ResourceLockWaiterState")]
public sealed class ResourceLockWaiterState
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public string? Label { get; set; }

    [Id(2)]
    public string? SessionId { get; set; }

    [Id(3)]
    public DateTime EnqueuedAt { get; set; }

    [Id(4)]
    public int LeaseSeconds { get; set; }
}

/// Bounded terminal fact for a started request identity.
[GenerateSerializer]
[Alias("PCode.Orleans.Grains.ResourceLock.ResourceLockOutcomeState")]
public sealed class ResourceLockOutcomeState
{
    [Id(0)]
    public string OwnerId { get; set; } = string.Empty;

    [Id(1)]
    public ResourceLockOutcomeReason Reason { get; set; }

    [Id(2)]
    public string? ByOwnerId { get; set; }

    [Id(3)]
    public string? Note { get; set; }

    [Id(4)]
    public DateTime At { get; set; }

    /// <summary>
    /// Nullable, so an outcome can be recorded without an epoch.
    /// </summary>
    [Id(5)]
    public long? Epoch { get; set; }
}
