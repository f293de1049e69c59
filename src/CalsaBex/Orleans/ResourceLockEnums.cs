/*
 * Defines the string error codes and integer-backed enums the resource lock uses: a caller's owner
 * status, the role it released as, and why a lock ended.
 */
namespace CalsaBex.Orleans;

/// <summary>
/// 公共资源锁错误代码常量。
/// </summary>
public static class ResourceLockErrorCodes
{
    /// <summary>
    /// All seven codes share the PCode.Lock. prefix followed by the case name.
    /// </summary>
    public const string InvalidLockId = "PCode.Lock.InvalidLockId";
    public const string InvalidOwner = "PCode.Lock.InvalidOwner";
    public const string QueueFull = "PCode.Lock.QueueFull";
    public const string NotHolder = "PCode.Lock.NotHolder";
    public const string EpochMismatch = "PCode.Lock.EpochMismatch";
    public const string InvalidReason = "PCode.Lock.InvalidReason";
    public const string Requisitioned = "PCode.Lock.Requisitioned";
}

/// <summary>
/// 资源锁调用方状态枚举值。
/// </summary>
public enum ResourceLockOwnerStatus
{
    None = 0,
    Holding = 1,
    Queued = 2,
    Expired = 3,
    Requisitioned = 4
}

/// <summary>
/// 资源锁释放角色枚举值，表示调用方释放锁时的身份。
/// </summary>
public enum ResourceLockReleasedRole
{
    None = 0,
    Holder = 1,
    Waiter = 2
}

/// <summary>
/// 资源锁终态原因枚举值。
/// </summary>
public enum ResourceLockOutcomeReason
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no member of this enum.
    /// </summary>
    LeaseExpired = 1,
    ClaimExpired = 2,
    MaxHoldReached = 3,
    WaiterExpired = 4,
    Released = 5,
    Requisitioned = 6
}
