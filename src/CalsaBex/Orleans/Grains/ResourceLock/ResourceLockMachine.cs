/*
 * Implements a single lock as a state machine: one holder, a first-in-first-out queue of waiters,
 * and a short list of remembered endings per owner. Each operation builds a Turn and validates the
 * owner where one is named. It then runs ApplyDeadlines so that anything already expired is
 * dropped and the head of the queue is promoted, applies its own change, and ends with Finish.
 * Finish prunes old endings and returns the result with a Persist flag and the events produced.
 * Holder, queue, epoch and endings live in the state object, while per-waiter deadlines live only
 * in the context dictionary; changing a deadline alone never sets Persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.Orleans.Grains.ResourceLock;

/// <summary>
/// Every business decision lives here, as pure functions over the grain state.
/// A turn mutates the state in place (the grain owns one state object for its
/// whole life) and only flags <see cref="ResourceLockStep{T}.Persist"/> when the
/// mutation must be written through. There is no dependency on Orleans, storage
/// or the local clock: the caller passes <c>now</c> and nothing is read besides
/// it.
/// </summary>
public static class ResourceLockMachine
{
    /// <summary>
    /// The first turn after a reactivation: guarantees at least one restart
    /// grace for a holder or a waiter who answered the old activation, who may
    /// have used the resource in the meantime. Nothing is persisted; the adjusted
    /// deadlines live in memory.
    /// </summary>
    public static void ApplyRestartGrace(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options)
    {
        // Each deadline is raised to at least the grace instant and never lowered, so the hold cap
        // itself can move past its original value.
        DateTime grace = now + options.RestartGrace;
        var holder = context.State.Holder;
        if (holder != null)
        {
            // Example: now 12:00 with a 2 minute grace and a max hold at 12:01 becomes 12:02, so
            // the holder still has time to renew against the new activation.
            holder.MaxHoldExpiresAt = Max(holder.MaxHoldExpiresAt, grace);
            holder.LeaseExpiresAt = Max(holder.LeaseExpiresAt, grace);
        }

        foreach (var waiter in context.State.Waiters)
        {
            // A waiter without a remembered deadline starts from now plus WaiterTtl, as
            // ApplyDeadlines would give it.
            DateTime deadline = context.WaiterDeadlines.TryGetValue(waiter.OwnerId, out var existing)
                ? existing
                : now + options.WaiterTtl;
            // Takes the largest of the old deadline, a fresh TTL and the grace. Example: now
            // 12:00, TTL 1 minute, grace 2 minutes, old deadline 12:00:30 gives max(12:00:30,
            // 12:01) = 12:01, then max(12:01, 12:02) = 12:02.
            context.WaiterDeadlines[waiter.OwnerId] = Max(Max(deadline, now + options.WaiterTtl), grace);
        }
    }

    /// <summary>
    /// The next instant at which something currently owed becomes due, or
    /// <c>null</c> when the lock is idle.
    /// </summary>
    public static DateTime? NextDeadline(ResourceLockMachineContext context)
    {
        DateTime? next = null;
        var holder = context.State.Holder;
        if (holder != null)
        {
            // The holder is due at whichever comes first, lease or hold cap.
            next = Min(holder.LeaseExpiresAt, holder.MaxHoldExpiresAt);
        }

        foreach (var waiter in context.State.Waiters)
        {
            // Waiters with no dictionary entry are skipped, so with no holder and no recorded
            // waiter deadlines the result is null even if the queue is not empty.
            if (!context.WaiterDeadlines.TryGetValue(waiter.OwnerId, out var deadline))
            {
                continue;
            }

            if (next == null || deadline < next)
            {
                next = deadline;
            }
        }

        return next;
    }

    /// <summary>
    /// The deadline turn: drops whatever expires at <c>now</c> (the loser is the
    /// one whose deadline comes first), promotes waiters that reached the head,
    /// and reports whether anything changed. Safe to repeat: once nothing is
    /// due it is a no-op.
    /// </summary>
    public static ResourceLockStep<bool> Tick(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options)
    {
        var turn = new Turn(context, now, options);
        turn.ApplyDeadlines();
        // The returned value is the Persist flag itself, so true means the deadline pass removed,
        // promoted or recorded something.
        return turn.Finish(turn.Persist);
    }

    public static ResourceLockStep<ResourceLockStatusResult> Acquire(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, ResourceLockAcquireRequest request)
    {
        var turn = new Turn(context, now, options);
        // The owner ID is checked before any deadline is applied, so an invalid request changes
        // nothing except the outcome pruning in Finish.
        if (!ResourceLockIdentity.IsValidOwnerId(request.OwnerId))
        {
            return turn.Finish(turn.Refuse(request.OwnerId, "PCode.Lock.InvalidOwner", "The owner ID is not valid."));
        }

        turn.ApplyDeadlines();
        var state = context.State;
        string ownerId = request.OwnerId;
        if (state.Holder is { } holder && holder.OwnerId == ownerId)
        {
            bool confirmed = false;
            // An unclaimed holder is a waiter that was handed the lock; a repeated acquire counts
            // as its confirmation and may also set the lease it asked for.
            if (!holder.Claimed)
            {
                if (request.LeaseSeconds is { } holderLease)
                {
                    holder.LeaseSeconds = (int)options.ClampFeedbackTimeout(holderLease).TotalSeconds;
                }
                turn.ConfirmClaim(holder);
                confirmed = true;
            }

            // A holder that already confirmed gets its status back unchanged: no lease extension
            // and no write, so Renew stays the way to extend.
            var status = turn.Describe(ownerId);
            status.Repeated = true;
            status.ClaimConfirmed = confirmed;
            return turn.Finish(status);
        }

        // A waiter that acquires again keeps its place; only its queue deadline is pushed forward,
        // which does not set Persist.
        if (state.Waiters.FindIndex(waiter => waiter.OwnerId == ownerId) >= 0)
        {
            turn.TouchWaiter(ownerId);
            var status = turn.Describe(ownerId);
            status.Repeated = true;
            return turn.Finish(status);
        }

        // The requested lease is clamped by the options before it is stored, either on the grant
        // or on the queued seat.
        int leaseSeconds = (int)options.ClampFeedbackTimeout(request.LeaseSeconds).TotalSeconds;
        // The lock is granted directly only when it is both free and has nobody waiting, so a
        // newcomer never overtakes the queue.
        if (state.Holder == null && state.Waiters.Count == 0)
        {
            turn.Grant(ownerId, request.Label, request.SessionId, leaseSeconds, ResourceLockEventKind.Granted);
            return turn.Finish(turn.Describe(ownerId));
        }

        // The limit counts waiters only. Example: with QueueLimit 3 and three waiters the fourth
        // request is refused, while a request that finds the lock free is granted without being
        // counted.
        if (state.Waiters.Count >= options.QueueLimit)
        {
            return turn.Finish(turn.Refuse(ownerId, "PCode.Lock.QueueFull",
                $"The queue of lock '{context.LockId}' already holds {state.Waiters.Count} waiters (limit {options.QueueLimit})."));
        }

        state.Waiters.Add(new ResourceLockWaiterState
        {
            OwnerId = ownerId,
            Label = request.Label,
            SessionId = request.SessionId,
            EnqueuedAt = now,
            LeaseSeconds = leaseSeconds
        });
        // Joining the queue takes precedence over a remembered ending.
        turn.RemoveOutcome(ownerId);
        // The new seat gets its first deadline of now plus WaiterTtl.
        turn.TouchWaiter(ownerId);
        turn.MarkStructural(new ResourceLockEvent(ResourceLockEventKind.Enqueued, ownerId, now));
        return turn.Finish(turn.Describe(ownerId));
    }

    public static ResourceLockStep<ResourceLockStatusResult> GetStatus(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, string ownerId)
    {
        var turn = new Turn(context, now, options);
        if (!ResourceLockIdentity.IsValidOwnerId(ownerId))
        {
            return turn.Finish(turn.Refuse(ownerId, "PCode.Lock.InvalidOwner", "The owner ID is not valid."));
        }

        // Deadlines are applied first, so a waiter promoted by this very call is found as the
        // unclaimed holder below and confirmed at once.
        turn.ApplyDeadlines();
        bool confirmed = false;
        if (context.State.Holder is { Claimed: false } unclaimed && unclaimed.OwnerId == ownerId)
        {
            // A waiter that was handed the lock still sees its grant here:
            // queries confirm the pending handover before they answer.
            turn.ConfirmClaim(unclaimed);
            confirmed = true;
        }
        else if (context.State.Waiters.Exists(waiter => waiter.OwnerId == ownerId))
        {
            // Polling a queue seat keeps it alive; for any other owner the call only reads.
            turn.TouchWaiter(ownerId);
        }

        var description = turn.Describe(ownerId);
        description.ClaimConfirmed = confirmed;
        return turn.Finish(description);
    }

    public static ResourceLockStep<ResourceLockStatusResult> Renew(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, ResourceLockRenewRequest request)
    {
        var turn = new Turn(context, now, options);
        if (!ResourceLockIdentity.IsValidOwnerId(request.OwnerId))
        {
            return turn.Finish(turn.Refuse(request.OwnerId, "PCode.Lock.InvalidOwner", "The owner ID is not valid."));
        }

        turn.ApplyDeadlines();
        string ownerId = request.OwnerId;
        if (context.State.Holder is { } holder && holder.OwnerId == ownerId)
        {
            // The epoch is optional; when sent it must name the current grant, so a holder
            // renewing with an epoch from an older grant of the same owner is refused.
            if (request.Epoch is { } epoch && epoch != holder.Epoch)
            {
                return turn.Finish(turn.Refuse(ownerId, "PCode.Lock.EpochMismatch",
                    $"Epoch {epoch} is not the current grant of lock '{context.LockId}' (epoch {holder.Epoch})."));
            }

            // A renewal can change the agreed lease; the new value is clamped and used both now
            // and by later confirmations.
            if (request.LeaseSeconds is { } leaseSeconds)
            {
                holder.LeaseSeconds = (int)options.ClampFeedbackTimeout(leaseSeconds).TotalSeconds;
            }

            bool confirming = !holder.Claimed;
            holder.Claimed = true;
            // The lease restarts from now but never passes the hold cap. Example: lease 30
            // seconds, now 12:00:00, cap 12:00:20 gives 12:00:20.
            holder.LeaseExpiresAt = Min(now + TimeSpan.FromSeconds(holder.LeaseSeconds), holder.MaxHoldExpiresAt);
            // Every renewal sets Persist because the lease expiry is stored; only the first
            // renewal after a handover also emits ClaimConfirmed.
            turn.MarkStructural(confirming ? new ResourceLockEvent(ResourceLockEventKind.ClaimConfirmed, ownerId, now, holder.Epoch) : null);
            var status = turn.Describe(ownerId);
            status.ClaimConfirmed = confirming;
            return turn.Finish(status);
        }

        // Anyone who is not the holder, including a waiter, is refused, with the reason built by
        // RefuseNonHolder.
        return turn.Finish(turn.RefuseNonHolder(ownerId, request.Epoch, "renew"));
    }

    public static ResourceLockStep<ResourceLockReleaseResult> Release(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, ResourceLockReleaseRequest request)
    {
        var turn = new Turn(context, now, options);
        string ownerId = request.OwnerId;
        if (!ResourceLockIdentity.IsValidOwnerId(ownerId))
        {
            var invalid = turn.Refuse(ownerId, "PCode.Lock.InvalidOwner", "The owner ID is not valid.");
            return turn.Finish(ToRelease(invalid, released: false));
        }

        turn.ApplyDeadlines();
        var state = context.State;
        if (state.Holder is { } holder && holder.OwnerId == ownerId)
        {
            // A holder releasing with a stale epoch keeps the lock; without an epoch the release
            // proceeds.
            if (request.Epoch is { } epoch && epoch != holder.Epoch)
            {
                var mismatch = turn.Refuse(ownerId, "PCode.Lock.EpochMismatch",
                    $"Epoch {epoch} is not the current grant of lock '{context.LockId}' (epoch {holder.Epoch}).");
                return turn.Finish(ToRelease(mismatch, released: false));
            }

            // The holder is cleared before HandOver, because HandOver only promotes when the seat
            // is empty.
            state.Holder = null;
            // A release consumes the place and records Released: the owner ID
            // is no longer busy.
            turn.RecordOutcome(ownerId, ResourceLockOutcomeReason.Released, now, holder.Epoch);
            turn.MarkStructural(new ResourceLockEvent(ResourceLockEventKind.Released, ownerId, now, holder.Epoch));
            // The head of the queue becomes an unclaimed holder with a claim window starting now;
            // its ID is reported back so the releaser knows who follows.
            turn.HandOver(now);
            var result = ToRelease(turn.Describe(ownerId), released: true);
            result.ReleasedRole = ResourceLockReleasedRole.Holder;
            result.HandedOverToOwnerId = state.Holder?.OwnerId;
            return turn.Finish(result);
        }

        int waiterIndex = state.Waiters.FindIndex(waiter => waiter.OwnerId == ownerId);
        if (waiterIndex >= 0)
        {
            // The waiter's deadline is dropped along with its seat so a stale entry cannot outlive
            // it.
            state.Waiters.RemoveAt(waiterIndex);
            context.WaiterDeadlines.Remove(ownerId);
            turn.RecordOutcome(ownerId, ResourceLockOutcomeReason.Released, now, null);
            // Leaving the queue is recorded in the event log as a release.
            turn.MarkStructural(new ResourceLockEvent(ResourceLockEventKind.Released, ownerId, now));
            var result = ToRelease(turn.Describe(ownerId), released: true);
            result.ReleasedRole = ResourceLockReleasedRole.Waiter;
            return turn.Finish(result);
        }

        var remembered = turn.FindOutcome(ownerId);
        // A requisitioned owner gets its status, which carries the requisition, instead of an
        // error; Released stays false because nothing was held to give up.
        if (remembered is { Reason: ResourceLockOutcomeReason.Requisitioned })
        {
            return turn.Finish(ToRelease(turn.Describe(ownerId), released: false));
        }

        // Already gone: an epoch sent while someone else holds the lock is a
        // clear refusal, anything else is an idempotent no-op.
        if (request.Epoch is { } requestEpoch && state.Holder is { } current)
        {
            // When the caller names the current epoch but is not the holder, the epoch is right
            // yet belongs to someone else, so NotHolder is the refusal rather than a mismatch.
            var refused = requestEpoch != current.Epoch
                ? turn.Refuse(ownerId, "PCode.Lock.EpochMismatch",
                    $"Epoch {requestEpoch} is not the current grant of lock '{context.LockId}' (epoch {current.Epoch}).")
                : turn.Refuse(ownerId, "PCode.Lock.NotHolder",
                    $"Owner '{ownerId}' does not hold lock '{context.LockId}'.");
            return turn.Finish(ToRelease(refused, released: false));
        }

        // No holder, or no epoch sent: nothing to release, and the answer is the owner's current
        // status.
        return turn.Finish(ToRelease(turn.Describe(ownerId), released: false));
    }

    public static ResourceLockStep<ResourceLockStatusResult> Requisition(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, ResourceLockRequisitionRequest request)
    {
        var turn = new Turn(context, now, options);
        string ownerId = request.OwnerId;
        if (!ResourceLockIdentity.IsValidOwnerId(ownerId))
        {
            return turn.Finish(turn.Refuse(ownerId, "PCode.Lock.InvalidOwner", "The owner ID is not valid."));
        }

        turn.ApplyDeadlines();
        // The reason is validated after deadlines are applied, so an invalid reason is refused
        // only once expirations have been carried out.
        if (!ResourceLockIdentity.TryNormalizeRequisitionReason(request.Reason, out string reason))
        {
            return turn.Finish(turn.Refuse(ownerId, "PCode.Lock.InvalidReason",
                $"A requisition needs a reason of 1 to {200} characters."));
        }

        var state = context.State;
        if (state.Holder is { } holder && holder.OwnerId == ownerId)
        {
            // Requisitioning a place we already own is just a confirmation: it
            // restores the normal lease, with no epoch change and no wait.
            bool confirming = false;
            // A holder that already confirmed gets its status unchanged with no write.
            if (!holder.Claimed)
            {
                turn.ConfirmClaim(holder);
                confirming = true;
            }

            var status = turn.Describe(ownerId);
            status.ClaimConfirmed = confirming;
            return turn.Finish(status);
        }

        string? displacedOwnerId = null;
        // The current holder is removed at once, with no wait for its lease; other waiters keep
        // their places behind the new holder.
        if (state.Holder is { } currentHolder)
        {
            displacedOwnerId = currentHolder.OwnerId;
            state.Holder = null;
            // The remembered reason names who ended the place and why: that is how
            // the displaced owner learns of the requisition when it reads back.
            turn.RecordOutcome(currentHolder.OwnerId, ResourceLockOutcomeReason.Requisitioned, now, currentHolder.Epoch, ownerId, reason);
        }

        // A requisition fulfils the turn of the requisitioner too: when it was
        // queued, it advances from its place into the grant.
        string? label = request.Label;
        string? sessionId = request.SessionId;
        int? queuedLeaseSeconds = null;
        // The requisitioner's own seat, if any, is consumed so it cannot be granted twice.
        int selfIndex = state.Waiters.FindIndex(waiter => waiter.OwnerId == ownerId);
        if (selfIndex >= 0)
        {
            var queued = state.Waiters[selfIndex];
            // Label and session fall back to what the seat stored only when the request left them
            // null.
            label ??= queued.Label;
            sessionId ??= queued.SessionId;
            queuedLeaseSeconds = queued.LeaseSeconds;
            state.Waiters.RemoveAt(selfIndex);
            context.WaiterDeadlines.Remove(ownerId);
        }

        // An explicit lease in the request wins; otherwise a queued requisitioner keeps the lease
        // it enqueued with, and one that was not queued gets the clamped default.
        int leaseSeconds = request.LeaseSeconds is not null || queuedLeaseSeconds is null
            ? (int)options.ClampFeedbackTimeout(request.LeaseSeconds).TotalSeconds
            : queuedLeaseSeconds.Value;
        // Grant is called with no event kind so the Requisitioned event below is the only one for
        // this change; it reads state.Epoch after Grant raised it, so the event carries the new
        // epoch.
        turn.Grant(ownerId, label, sessionId, leaseSeconds, null);
        turn.MarkStructural(new ResourceLockEvent(ResourceLockEventKind.Requisitioned, ownerId, now, state.Epoch, ResourceLockOutcomeReason.Requisitioned, displacedOwnerId, reason));
        var result = turn.Describe(ownerId);
        result.DisplacedOwnerId = displacedOwnerId;
        return turn.Finish(result);
    }

    public static ResourceLockStep<ResourceLockSnapshot> Snapshot(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options)
    {
        var turn = new Turn(context, now, options);
        // Deadlines are applied first so the snapshot never shows a holder or waiter that is
        // already due.
        turn.ApplyDeadlines();
        var snapshot = new ResourceLockSnapshot
        {
            LockId = context.LockId,
            Epoch = context.State.Epoch,
            Holder = ToHolderView(context.State.Holder),
            ServerTime = now,
            Waiters = context.State.Waiters
                .Select((waiter, index) => new ResourceLockWaiterView
                {
                    OwnerId = waiter.OwnerId,
                    Label = waiter.Label,
                    SessionId = waiter.SessionId,
                    Position = index + 1,
                    EnqueuedAt = waiter.EnqueuedAt,
                    ExpiresAt = context.WaiterDeadlines.TryGetValue(waiter.OwnerId, out var deadline)
                        ? deadline
                        : now + options.WaiterTtl
                })
                .ToList()
        };
        return turn.Finish(snapshot);
    }

    /// <summary>
    /// Describes an owner's place. Pure and read-only.
    /// </summary>
    public static ResourceLockStatusResult Describe(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options, string ownerId)
        => new Turn(context, now, options).Describe(ownerId);

    /// <summary>
    /// The status is embedded whole and its error fields are copied up, so a refusal reads the same
    /// at both levels.
    /// </summary>
    private static ResourceLockReleaseResult ToRelease(ResourceLockStatusResult status, bool released)
        => new()
        {
            LockId = status.LockId,
            OwnerId = status.OwnerId,
            Released = released,
            ErrorCode = status.ErrorCode,
            ErrorMessage = status.ErrorMessage,
            Status = status
        };

    /// <summary>
    /// Null when the lock is free; otherwise a view with the same fields as the holder state.
    /// </summary>
    private static ResourceLockHolderView? ToHolderView(ResourceLockHolderState? holder)
        => holder == null
            ? null
            : new ResourceLockHolderView
            {
                OwnerId = holder.OwnerId,
                Label = holder.Label,
                SessionId = holder.SessionId,
                Epoch = holder.Epoch,
                GrantedAt = holder.GrantedAt,
                LeaseExpiresAt = holder.LeaseExpiresAt,
                MaxHoldExpiresAt = holder.MaxHoldExpiresAt,
                Claimed = holder.Claimed,
                LeaseSeconds = holder.LeaseSeconds
            };

    private static DateTime Min(DateTime left, DateTime right) => left <= right ? left : right;

    private static DateTime Max(DateTime left, DateTime right) => left >= right ? left : right;

    /// <summary>
    /// One turn over the mutable state: records when there is something to write
    /// and buffers the events it produced, which the host persists. This is
    /// orchestration, not a business decision: every decision stays in
    /// <see cref="ResourceLockMachine"/>.
    /// </summary>
    private sealed class Turn
    {
        /// <summary>
        /// The turn reads and changes the caller's context directly; nothing is copied, so changes
        /// are visible even if the turn is abandoned.
        /// </summary>
        private readonly ResourceLockMachineContext _context;
        private readonly DateTime _now;
        private readonly ResourceLockOptions _options;
        /// <summary>
        /// Events are gathered in the order they happen within the turn and handed to the step in
        /// Finish.
        /// </summary>
        private readonly List<ResourceLockEvent> _events;

        public Turn(ResourceLockMachineContext context, DateTime now, ResourceLockOptions options)
        {
            _context = context;
            _now = now;
            _options = options;
            _events = new List<ResourceLockEvent>();
        }

        /// <summary>
        /// Only MarkStructural, RecordOutcome and a RemoveOutcome that actually removed something
        /// set this flag.
        /// </summary>
        public bool Persist { get; private set; }

        private ResourceLockState State => _context.State;

        public ResourceLockStep<T> Finish<T>(T result)
        {
            // Endings older than OutcomeRetention are dropped on every finish; this pruning does
            // not itself set Persist.
            PruneOutcomes();
            return new ResourceLockStep<T>(result, Persist, _events);
        }

        public void MarkStructural(ResourceLockEvent? @event)
        {
            // A null event still marks the turn for writing, which is how plain renewals and
            // grants without an event get stored.
            Persist = true;
            if (@event != null)
            {
                _events.Add(@event);
            }
        }

        /// <summary>
        /// Drops whatever expired by <c>_now</c> and promotes waiters that
        /// reached the head; repeating it is a no-op once nothing is due.
        /// </summary>
        public void ApplyDeadlines()
        {
            // Fills an empty seat first, so a free lock with a queue gets a holder before any
            // deadline is checked.
            HandOver(_now);
            while (true)
            {
                // Recomputed on every pass because each pass can remove the holder or hand the
                // lock to a new one.
                DateTime? holderDeadline = State.Holder == null
                    ? null
                    : Min(State.Holder.LeaseExpiresAt, State.Holder.MaxHoldExpiresAt);

                ResourceLockWaiterState? firstWaiter = null;
                DateTime firstDeadline = DateTime.MaxValue;
                foreach (var waiter in State.Waiters)
                {
                    // A waiter without a deadline gets now plus WaiterTtl, so after the last pass
                    // every remaining waiter has one.
                    if (!_context.WaiterDeadlines.TryGetValue(waiter.OwnerId, out var deadline))
                    {
                        deadline = _now + _options.WaiterTtl;
                        _context.WaiterDeadlines[waiter.OwnerId] = deadline;
                    }

                    // The earliest deadline anywhere in the queue is chosen, not the head's; a
                    // waiter further back can expire first.
                    if (deadline < firstDeadline)
                    {
                        firstWaiter = waiter;
                        firstDeadline = deadline;
                    }
                }

                bool waiterDue = firstWaiter != null && firstDeadline <= _now;
                bool holderDue = holderDeadline.HasValue && holderDeadline.Value <= _now;
                // Each pass removes one holder or one waiter, so the loop ends once nothing left
                // is due.
                if (!waiterDue && !holderDue)
                {
                    return;
                }

                // The loser is the one whose deadline comes first. On a tie the
                // holder goes first.
                if (holderDue && (!waiterDue || holderDeadline!.Value <= firstDeadline))
                {
                    var lost = State.Holder!;
                    // The loss is dated at the deadline, not at now, so history and the next claim
                    // window start when the lock actually ended.
                    DateTime at = holderDeadline!.Value;
                    // MaxHoldReached wins whenever the hold cap is at or before the lease, so a
                    // lease clamped to the cap (MaxHoldExpiresAt 12:10, lease also 12:10) reports
                    // the cap rather than a lost lease; otherwise an unconfirmed handover ends as
                    // ClaimExpired.
                    var reason = lost.MaxHoldExpiresAt <= lost.LeaseExpiresAt
                        ? ResourceLockOutcomeReason.MaxHoldReached
                        : lost.Claimed ? ResourceLockOutcomeReason.LeaseExpired : ResourceLockOutcomeReason.ClaimExpired;
                    // A handover that is never confirmed keeps Claimed false and ends as
                    // ClaimExpired unless the cap came first.
                    State.Holder = null;
                    RecordOutcome(lost.OwnerId, reason, at, lost.Epoch);
                    MarkStructural(new ResourceLockEvent(ResourceLockEventKind.Lost, lost.OwnerId, at, lost.Epoch, reason));
                    // Because the successor's window starts at the old deadline, it can already be
                    // due. Example: lease ended 12:00:10, now 12:00:40, claim window 20 seconds:
                    // the successor is granted at 12:00:10, its lease ends 12:00:30, and the next
                    // pass drops it as ClaimExpired.
                    HandOver(at);
                }
                else
                {
                    // An expired waiter is simply removed; no handover follows since only a holder
                    // loss frees the seat.
                    State.Waiters.Remove(firstWaiter!);
                    _context.WaiterDeadlines.Remove(firstWaiter!.OwnerId);
                    RecordOutcome(firstWaiter.OwnerId, ResourceLockOutcomeReason.WaiterExpired, firstDeadline, null);
                    MarkStructural(new ResourceLockEvent(ResourceLockEventKind.QueueExpired, firstWaiter.OwnerId, firstDeadline, null, ResourceLockOutcomeReason.WaiterExpired));
                }
            }
        }

        /// <summary>
        /// Promotes the head of the queue when the turn is free: the holder gets a
        /// fresh epoch, its claim window (capped by its own hold limit) and must
        /// confirm before it ends.
        /// </summary>
        public void HandOver(DateTime at)
        {
            // Does nothing while someone holds the lock or when the queue is empty, so callers may
            // call it freely.
            if (State.Holder != null || State.Waiters.Count == 0)
            {
                return;
            }

            var next = State.Waiters[0];
            State.Waiters.RemoveAt(0);
            _context.WaiterDeadlines.Remove(next.OwnerId);
            // Each handover is a new grant with its own epoch, so requests naming the previous
            // holder's epoch no longer match.
            State.Epoch++;
            // The hold cap counts from the handover instant, and the claim window is capped by it.
            var maxHold = at + _options.MaxHold;
            State.Holder = new ResourceLockHolderState
            {
                OwnerId = next.OwnerId,
                Label = next.Label,
                SessionId = next.SessionId,
                Epoch = State.Epoch,
                GrantedAt = at,
                LeaseExpiresAt = Min(at + _options.ClaimWindow, maxHold),
                MaxHoldExpiresAt = maxHold,
                Claimed = false,
                LeaseSeconds = next.LeaseSeconds > 0 ? next.LeaseSeconds : _options.FeedbackTimeoutSeconds
            };
            // A new holding replaces any remembered ending of this owner.
            RemoveOutcome(next.OwnerId);
            MarkStructural(new ResourceLockEvent(ResourceLockEventKind.HandedOver, next.OwnerId, at, State.Epoch));
        }

        /// <summary>
        /// A fresh grant: new epoch, already confirmed by whoever asked.
        /// </summary>
        public void Grant(string ownerId, string? label, string? sessionId, int leaseSeconds, ResourceLockEventKind? kind)
        {
            // Unlike HandOver, the grant is confirmed at once and the lease starts from now.
            State.Epoch++;
            var maxHold = _now + _options.MaxHold;
            State.Holder = new ResourceLockHolderState
            {
                OwnerId = ownerId,
                Label = label,
                SessionId = sessionId,
                Epoch = State.Epoch,
                GrantedAt = _now,
                LeaseExpiresAt = Min(_now + TimeSpan.FromSeconds(leaseSeconds), maxHold),
                MaxHoldExpiresAt = maxHold,
                Claimed = true,
                LeaseSeconds = leaseSeconds
            };
            RemoveOutcome(ownerId);
            MarkStructural(kind is { } eventKind ? new ResourceLockEvent(eventKind, ownerId, _now, State.Epoch) : null);
        }

        public void ConfirmClaim(ResourceLockHolderState holder)
        {
            holder.Claimed = true;
            // The lease restarts from now with the agreed lease seconds, capped by the hold limit,
            // replacing the shorter claim window.
            holder.LeaseExpiresAt = Min(_now + TimeSpan.FromSeconds(holder.LeaseSeconds), holder.MaxHoldExpiresAt);
            MarkStructural(new ResourceLockEvent(ResourceLockEventKind.ClaimConfirmed, holder.OwnerId, _now, holder.Epoch));
        }

        /// <summary>
        /// Pushes the queue deadline forward: polling a queue seat keeps it alive
        /// even when there is nothing to renew.
        /// </summary>
        public void TouchWaiter(string ownerId)
        {
            var deadline = _now + _options.WaiterTtl;
            // Never shortens a deadline. Example: an entry at 12:05 with now plus TTL at 12:03
            // stays 12:05. Only the dictionary changes, so Persist is not set.
            _context.WaiterDeadlines[ownerId] = _context.WaiterDeadlines.TryGetValue(ownerId, out var existing) && existing > deadline
                ? existing
                : deadline;
        }

        public ResourceLockOutcomeState? FindOutcome(string ownerId)
            => State.Outcomes.Find(outcome => outcome.OwnerId == ownerId);

        public void RemoveOutcome(string ownerId)
        {
            // Only a real removal sets Persist; removing nothing leaves the flag alone.
            if (State.Outcomes.RemoveAll(outcome => outcome.OwnerId == ownerId) > 0)
            {
                Persist = true;
            }
        }

        public void RecordOutcome(string ownerId, ResourceLockOutcomeReason reason, DateTime at, long? epoch, string? byOwnerId = null, string? note = null)
        {
            // Keeps at most one ending per owner; the newest replaces the old.
            State.Outcomes.RemoveAll(outcome => outcome.OwnerId == ownerId);
            State.Outcomes.Add(new ResourceLockOutcomeState
            {
                OwnerId = ownerId,
                Reason = reason,
                At = at,
                Epoch = epoch,
                ByOwnerId = byOwnerId,
                Note = note
            });
            // Sorted by time so the oldest endings come first and are trimmed first.
            State.Outcomes.Sort((left, right) => left.At.CompareTo(right.At));
            // A negative retention count acts as zero and empties the list. Example: count 2 with
            // endings at 12:01 and 12:02 and a new one dated 12:00 sorts to 12:00, 12:01, 12:02,
            // so excess 1 drops the entry just recorded.
            int excess = State.Outcomes.Count - Math.Max(0, _options.OutcomeRetentionCount);
            if (excess > 0)
            {
                State.Outcomes.RemoveRange(0, excess);
            }

            Persist = true;
        }

        private void PruneOutcomes()
            => State.Outcomes.RemoveAll(outcome => outcome.At + _options.OutcomeRetention <= _now);

        public ResourceLockStatusResult Refuse(string ownerId, string errorCode, string message)
        {
            // An invalid owner ID gets only the lock-wide description, never a per-owner lookup.
            var refused = ResourceLockIdentity.IsValidOwnerId(ownerId) ? Describe(ownerId) : DescribeLock(ownerId);
            refused.ErrorCode = errorCode;
            refused.ErrorMessage = message;
            return refused;
        }

        /// <summary>
        /// The refusal for an owner that does not hold: the remembered ending of
        /// its place (requisition first, it carries the intervener's name) and,
        /// when the caller sent an epoch that is not the current one, the epoch
        /// mismatch that says so clearly.
        /// </summary>
        public ResourceLockStatusResult RefuseNonHolder(string ownerId, long? epoch, string action)
        {
            var remembered = FindOutcome(ownerId);
            // A requisition is reported first because its message names who took the lock and why.
            if (remembered is { Reason: ResourceLockOutcomeReason.Requisitioned })
            {
                return Refuse(ownerId, "PCode.Lock.Requisitioned",
                    $"Lock '{_context.LockId}' was requisitioned by '{remembered.ByOwnerId}' at {remembered.At:O}: {remembered.Note}. Stop using the resource now.");
            }

            // Compares with the lock's current epoch, which may belong to another holder or, with
            // no holder, to the last grant.
            if (epoch is { } requestEpoch && requestEpoch != State.Epoch)
            {
                return Refuse(ownerId, "PCode.Lock.EpochMismatch",
                    $"Epoch {requestEpoch} is not the current grant of lock '{_context.LockId}' (epoch {State.Epoch}); the {action} is refused.");
            }

            // A plain release adds nothing to the message; expiries name their reason and instant.
            string ending = remembered is { Reason: not ResourceLockOutcomeReason.Released }
                ? $" Its place ended: {remembered.Reason} at {remembered.At:O}."
                : string.Empty;
            return Refuse(ownerId, "PCode.Lock.NotHolder", $"Owner '{ownerId}' does not hold lock '{_context.LockId}'; the {action} is refused.{ending}");
        }

        private ResourceLockStatusResult DescribeLock(string? ownerId)
            => new()
            {
                LockId = _context.LockId,
                OwnerId = ownerId ?? string.Empty,
                Status = ResourceLockOwnerStatus.None,
                CurrentEpoch = State.Epoch,
                QueueLength = State.Waiters.Count,
                Holder = ToHolderView(State.Holder),
                SuggestedPollInterval = _options.SuggestedPollInterval,
                SuggestedHeartbeatInterval = _options.SuggestedHeartbeatInterval,
                ServerTime = _now
            };

        public ResourceLockStatusResult Describe(string ownerId)
        {
            var result = DescribeLock(ownerId);
            if (State.Holder is { } holder && holder.OwnerId == ownerId)
            {
                TimeSpan heartbeat = EffectiveHeartbeat(holder.LeaseSeconds);
                result.Status = ResourceLockOwnerStatus.Holding;
                result.Epoch = holder.Epoch;
                result.LeaseExpiresAt = holder.LeaseExpiresAt;
                result.MaxHoldExpiresAt = holder.MaxHoldExpiresAt;
                result.LeaseSeconds = holder.LeaseSeconds;
                result.ClaimPending = !holder.Claimed;
                result.SuggestedHeartbeatInterval = heartbeat;
                DateTime latest = Min(holder.LeaseExpiresAt, holder.MaxHoldExpiresAt);
                result.CheckInLatestAt = latest;
                // An unclaimed holder is told to check in now, since its claim window is short; a
                // claimed one may wait one heartbeat, never past its latest check-in.
                result.CheckInEarliestAt = holder.Claimed ? Min(_now + heartbeat, latest) : _now;
                return result;
            }

            int index = State.Waiters.FindIndex(waiter => waiter.OwnerId == ownerId);
            if (index >= 0)
            {
                int position = index + 1;
                // Falls back to now plus WaiterTtl when no deadline is stored, as ApplyDeadlines
                // would assign.
                DateTime queueDeadline = _context.WaiterDeadlines.TryGetValue(ownerId, out var deadline)
                    ? deadline
                    : _now + _options.WaiterTtl;
                result.Status = ResourceLockOwnerStatus.Queued;
                result.Position = position;
                result.CheckInLatestAt = queueDeadline;
                result.CheckInEarliestAt = Min(_now + _options.SuggestedPollInterval, queueDeadline);
                // The turn can come at once, for instance when the holder releases.
                result.TurnEarliestAt = _now;
                DateTime holderLatest = State.Holder?.MaxHoldExpiresAt ?? _now;
                // The latest turn assumes each holder ahead uses the full hold. Example: holder
                // cap 12:30, MaxHold 10 minutes, position 3 gives 12:50; with no holder the count
                // starts from now.
                result.TurnLatestAt = holderLatest + TimeSpan.FromTicks(_options.MaxHold.Ticks * (position - 1));
                return result;
            }

            var remembered = FindOutcome(ownerId);
            // The age check repeats the pruning rule, so this read-only path does not report an
            // ending that Finish would already drop.
            if (remembered != null && remembered.At + _options.OutcomeRetention > _now)
            {
                result.LossReason = remembered.Reason;
                result.LostAt = remembered.At;
                switch (remembered.Reason)
                {
                    case ResourceLockOutcomeReason.Requisitioned:
                        result.Status = ResourceLockOwnerStatus.Requisitioned;
                        result.RequisitionedByOwnerId = remembered.ByOwnerId;
                        result.RequisitionReason = remembered.Note;
                        result.RequisitionedAt = remembered.At;
                        break;
                    case ResourceLockOutcomeReason.Released:
                        // A released owner reads as None, but the loss reason and instant are
                        // still filled in above.
                        result.Status = ResourceLockOwnerStatus.None;
                        break;
                    default:
                        result.Status = ResourceLockOwnerStatus.Expired;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// How often the holder should renew: half the agreed lease, never slower
        /// than the suggestion.
        /// </summary>
        private TimeSpan EffectiveHeartbeat(int leaseSeconds)
        {
            // Half the lease in seconds, with at least one second counted. Example: 30 gives 15
            // seconds, 0 gives half a second.
            TimeSpan fromLease = TimeSpan.FromSeconds(Math.Max(1, leaseSeconds) / 2d);
            // The shorter of the two wins. Example: a suggestion of 10 seconds against 15 from the
            // lease gives 10.
            return _options.SuggestedHeartbeatInterval <= fromLease ? _options.SuggestedHeartbeatInterval : fromLease;
        }
    }
}
