/*
 * Declares the contract for named locks: acquiring, checking status, renewing, releasing,
 * requisitioning and listing them. Each call except the listing is keyed by a lock id plus an
 * owner id, and each takes a cancellation token. The lease length, epoch, label and session id are
 * passed as nullable values.
 */
namespace CalsaBex.Application.Contracts.Coordination;

public interface IResourceLockAppService
{
    Task<ResourceLockStatusDto> AcquireAsync(
        string lockId,
        string ownerId,
        int? leaseSeconds,
        string? label,
        string? sessionId,
        CancellationToken cancellationToken);

    /// <summary>
    /// waitSeconds is nullable and separate from the lease length that acquire and renew take.
    /// </summary>
    Task<ResourceLockStatusDto> GetStatusAsync(
        string lockId,
        string ownerId,
        int? waitSeconds,
        CancellationToken cancellationToken);

    Task<ResourceLockStatusDto> RenewAsync(
        string lockId,
        string ownerId,
        int? leaseSeconds,
        long? epoch,
        CancellationToken cancellationToken);

    Task<ResourceLockReleaseDto> ReleaseAsync(
        string lockId,
        string ownerId,
        long? epoch,
        CancellationToken cancellationToken);

    /// <summary>
    /// Unlike acquiring, requisitioning needs a non-null reason string.
    /// </summary>
    Task<ResourceLockStatusDto> RequisitionAsync(
        string lockId,
        string ownerId,
        string reason,
        string? label,
        string? sessionId,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ResourceLockSummaryDto>> ListAsync(string? prefix, CancellationToken cancellationToken);
}

/// <summary>Stable human rendering values for the four first-release coordination states.</summary>
public static class ResourceLockStatusNames
{
    public const string Holding = "Holding";
    public const string Queued = "Queued";
    public const string Expired = "Expired";
    public const string Requisitioned = "Requisitioned";
    public const string None = "None";
}
