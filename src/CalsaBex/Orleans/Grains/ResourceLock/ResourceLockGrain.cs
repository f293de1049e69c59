using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;

namespace CalsaBex.Orleans.Grains.ResourceLock;

/// <summary>
/// One resource lock. The grain is addressed by the lock id and is created on first demand.
///
/// Orleans single-threads a grain's turns, which is what makes the acquire atomic: the transition logic
/// lives in the <see cref="ResourceLockMachine"/> and this class is the I/O shell that loads state,
/// persists the transitions, times the deadlines and logs the events.
/// </summary>
public sealed class ResourceLockGrain : Grain, IResourceLockGrain
{
    /// <summary>
    /// Upper bound on a single timer wait; longer deadlines are reached through repeated rearming.
    /// </summary>
    private static readonly TimeSpan MaxTimerDue = TimeSpan.FromHours(1);

    private readonly IPersistentState<ResourceLockState> _state;
    private readonly IOptions<ResourceLockOptions> _options;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ResourceLockGrain> _logger;

    private ResourceLockMachineContext _context = null!;
    private IGrainTimer? _timer;

    // Whether this lock id is indexed in the ResourceLockDirectoryGrain, the enumeration index over the
    // busy locks. Busy locks are added before their state is written; idle locks are removed after.
    private bool _listedInDirectory;

    public ResourceLockGrain(
        [PersistentState("resource-lock", "Default")] IPersistentState<ResourceLockState> state,
        IOptions<ResourceLockOptions> options,
        TimeProvider timeProvider,
        ILogger<ResourceLockGrain> logger)
    {
        _state = state;
        _options = options;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    private ResourceLockOptions Options => _options.Value;

    private string LockId => _context.LockId;

    /// <inheritdoc />
    public override Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Stored state may be missing or have null collections; these defaults let the machine
        // assume non-null state, waiters and outcomes.
        _state.State ??= new ResourceLockState();
        _state.State.Waiters ??= [];
        _state.State.Outcomes ??= [];
        // The context wraps the same state object that WriteStateAsync saves, so machine mutations
        // are what gets persisted.
        _context = new ResourceLockMachineContext(this.GetPrimaryKeyString(), _state.State);

        // Only busy locks need work on activation; an idle lock has no deadline to rearm and is
        // not assumed to be listed.
        if (_state.State.IsBusy)
        {
            // A busy lock was indexed when it turned busy; apply the restart grace and rearm its deadline.
            _listedInDirectory = true;
            // Grace runs before ArmTimer so deadlines that passed while the grain was inactive are
            // extended first rather than expiring immediately.
            ResourceLockMachine.ApplyRestartGrace(_context, Now(), Options);
            _logger.LogInformation(
                "Resource lock {LockId} activated with holder {HolderOwnerId} and {QueueLength} waiters; restart grace applied.",
                LockId, _state.State.Holder?.OwnerId ?? "(none)", _state.State.Waiters.Count);
            ArmTimer();
        }

        return base.OnActivateAsync(cancellationToken);
    }

    /// <inheritdoc />
    public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        _timer?.Dispose();
        _timer = null;
        return base.OnDeactivateAsync(reason, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ResourceLockStatusResult> AcquireAsync(ResourceLockAcquireRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return RunAsync(now => ResourceLockMachine.Acquire(_context, now, Options, request));
    }

    /// <inheritdoc />
    public Task<ResourceLockStatusResult> GetStatusAsync(string ownerId) =>
        RunAsync(now => ResourceLockMachine.GetStatus(_context, now, Options, ownerId));

    /// <inheritdoc />
    public Task<ResourceLockStatusResult> RenewAsync(ResourceLockRenewRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return RunAsync(now => ResourceLockMachine.Renew(_context, now, Options, request));
    }

    /// <inheritdoc />
    public Task<ResourceLockReleaseResult> ReleaseAsync(ResourceLockReleaseRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return RunAsync(now => ResourceLockMachine.Release(_context, now, Options, request));
    }

    /// <inheritdoc />
    public Task<ResourceLockStatusResult> RequisitionAsync(ResourceLockRequisitionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return RunAsync(now => ResourceLockMachine.Requisition(_context, now, Options, request));
    }

    /// <inheritdoc />
    public async Task<ResourceLockSnapshot> GetSnapshotAsync()
    {
        var snapshot = await RunAsync(now => ResourceLockMachine.Snapshot(_context, now, Options));

        // An idle lock removes any directory entry that was left behind.
        if (!snapshot.IsBusy)
            await RemoveFromDirectoryAsync();

        return snapshot;
    }

    private async Task<T> RunAsync<T>(Func<DateTime, ResourceLockStep<T>> command)
    {
        var step = command(Now());
        LogEvents(step.Events);

        // Read-only steps skip the write but still rearm the timer, because time passing may have
        // moved the next deadline.
        if (step.Persist)
            await PersistAsync();

        ArmTimer();
        return step.Result;
    }

    private async Task PersistAsync()
    {
        // Directory first, then the grain write: a failed add fails the write rather than leaving
        // a busy lock that the directory never indexed.
        var busy = _state.State.IsBusy;
        try
        {
            if (busy && !_listedInDirectory)
            {
                await GrainFactory.GetResourceLockDirectoryGrain().AddAsync(LockId);
                _listedInDirectory = true;
            }

            // The directory add precedes this write, so a busy state is never stored without its
            // id indexed; if the write fails the id stays listed, which the idle path later
            // clears.
            await _state.WriteStateAsync();
        }
        catch
        {
            // Any failure drops the activation so the next call reloads stored state instead of
            // keeping an in-memory transition that never reached storage.
            DeactivateOnIdle();
            throw;
        }

        // A write that leaves the lock idle removes its id from the directory.
        if (!busy && _listedInDirectory)
        {
            await RemoveFromDirectoryAsync();
        }
    }

    /// <summary>
    /// Removes the lock id from the lock directory. Best-effort: a failure is logged and the id
    /// stays marked as listed, so a later idle write or snapshot retries the removal.
    /// </summary>
    private async Task RemoveFromDirectoryAsync()
    {
        try
        {
            await GrainFactory.GetResourceLockDirectoryGrain().RemoveAsync(LockId);
            _listedInDirectory = false;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception,
                "Resource lock {LockId} could not be removed from the lock directory.", LockId);
        }
    }

    private void ArmTimer()
    {
        // Null means nothing is pending; the timer is disposed so KeepAlive stops holding the
        // grain active.
        var deadline = ResourceLockMachine.NextDeadline(_context);
        if (deadline is null)
        {
            _timer?.Dispose();
            _timer = null;
            return;
        }

        // Deadlines in the past fire at once; far ones are capped at one hour, after which Tick
        // runs and the timer is rearmed for the remainder. Example: a deadline five hours out
        // fires after 1h, then again until it is reached.
        var due = deadline.Value - Now();
        if (due < TimeSpan.Zero) due = TimeSpan.Zero;
        else if (due > MaxTimerDue) due = MaxTimerDue;

        // KeepAlive keeps the grain active while a deadline is pending.
        if (_timer is null)
        {
            _timer = this.RegisterGrainTimer(
                OnTimerAsync,
                new GrainTimerCreationOptions(due, Timeout.InfiniteTimeSpan) { KeepAlive = true });
            return;
        }

        // The timer is one-shot (infinite period), so every command rearms it from the machine's
        // current next deadline rather than relying on a repeating period.
        _timer.Change(due, Timeout.InfiniteTimeSpan);
    }

    private async Task OnTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Tick goes through RunAsync like any command, so its transitions are persisted,
            // logged and the next deadline armed in the same turn.
            await RunAsync(now => ResourceLockMachine.Tick(_context, now, Options));
        }
        catch (Exception exception)
        {
            // Errors are swallowed here so a failed evaluation only logs; the timer is not rearmed
            // by this path, and the next command or activation rearms it.
            _logger.LogError(exception, "Resource lock {LockId} timer evaluation failed.", LockId);
        }
    }

    private void LogEvents(IReadOnlyList<ResourceLockEvent> events)
    {
        foreach (var @event in events)
        {
            switch (@event.Kind)
            {
                case ResourceLockEventKind.Lost:
                    _logger.LogInformation("Resource lock {LockId}: owner {OwnerId} lost its place ({Reason}) at {At}.",
                        LockId, @event.OwnerId, @event.Reason, @event.At);
                    break;
                case ResourceLockEventKind.HandedOver:
                    _logger.LogInformation("Resource lock {LockId} handed over to {OwnerId} with epoch {Epoch}; claim window started.",
                        LockId, @event.OwnerId, @event.Epoch);
                    break;
                case ResourceLockEventKind.Requisitioned:
                    // Requisition is logged as an error because it forcibly displaces a holder;
                    // ByOwnerId is null when the lock had no holder.
                    _logger.LogError("Resource lock {LockId} was requisitioned by {RequesterOwnerId}, displacing {DisplacedOwnerId}. Reason: {Reason}",
                        LockId, @event.OwnerId, @event.ByOwnerId ?? "(no holder)", @event.Note);
                    break;
                default:
                    _logger.LogDebug("Resource lock {LockId}: {EventKind} for owner {OwnerId} (epoch {Epoch}).",
                        LockId, @event.Kind, @event.OwnerId, @event.Epoch);
                    break;
            }
        }
    }

    private DateTime Now() => _timeProvider.GetUtcNow().UtcDateTime;
}

/// <summary>A notable transition emitted by the resource lock, for the caller to record and log.</summary>
public sealed record ResourceLockEvent(
    ResourceLockEventKind Kind,
    string OwnerId,
    DateTime At,
    long? Epoch = null,
    ResourceLockOutcomeReason? Reason = null,
    string? ByOwnerId = null,
    string? Note = null);

/// <summary>A state transition plus whether it must be written to storage.</summary>
public sealed record ResourceLockStep<T>(
    T Result,
    bool Persist,
    IReadOnlyList<ResourceLockEvent> Events);
