/*
 * Exposes resource locks over gRPC: acquire, status polling, lease renewal, release, requisition
 * and listing all forward to IResourceLockAppService with the call's cancellation token. Each
 * optional request field is checked through its Has* flag and passed as null when absent, so the
 * service can tell an omitted value from a sent one. Acquire, status, renew and requisition share
 * the LockStatus shape built by ToMessage, while release and list build their own messages.
 */
using Grpc.Core;
using CalsaBex.Application.Contracts.Coordination;
using CalsaBex.HttpApi.GrpcContracts.Coordination.V1;
using Google.Protobuf.WellKnownTypes;

namespace CalsaBex.Web.GrpcServices.Coordination;

/// <summary>
/// 资源锁 gRPC 服务，承载锁操作。
/// </summary>
public sealed class ResourceLockGrpcService : ResourceLockService.ResourceLockServiceBase
{
    private readonly IResourceLockAppService _locks;

    public ResourceLockGrpcService(IResourceLockAppService locks)
    {
        _locks = locks;
    }

    public override async Task<AcquireLockResponse> AcquireLock(AcquireLockRequest request, ServerCallContext context)
    {
        // Lease length, label and session id are optional; the lock id and owner id are passed on
        // every call.
        var status = await _locks.AcquireAsync(
            request.LockId,
            request.OwnerId,
            request.HasLeaseSeconds ? request.LeaseSeconds : null,
            request.HasLabel ? request.Label : null,
            request.HasSessionId ? request.SessionId : null,
            context.CancellationToken);
        return new AcquireLockResponse { Result = ToMessage(status) };
    }

    public override async Task<GetLockStatusResponse> GetLockStatus(GetLockStatusRequest request, ServerCallContext context)
    {
        // An absent WaitSeconds is passed as null, which leaves the waiting behaviour up to the
        // app service.
        var status = await _locks.GetStatusAsync(
            request.LockId,
            request.OwnerId,
            request.HasWaitSeconds ? request.WaitSeconds : null,
            context.CancellationToken);
        return new GetLockStatusResponse { Result = ToMessage(status) };
    }

    public override async Task<RenewLockResponse> RenewLock(RenewLockRequest request, ServerCallContext context)
    {
        // Epoch is optional here and in ReleaseLock; when it is present, it is handed to the
        // service together with the owner id.
        var status = await _locks.RenewAsync(
            request.LockId,
            request.OwnerId,
            request.HasLeaseSeconds ? request.LeaseSeconds : null,
            request.HasEpoch ? request.Epoch : null,
            context.CancellationToken);
        return new RenewLockResponse { Result = ToMessage(status) };
    }

    public override async Task<ReleaseLockResponse> ReleaseLock(ReleaseLockRequest request, ServerCallContext context)
    {
        var release = await _locks.ReleaseAsync(
            request.LockId,
            request.OwnerId,
            request.HasEpoch ? request.Epoch : null,
            context.CancellationToken);
        // Release reports only whether the lock was released, its previous status and the holder,
        // so it builds its response without ToMessage.
        return new ReleaseLockResponse
        {
            Released = release.Released,
            PreviousStatus = release.PreviousStatus,
            HolderOwnerId = release.HolderOwnerId,
        };
    }

    public override async Task<RequisitionLockResponse> RequisitionLock(RequisitionLockRequest request, ServerCallContext context)
    {
        // Unlike label and session id, Reason has no presence flag and is always passed exactly as
        // read from the message.
        var status = await _locks.RequisitionAsync(
            request.LockId,
            request.OwnerId,
            request.Reason,
            request.HasLabel ? request.Label : null,
            request.HasSessionId ? request.SessionId : null,
            context.CancellationToken);
        return new RequisitionLockResponse { Result = ToMessage(status) };
    }

    public override async Task<ListLocksResponse> ListLocks(ListLocksRequest request, ServerCallContext context)
    {
        var summaries = await _locks.ListAsync(
            request.HasPrefix ? request.Prefix : null,
            context.CancellationToken);
        var response = new ListLocksResponse();
        // Each summary becomes one LockSummary in the repeated Locks field, in the order the
        // service returned them. An empty list yields a response with no locks.
        response.Locks.AddRange(summaries.Select(summary => new LockSummary
        {
            LockId = summary.LockId,
            HolderOwnerId = summary.HolderOwnerId,
            HolderLabel = summary.HolderLabel,
            Epoch = summary.Epoch,
            LeaseExpiresAt = ToTimestamp(summary.LeaseExpiresAt),
            HoldStartedAt = ToTimestamp(summary.HoldStartedAt),
            QueueLength = summary.QueueLength,
        }));
        return response;
    }

    /// <summary>
    /// Copies the status DTO into a LockStatus field by field. Its eight time values go through
    /// ToTimestamp, so a null time leaves the matching Timestamp field unset.
    /// </summary>
    private static LockStatus ToMessage(ResourceLockStatusDto status)
    {
        return new LockStatus
        {
            LockId = status.LockId,
            OwnerId = status.OwnerId,
            Status = status.Status,
            Position = status.Position,
            Epoch = status.Epoch,
            LeaseExpiresAt = ToTimestamp(status.LeaseExpiresAt),
            MaxHoldExpiresAt = ToTimestamp(status.MaxHoldExpiresAt),
            HolderOwnerId = status.HolderOwnerId,
            HolderLabel = status.HolderLabel,
            QueueLength = status.QueueLength,
            SuggestedPollIntervalMs = status.SuggestedPollIntervalMs,
            SuggestedHeartbeatIntervalMs = status.SuggestedHeartbeatIntervalMs,
            ServerTime = ToTimestamp(status.ServerTime),
            RequisitionedByOwnerId = status.RequisitionedByOwnerId,
            RequisitionReason = status.RequisitionReason,
            RequisitionedAt = ToTimestamp(status.RequisitionedAt),
            CheckInEarliestAt = ToTimestamp(status.CheckInEarliestAt),
            CheckInLatestAt = ToTimestamp(status.CheckInLatestAt),
            TurnEarliestAt = ToTimestamp(status.TurnEarliestAt),
            TurnLatestAt = ToTimestamp(status.TurnLatestAt),
        };
    }

    private static Timestamp? ToTimestamp(DateTime? value)
    {
        // SpecifyKind relabels the value as UTC without shifting it, because
        // Timestamp.FromDateTime rejects any Kind other than UTC. A value that reads 08:00
        // therefore becomes 08:00 UTC whatever its original Kind, so callers must already hold UTC
        // times.
        return value.HasValue ? Timestamp.FromDateTime(DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)) : null;
    }
}
