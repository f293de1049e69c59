using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Contracts.Coordination;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// The application-service façade over the resource-lock Grains.
///
/// Validation and error mapping happen here, not in the Grain. The authoritative check of the
/// lock ID at the API boundary is <see cref="ResourceLockIdentity.TryNormalizeLockId"/>.
/// </summary>
public sealed class ResourceLockAppService : IResourceLockAppService
{
    /// <summary>
    /// How often a long poll rereads the state. The cadence is fixed by the server rather than
    /// by the caller.
    /// </summary>
    public static readonly TimeSpan LongPollReadInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The longest lock ID that is echoed back inside an error message, in characters. A refusal
    /// quotes the requested ID for context, but an over-long ID is truncated rather than
    /// reflected at its full size.
    /// </summary>
    private const int MaxEchoedLockIdLength = 64;

    private readonly IGrainFactory _grainFactory;

    private readonly IOptions<ResourceLockOptions> _options;

    private readonly TimeProvider _timeProvider;

    /// <summary>Initialises the service with the Grain factory, options, and clock.</summary>
    public ResourceLockAppService(
        IGrainFactory grainFactory,
        IOptions<ResourceLockOptions> options,
        TimeProvider timeProvider)
    {
        _grainFactory = grainFactory;
        _options = options;
        _timeProvider = timeProvider;
    }

    private ResourceLockOptions Options
        => _options.Value;

    /// <inheritdoc />
    public async Task<ResourceLockStatusDto> AcquireAsync(
        string lockId,
        string ownerId,
        int? leaseSeconds,
        string? label,
        string? sessionId,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked only before the Grain call. The token is not passed into the
        // Grain, so a call already sent still completes.
        cancellationToken.ThrowIfCancellationRequested();

        var (normalizedLockId, normalizedOwnerId) = Validate(lockId, ownerId);

        var grain = GetGrain(normalizedLockId);
        var result = await grain.AcquireAsync(
            new ResourceLockAcquireRequest
            {
                OwnerId = normalizedOwnerId,
                Label = ResourceLockIdentity.NormalizeLabel(label),
                SessionId = ResourceLockIdentity.NormalizeSessionId(sessionId),
                LeaseSeconds = ClampLease(leaseSeconds)
            });

        return ToDto(ThrowIfRefused(result));
    }

    /// <inheritdoc />
    public async Task<ResourceLockStatusDto> GetStatusAsync(
        string lockId,
        string? ownerId,
        int? waitSeconds,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (normalizedLockId, normalizedOwnerId) = Validate(lockId, ownerId);
        var grain = GetGrain(normalizedLockId);

        // The first read happens before any wait, so a refused lock or owner throws even when no
        // long poll was asked for.
        var result = ThrowIfRefused(await grain.GetStatusAsync(normalizedOwnerId));

        // The wait is clamped to 0..LongPollCapSeconds. A missing, zero or negative wait returns
        // the first read at once. With a cap of 30, a request for 90 waits at most 30 seconds.
        var deadlineDelay = TimeSpan.FromSeconds(
            Math.Clamp(waitSeconds ?? 0, 0, Options.LongPollCapSeconds));
        if (deadlineDelay <= TimeSpan.Zero)
        {
            return ToDto(result);
        }

        // Long poll, bounded by the server and cancelled when the caller disconnects. It resolves
        // as soon as the identity-bearing status changes, rereading on a short internal cadence.
        //
        // The comparison deliberately ignores `LeaseExpiresAt`: renewal bumps it, and resolving on
        // lease renewal would wake every waiter once per renew.
        var firstView = WatchedView.Of(result);
        // The deadline is fixed once against the injected clock, so a test clock drives both the
        // deadline and the delays.
        var endsAt = _timeProvider.GetUtcNow() + deadlineDelay;
        // The loop exits only when the watched fields differ from the first read. The deadline and
        // cancellation are the other two ways out.
        while (WatchedView.Of(result) == firstView)
        {
            var remaining = endsAt - _timeProvider.GetUtcNow();
            if (remaining <= TimeSpan.Zero)
            {
                return ToDto(result);
            }

            // Each sleep is the shorter of the read interval and the time left. With 2.4 s left,
            // the waits are 1 s, 1 s, then 0.4 s, so the final read lands on the deadline.
            // Cancellation throws out of the delay rather than returning a status.
            await Task.Delay(
                remaining < LongPollReadInterval ? remaining : LongPollReadInterval,
                _timeProvider,
                cancellationToken);

            // A refusal on any reread ends the poll with an exception, not with the last good
            // status.
            result = ThrowIfRefused(await grain.GetStatusAsync(normalizedOwnerId));
        }

        return ToDto(result);
    }

    /// <inheritdoc />
    public async Task<ResourceLockStatusDto> RenewAsync(
        string lockId,
        string ownerId,
        int? leaseSeconds,
        long? epoch,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (normalizedLockId, normalizedOwnerId) = Validate(lockId, ownerId);
        var grain = GetGrain(normalizedLockId);

        var result = await grain.RenewAsync(
            new ResourceLockRenewRequest
            {
                OwnerId = normalizedOwnerId,
                Epoch = epoch,
                LeaseSeconds = ClampLease(leaseSeconds)
            });

        return ToDto(ThrowIfRefused(result));
    }

    /// <inheritdoc />
    public async Task<ResourceLockReleaseDto> ReleaseAsync(
        string lockId,
        string ownerId,
        long? epoch,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (normalizedLockId, normalizedOwnerId) = Validate(lockId, ownerId);
        var grain = GetGrain(normalizedLockId);

        var result = await grain.ReleaseAsync(
            new ResourceLockReleaseRequest
            {
                OwnerId = normalizedOwnerId,
                Epoch = epoch
            });

        // A release result is not a status result, so its refusal is mapped here instead of
        // through ThrowIfRefused. The normalized ID is used as the subject.
        if (result.ErrorCode is { } errorCode)
        {
            throw Refusal(errorCode, result.ErrorMessage, normalizedLockId);
        }

        // `ReleasedRole` records which of the two held places the caller left, which the DTO
        // reports under its own vocabulary. Otherwise the caller is reported as requisitioned
        // when the status says so, and as 'None' in every other case.
        var previousStatus = result.ReleasedRole switch
        {
            ResourceLockReleasedRole.Holder => "Holding",
            ResourceLockReleasedRole.Waiter => "Queued",
            _ => result.Status.Status == ResourceLockOwnerStatus.Requisitioned
                ? "Requisitioned"
                : "None"
        };

        // A handover target is reported in preference to the holder in the status. With neither,
        // the holder is an empty string, not null.
        return new ResourceLockReleaseDto
        {
            Released = result.Released,
            PreviousStatus = previousStatus,
            HolderOwnerId = result.HandedOverToOwnerId
                ?? result.Status.Holder?.OwnerId
                ?? string.Empty
        };
    }

    /// <inheritdoc />
    public async Task<ResourceLockStatusDto> RequisitionAsync(
        string lockId,
        string ownerId,
        string reason,
        string? label,
        string? sessionId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (normalizedLockId, normalizedOwnerId) = Validate(lockId, ownerId);

        // The reason is checked only after the IDs, so an invalid lock ID is reported first.
        if (!ResourceLockIdentity.TryNormalizeRequisitionReason(reason, out var normalizedReason))
        {
            throw Refusal(
                "PCode.Lock.InvalidReason",
                $"A requisition needs a reason of 1 to {200} characters.",
                normalizedLockId);
        }

        var grain = GetGrain(normalizedLockId);
        var result = await grain.RequisitionAsync(
            new ResourceLockRequisitionRequest
            {
                OwnerId = normalizedOwnerId,
                Reason = normalizedReason,
                Label = ResourceLockIdentity.NormalizeLabel(label),
                SessionId = ResourceLockIdentity.NormalizeSessionId(sessionId),
                LeaseSeconds = null
            });

        return ToDto(ThrowIfRefused(result));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ResourceLockSummaryDto>> ListAsync(
        string? prefix,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Case is folded once here rather than once per record below.
        var normalizedPrefix = string.IsNullOrWhiteSpace(prefix)
            ? null
            : prefix.Trim().ToLowerInvariant();

        // Only busy locks are returned, so a free lock never appears whatever the prefix.
        var snapshots = await _grainFactory.ListBusyResourceLocksAsync();

        return snapshots
            .Where(snapshot => normalizedPrefix is null
                || snapshot.LockId.StartsWith(normalizedPrefix, StringComparison.Ordinal))
            .Select(snapshot => new ResourceLockSummaryDto
            {
                LockId = snapshot.LockId,
                HolderOwnerId = snapshot.Holder?.OwnerId ?? string.Empty,
                HolderLabel = snapshot.Holder?.Label ?? string.Empty,
                Epoch = snapshot.Epoch,
                LeaseExpiresAt = Utc(snapshot.Holder?.LeaseExpiresAt),
                HoldStartedAt = Utc(snapshot.Holder?.GrantedAt),
                QueueLength = snapshot.QueueLength
            })
            .ToList();
    }

    /// <summary>Gets the Grain for the already-normalized lock ID.</summary>
    private IResourceLockGrain GetGrain(string normalizedLockId)
        => _grainFactory.GetResourceLockGrain(normalizedLockId);

    /// <summary>
    /// Validates and normalizes the lock ID and owner ID, refusing them with a stable domain error
    /// rather than letting a raw <see cref="ArgumentException"/> surface as an internal error.
    /// </summary>
    private (string LockId, string OwnerId) Validate(string lockId, string? ownerId)
    {
        if (!ResourceLockIdentity.TryNormalizeLockId(lockId, out var normalizedLockId, out var lockIdError))
        {
            // Normalization failed, so the raw ID is both quoted and used as the subject. Shorten
            // bounds how much of it is echoed.
            throw Refusal("PCode.Lock.InvalidLockId", $"Lock ID '{Shorten(lockId)}' is not valid: {lockIdError}", lockId);
        }

        if (!ResourceLockIdentity.TryNormalizeOwnerId(ownerId, out var normalizedOwnerId, out var ownerIdError))
        {
            // From here on, the normalized lock ID is the subject of every refusal.
            throw Refusal(
                "PCode.Lock.InvalidOwner",
                $"The owner ID is not valid: {ownerIdError}",
                normalizedLockId);
        }

        return (normalizedLockId, normalizedOwnerId);
    }

    /// <summary>
    /// Bounds a requested lease by the server options. A lease that was not requested, or is not
    /// positive, is passed on as absent.
    /// </summary>
    private int? ClampLease(int? requestedSeconds)
        => requestedSeconds is > 0
            ? (int)Options.ClampFeedbackTimeout(requestedSeconds).TotalSeconds
            : null;

    /// <summary>
    /// The identity-bearing fields of a status result, compared between two reads to decide
    /// whether a long poll has something new to report. Deliberately omits
    /// <see cref="ResourceLockStatusResult.LeaseExpiresAt"/>, so that lease renewal alone can
    /// never wake a waiter.
    /// </summary>
    private readonly record struct WatchedView(
        ResourceLockOwnerStatus Status,
        int? Position,
        string? HolderOwnerId,
        long Epoch)
    {
        /// <summary>
        /// The epoch here is CurrentEpoch, not the caller's Epoch, so a change of holder is seen
        /// even by a waiter that holds nothing.
        /// </summary>
        public static WatchedView Of(ResourceLockStatusResult result)
            => new(result.Status, result.Position, result.Holder?.OwnerId, result.CurrentEpoch);
    }

    /// <summary>
    /// Converts a Grain-level refusal into a <see cref="BusinessException"/> carrying its
    /// stable code.
    /// </summary>
    private static ResourceLockStatusResult ThrowIfRefused(ResourceLockStatusResult result)
    {
        // A result without an error code passes through unchanged.
        if (result.ErrorCode is not { } code)
        {
            return result;
        }

        throw Refusal(code, result.ErrorMessage, result.LockId);
    }

    /// <summary>
    /// Builds the <see cref="BusinessException"/> for a refusal, prefixing the lock that was being
    /// asked about so the message names its subject.
    /// </summary>
    private static BusinessException Refusal(string code, string? message, string? lockId)
    {
        // An empty or whitespace message from the Grain is replaced, so the exception text is
        // never blank.
        var detail = string.IsNullOrWhiteSpace(message)
            ? "The request was refused."
            : message;

        // Messages that already quote the lock are not prefixed again.
        if (lockId is not null && !detail.Contains(lockId, StringComparison.Ordinal))
        {
            detail = $"Lock '{Shorten(lockId)}': {detail}";
        }

        // The code appears both as the exception code and in brackets at the end of the text.
        // Refusals are logged at Warning, not Error.
        return new BusinessException(
            code,
            $"{detail} [{code}]",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Truncates a requested lock ID for echoing back in an error message. A long one is
    /// shortened with an ellipsis rather than reflected at whatever size it was sent.
    /// </summary>
    private static string Shorten(string? value)
    {
        value ??= string.Empty;

        // An ID of up to 64 characters is echoed whole. A 100-character ID becomes its first 64
        // characters plus "...", 67 in all.
        return value.Length <= MaxEchoedLockIdLength
            ? value
            : string.Concat(value.AsSpan(0, MaxEchoedLockIdLength), "...");
    }

    /// <summary>
    /// Marks a UTC instant as <see cref="DateTimeKind.Utc"/>, so that clients do not read an
    /// <see cref="DateTimeKind.Unspecified"/> value as local time.
    /// </summary>
    private static DateTime? Utc(DateTime? value)
        => value is { } instant
            ? DateTime.SpecifyKind(instant, DateTimeKind.Utc)
            : null;

    /// <summary>Converts a Grain status snapshot into the wire DTO.</summary>
    private static ResourceLockStatusDto ToDto(ResourceLockStatusResult result)
        => new()
        {
            LockId = result.LockId,
            OwnerId = result.OwnerId,
            Status = result.Status.ToString(),
            Position = result.Position ?? 0,
            Epoch = result.Epoch ?? 0,
            LeaseExpiresAt = Utc(result.LeaseExpiresAt),
            MaxHoldExpiresAt = Utc(result.MaxHoldExpiresAt),
            HolderOwnerId = result.Holder?.OwnerId ?? string.Empty,
            HolderLabel = result.Holder?.Label ?? string.Empty,
            QueueLength = result.QueueLength,
            SuggestedPollIntervalMs = (int)result.SuggestedPollInterval.TotalMilliseconds,
            SuggestedHeartbeatIntervalMs = (int)result.SuggestedHeartbeatInterval.TotalMilliseconds,

            // Declared UTC, matching `Utc(...)` on the optional deadlines.
            ServerTime = DateTime.SpecifyKind(result.ServerTime, DateTimeKind.Utc),

            RequisitionedByOwnerId = result.RequisitionedByOwnerId ?? string.Empty,
            RequisitionReason = result.RequisitionReason ?? string.Empty,
            RequisitionedAt = Utc(result.RequisitionedAt),
            CheckInEarliestAt = Utc(result.CheckInEarliestAt),
            CheckInLatestAt = Utc(result.CheckInLatestAt),
            TurnEarliestAt = Utc(result.TurnEarliestAt),
            TurnLatestAt = Utc(result.TurnLatestAt)
        };
}
