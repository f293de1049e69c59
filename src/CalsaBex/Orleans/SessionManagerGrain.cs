/*
 * Hands out sequential per-project session codes and creates regular, chat and imported proposal
 * sessions, and it also keeps a time-limited concurrency overclock window for the project. The
 * next code lives in Orleans persistent state. The first use in each activation reconciles it with
 * a database baseline by taking the larger of the two. After that, allocation only advances the
 * value in memory. A five-second grain timer and the deactivation hook write it out whenever it
 * differs from the last checkpointed value. Each create runs in this order: telemetry wrapper,
 * code allocation, persistence with retries on concurrency conflicts, route cache update, session
 * grain initialization, then best-effort history events. All database work goes through a scoped
 * SessionManagerGrainDbService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.State;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Telemetry;

namespace CalsaBex.Orleans;

/// <summary>
/// The grain key is expected to be the project GUID as a string. A key that is not a non-empty GUID
/// disables eager initialization, and the create paths then initialize from the ProjectId carried
/// by the command.
/// </summary>
internal sealed class SessionManagerGrain : Grain, ISessionManagerGrain, IResettableGrain
{
    private readonly ILogger<SessionManagerGrain> _logger;
    private readonly IRootServiceProvider _rootServiceProvider;
    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<SessionConcurrencyOptions> _sessionConcurrencyOptions;
    private readonly IPersistentState<SessionManagerState> _state;
    /// <summary>
    /// Error code of the BusinessException thrown once persistence conflicts use up the retry
    /// budget.
    /// </summary>
    private const string SessionManagerCreateConcurrencyConflictCode = "CalsaBex.SessionManager.CreateConcurrencyConflict";
    /// <summary>
    /// Serves as both the due time and the period, so the first checkpoint attempt happens five
    /// seconds after activation.
    /// </summary>
    private static readonly TimeSpan CheckpointInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Disposed at the start of deactivation so no timer flush starts during the final flush.
    /// </summary>
    private IGrainTimer? _checkpointTimer;
    /// <summary>
    /// In-flight initialization shared by concurrent callers so the database baseline is read once.
    /// It is cleared when the run finishes or fails, so a failed initialization can be tried again.
    /// </summary>
    private Task<SessionManagerInitializationSnapshot>? _initializationTask;
    /// <summary>
    /// Set for the duration of a checkpoint write, so a flush requested meanwhile returns without
    /// writing.
    /// </summary>
    private bool _checkpointInProgress;
    /// <summary>
    /// Set only by ResetStateAsync, so deactivation does not write the cleared state back.
    /// </summary>
    private bool _suppressCheckpointFlush;
    /// <summary>
    /// Kept per activation because the persisted IsInitialized flag survives reactivation, but the
    /// database baseline still has to be read once in every activation.
    /// </summary>
    private bool _initializedThisActivation;

    public SessionManagerGrain(
        ILogger<SessionManagerGrain> logger,
        IRootServiceProvider rootServiceProvider,
        IGrainFactory grainFactory,
        IOptions<SessionConcurrencyOptions> sessionConcurrencyOptions,
        [PersistentState("session-manager", "Default")] IPersistentState<SessionManagerState> state)
    {
        _logger = logger;
        _rootServiceProvider = rootServiceProvider;
        _grainFactory = grainFactory;
        _sessionConcurrencyOptions = sessionConcurrencyOptions;
        _state = state;
    }

    /// <summary>
    /// Replaces a null state with a fresh instance and stores it back into _state.State, so later
    /// WriteStateAsync calls persist that same object.
    /// </summary>
    internal SessionManagerState PersistentState => _state.State ??= new SessionManagerState();

    /// <summary>
    /// True when codes were allocated since the last successful checkpoint. For example,
    /// NextSessionCode 12 with LastCheckpointedNextSessionCode 10 is pending.
    /// </summary>
    internal bool HasPendingCheckpoint => PersistentState.NextSessionCode != PersistentState.LastCheckpointedNextSessionCode;

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // Registered before initialization. Ticks that arrive before IsInitialized is set return
        // early inside FlushCheckpointAsync.
        _checkpointTimer = this.RegisterGrainTimer(
            OnCheckpointTimerAsync,
            CheckpointInterval,
            CheckpointInterval);

        await base.OnActivateAsync(cancellationToken);

        // Eager initialization applies only to GUID keys; other activations wait for a create call
        // to supply the project.
        var projectId = TryGetProjectIdFromKey();
        if (projectId is not null)
        {
            await EnsureInitializedAsync(projectId.Value);
        }
    }

    public override async Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Stopping the timer first means the final flush below cannot overlap a timer-driven one.
        _checkpointTimer?.Dispose();

        try
        {
            if (!_suppressCheckpointFlush)
            {
                // If this write fails, the next activation starts from the last written value or
                // the database baseline, whichever is larger.
                await FlushCheckpointAsync();
            }
        }
        catch (Exception exception)
        {
            // The exception is swallowed so deactivation still reaches the base implementation.
            _logger.LogWarning(exception, "Session manager checkpoint flush failed during grain deactivation");
        }

        await base.OnDeactivateAsync(reason, cancellationToken);
    }

    public Task<SessionCreationResult> CreateSessionAsync(SessionCreateCommand command)
    {
        // The persisted result is already the SessionCreationResult, so the projection returns it
        // unchanged.
        return ExecuteCreateAsync(
            command.ProjectId,
            command.Type,
            allocatedCode => RunScopedDbServiceAsync(dbService => dbService.CreateSessionAsync(command, allocatedCode)),
            createdSession => createdSession);
    }

    public async Task<ChatSessionCreateResult> CreateChatSessionAsync(ChatSessionCreateCommand command)
    {
        // The system default hero is looked up only when the command has no hero. It stays null if
        // no default exists. The lookup happens before any code is allocated.
        var fallbackHeroId = string.IsNullOrWhiteSpace(command.HeroId)
            ? (await _grainFactory.GetHeroScenarioConfigurationGrain().GetSystemDefaultHeroAsync())?.HeroId
            : null;

        // The projection picks the inner Session so the route cache, logging and history steps see
        // the same shape as regular creates.
        return await ExecuteCreateAsync(
            command.ProjectId,
            SessionType.Chat,
            allocatedCode => RunScopedDbServiceAsync(dbService => dbService.CreateChatSessionAsync(command, allocatedCode, fallbackHeroId)),
            createdSession => createdSession.Session);
    }

    /// <summary>
    /// Items are imported one after another, so codes are assigned in item order.
    /// </summary>
    public async Task<ProposalImportResult> ImportProposalSessionsAsync(ProposalImportCommand command)
    {
        // A null command throws before any code is allocated.
        ArgumentNullException.ThrowIfNull(command);

        var entries = new List<ProposalImportEntryResult>(command.Items.Count);
        // Failures inside each item's creation step become Failed entries rather than exceptions.
        // Errors from the link check or the allocation still end the whole import.
        foreach (var item in command.Items)
        {
            entries.Add(await ImportProposalSessionAsync(command.ProjectId, item));
        }

        return new ProposalImportResult { Entries = entries };
    }

    private async Task<ProposalImportEntryResult> ImportProposalSessionAsync(ProjectId projectId, ProposalImportItem item)
    {
        // Checking the name first avoids using up a code on a proposal that is already linked.
        var alreadyLinked = await RunScopedDbServiceAsync(dbService => dbService.IsProposalNameLinkedAsync(projectId, item.ProposalName));
        if (alreadyLinked)
        {
            return AlreadyLinkedEntry(item.ProposalName);
        }

        // The code is taken outside the try. An item that fails later leaves that code unused,
        // because NextSessionCode is not rolled back.
        var allocation = await AllocateNextSessionCodeAsync(projectId, SessionType.Proposal);
        try
        {
            var created = await RunScopedDbServiceAsync(dbService => dbService.CreateImportedProposalSessionAsync(projectId, item, allocation.AllocatedCode));
            // The route is cached right after the row is saved, before the session grain is
            // initialized.
            SessionRouteCache.Remember(created.SessionId, created.Type);

            // Unlike ExecuteCreateAsync, an initialization failure here does not fail the item:
            // the row already exists, so the entry still reports Imported.
            try
            {
                await _grainFactory.GetSessionGrain(created.SessionId).InitializeAsync();
            }
            catch (Exception exception)
            {
                _logger.LogWarning(
                    exception,
                    "Imported proposal session {SessionId} was saved, but its session grain did not initialize",
                    created.SessionId.Value);
            }

            _logger.LogInformation(
                "Imported proposal {ProposalName} as session {SessionId} with code #{SessionCode} for project {ProjectId}",
                item.ProposalName,
                created.SessionId.Value,
                created.Code,
                projectId);

            return new ProposalImportEntryResult
            {
                ProposalName = item.ProposalName,
                Status = ProposalImportEntryStatus.Imported,
                Session = created
            };
        }
        catch (Exception exception) when (IsUniqueConstraintViolation(exception))
        {
            // Another import can insert the same name between the check above and this insert. The
            // unique index then rejects the row, and the item is reported the same way as a
            // pre-linked one.
            _logger.LogInformation(
                "Proposal import of {ProposalName} for project {ProjectId} hit the unique name index; reporting it as already linked",
                item.ProposalName,
                projectId);
            return AlreadyLinkedEntry(item.ProposalName);
        }
        catch (Exception exception)
        {
            // Any other failure yields a Failed entry with a generic message. The exception
            // details go only to the log.
            _logger.LogError(
                exception,
                "Proposal import of {ProposalName} for project {ProjectId} failed",
                item.ProposalName,
                projectId);
            return new ProposalImportEntryResult
            {
                ProposalName = item.ProposalName,
                Status = ProposalImportEntryStatus.Failed,
                Message = "The session could not be created. Try the import again."
            };
        }
    }

    /// <summary>
    /// Shared by the pre-check path and the unique-index path so both report identical status and
    /// message.
    /// </summary>
    private static ProposalImportEntryResult AlreadyLinkedEntry(string proposalName)
    {
        return new ProposalImportEntryResult
        {
            ProposalName = proposalName,
            Status = ProposalImportEntryStatus.AlreadyLinked,
            Message = "A session in this project already uses this proposal name."
        };
    }

    /// <summary>
    /// Matches on message text, case-insensitively, anywhere in the inner-exception chain.
    /// Providers whose message lacks this phrase are not recognized and fall through to the Failed
    /// path.
    /// </summary>
    private static bool IsUniqueConstraintViolation(Exception exception)
    {
        // The loop ends when InnerException is null.
        for (var current = exception; current is not null; current = current.InnerException!)
        {
            if (current.Message.Contains("UNIQUE constraint failed", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the database preparation inside the same telemetry wrapper as creates. No session code
    /// is allocated on this path.
    /// </summary>
    public async Task<CalreroTaskContextResult> PrepareCalreroTaskContextAsync(CalreroTaskContextCommand command)
    {
        _logger.LogInformation(
            "Preparing CalreroTask context through SessionManagerGrain for project {ProjectId}",
            command.ProjectId);

        var telemetryContext = new AgentTelemetryContext(
            "session-manager",
            "prepare-hagitask-context",
            command.ProjectId.Value.ToString(),
            null);

        return await RunWithAgentTelemetryAsync(
            telemetryContext,
            () => RunScopedDbServiceAsync(dbService => dbService.PrepareCalreroTaskContextAsync(command)));
    }

    /// <summary>
    /// Reading the state also clears an expired window or out-of-range values and persists that
    /// change.
    /// </summary>
    public Task<ConcurrencyOverclockStateDto> GetConcurrencyOverclockStateAsync()
    {
        return GetNormalizedOverclockStateAsync(persistChanges: true);
    }

    public async Task<ConcurrencyOverclockTriggerResultDto> TryActivateConcurrencyOverclockAsync(
        ConcurrencyOverclockActivationCommandDto command)
    {
        ArgumentNullException.ThrowIfNull(command);

        // Normalizing first means an expired window no longer counts as active when the reason is
        // chosen.
        var stateSnapshot = await GetNormalizedOverclockStateAsync(persistChanges: true);
        // A non-null reason means the request is declined. The snapshot is returned unchanged and
        // nothing is written.
        var disabledReasonCode = ResolveOverclockDisabledReasonCode(stateSnapshot, command);
        if (disabledReasonCode is not null)
        {
            return new ConcurrencyOverclockTriggerResultDto
            {
                Activated = false,
                ReasonCode = disabledReasonCode,
                State = stateSnapshot
            };
        }

        var now = DateTime.UtcNow;
        // Turns a stored boost of 0 or less into the default, so the persisted record and the
        // returned DTO agree.
        PersistentState.OverclockBoostAmount = NormalizeOverclockBoostAmount(PersistentState.OverclockBoostAmount);
        // A negative count is clamped before incrementing, so -4 becomes 1 and 2 becomes 3.
        PersistentState.OverclockTotalCount = Math.Max(0, PersistentState.OverclockTotalCount) + 1;
        // The cooldown is computed from this timestamp in BuildOverclockState, so the active
        // window and the cooldown start at the same instant.
        PersistentState.LastOverclockActivatedAtUtc = now;
        PersistentState.OverclockActiveUntilUtc = now.Add(ConcurrencyOverclockConstants.ActiveDuration);
        // Written at once rather than through the checkpoint timer, because the checkpoint only
        // writes when the session code changes.
        await _state.WriteStateAsync();

        // Uses the same now value, so IsActive is true as long as ActiveDuration is positive.
        return new ConcurrencyOverclockTriggerResultDto
        {
            Activated = true,
            State = BuildOverclockState(now)
        };
    }

    /// <summary>
    /// Does nothing for non-GUID keys; otherwise it brings the activation to the initialized state.
    /// </summary>
    public async Task EnsureActivatedAsync()
    {
        var projectId = TryGetProjectIdFromKey();
        if (projectId is null)
        {
            return;
        }

        await EnsureInitializedAsync(projectId.Value);
    }

    /// <summary>
    /// Fast path once this activation has initialized. It reports 0 ms elapsed because no database
    /// read happens.
    /// </summary>
    internal Task<SessionManagerInitializationSnapshot> EnsureInitializedAsync(ProjectId projectId)
    {
        // Forces a null state to be replaced before the flags are read.
        _ = PersistentState;
        if (_initializedThisActivation && PersistentState.IsInitialized)
        {
            var persistedNextSessionCode = NormalizeNextSessionCode(PersistentState.NextSessionCode);
            return Task.FromResult(new SessionManagerInitializationSnapshot(
                persistedNextSessionCode,
                NormalizeAllocationSource(PersistentState.LastAllocationSource),
                0));
        }

        // Concurrent callers get the same running task. After it completes, the fast path above
        // takes over.
        return _initializationTask ??= InitializeWithResetAsync(projectId);
    }

    internal async Task FlushCheckpointAsync()
    {
        // Skips the write when another flush is running, before initialization, or when nothing
        // was allocated since the last checkpoint.
        if (_checkpointInProgress || !PersistentState.IsInitialized || !HasPendingCheckpoint)
        {
            return;
        }

        _checkpointInProgress = true;
        var checkpointStopwatch = Stopwatch.StartNew();
        var projectId = TryGetProjectIdFromKey();
        // The previous checkpoint values are kept so they can be restored if the write fails.
        var previousCheckpointCode = PersistentState.LastCheckpointedNextSessionCode;
        var previousCheckpointAtUtc = PersistentState.LastCheckpointedAtUtc;
        // The value is captured before the await. If NextSessionCode moves on during the write,
        // HasPendingCheckpoint stays true and a later flush writes it.
        var checkpointedNextSessionCode = PersistentState.NextSessionCode;
        var checkpointedAtUtc = DateTime.UtcNow;
        // The checkpoint markers are set before writing so they are persisted in the same write as
        // the code.
        PersistentState.LastCheckpointedNextSessionCode = checkpointedNextSessionCode;
        PersistentState.LastCheckpointedAtUtc = checkpointedAtUtc;

        try
        {
            await _state.WriteStateAsync();
            _logger.LogInformation(
                "SessionManagerGrain checkpoint persisted for project {ProjectId}. NextSessionCode={NextSessionCode} CheckpointElapsedMs={CheckpointElapsedMs}",
                projectId,
                checkpointedNextSessionCode,
                checkpointStopwatch.ElapsedMilliseconds);
        }
        catch (Exception exception)
        {
            // Restoring the markers keeps HasPendingCheckpoint true, so the next timer tick
            // retries.
            PersistentState.LastCheckpointedNextSessionCode = previousCheckpointCode;
            PersistentState.LastCheckpointedAtUtc = previousCheckpointAtUtc;
            _logger.LogWarning(
                exception,
                "SessionManagerGrain checkpoint failed for project {ProjectId}. NextSessionCode={NextSessionCode} CheckpointElapsedMs={CheckpointElapsedMs}",
                projectId,
                checkpointedNextSessionCode,
                checkpointStopwatch.ElapsedMilliseconds);
            // Rethrown to the timer or to deactivation; deactivation logs it and continues.
            throw;
        }
        finally
        {
            _checkpointInProgress = false;
        }
    }

    /// <summary>
    /// Common create pipeline. persistAsync saves the session under the allocated code, and
    /// getPersistedSession extracts the SessionCreationResult used by the later steps.
    /// </summary>
    private async Task<TResult> ExecuteCreateAsync<TResult>(
        ProjectId projectId,
        SessionType requestedSessionType,
        Func<SessionCode, Task<TResult>> persistAsync,
        Func<TResult, SessionCreationResult> getPersistedSession)
    {
        // The operation name embeds the enum name, for example create-Chat for chat sessions.
        var telemetryContext = new AgentTelemetryContext(
            "session-manager",
            $"create-{requestedSessionType}",
            projectId.Value.ToString(),
            null);

        return await RunWithAgentTelemetryAsync(telemetryContext, async () =>
        {
            var totalStopwatch = Stopwatch.StartNew();
            var allocation = await AllocateNextSessionCodeAsync(projectId, requestedSessionType);
            // Every retry reuses the same allocated code; no new code is taken per attempt.
            var persistenceResult = await PersistWithRetryAsync(projectId, requestedSessionType, allocation.AllocatedCode, persistAsync);
            var createdSession = getPersistedSession(persistenceResult.Value);

            SessionRouteCache.Remember(createdSession.SessionId, createdSession.Type);

            var activationStopwatch = Stopwatch.StartNew();
            // A failure here propagates to the caller even though the session row was already
            // saved.
            await _grainFactory.GetSessionGrain(createdSession.SessionId).InitializeAsync();
            activationStopwatch.Stop();
            totalStopwatch.Stop();

            _logger.LogInformation(
                "SessionManagerGrain create completed for project {ProjectId}. SessionId={SessionId} SessionCode={SessionCode} SessionType={SessionType} AllocationSource={AllocationSource} RetryCount={RetryCount} InitializationElapsedMs={InitializationElapsedMs} PersistenceElapsedMs={PersistenceElapsedMs} SessionActivationElapsedMs={SessionActivationElapsedMs} TotalElapsedMs={TotalElapsedMs}",
                projectId,
                createdSession.SessionId,
                createdSession.Code,
                createdSession.Type,
                allocation.AllocationSource,
                persistenceResult.RetryCount,
                allocation.InitializationElapsedMs,
                persistenceResult.PersistenceElapsedMs,
                activationStopwatch.ElapsedMilliseconds,
                totalStopwatch.ElapsedMilliseconds);

            // History emission is best effort: failures are logged and the created session is
            // still returned.
            try
            {
                var timelineMetadata = new Dictionary<string, object?>
                {
                    ["sessionCode"] = createdSession.Code,
                    ["sessionTitle"] = createdSession.Title,
                    ["sessionType"] = createdSession.Type.ToString(),
                    ["sessionStatus"] = createdSession.Status.ToString(),
                    ["proposalName"] = createdSession.ProposalName,
                    ["workingDirectory"] = createdSession.WorkingDirectory,
                    ["triggerSource"] = requestedSessionType.ToString()
                };
                // Adds client kind and version only when the session metadata carries both.
                AddCreatedByClientMetadata(timelineMetadata, createdSession.Metadata);

                // The timeline event and the counter increment share one dedupe key built from the
                // session id.
                await _grainFactory.GetHistoricalTimelineGrain().RecordAsync(
                    SystemHistoryFactory.CreateTimelineEvent(
                        entityType: "session",
                        entityId: createdSession.SessionId.Value.ToString(),
                        code: "session.created",
                        dedupeKey: $"session-created:{createdSession.SessionId.Value}",
                        metadata: timelineMetadata,
                        occurredAtUtc: DateTime.UtcNow,
                        projectId: createdSession.ProjectId.Value.ToString("D"),
                        sessionId: createdSession.SessionId.Value.ToString(),
                        source: "session-manager"));

                await _grainFactory.GetGlobalCounterGrain().IncrementAsync(
                    SystemHistoryFactory.CreateCounterMutation(
                        metric: "sessionCreatedCount",
                        delta: 1,
                        dedupeKey: $"session-created:{createdSession.SessionId.Value}",
                        occurredAtUtc: DateTime.UtcNow));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to emit session creation history for session {SessionId}", createdSession.SessionId.Value);
            }

            return persistenceResult.Value;
        });
    }

    /// <summary>
    /// Copies the <c>createdByClient</c> hint identifying the client that created the session
    /// into a history event's metadata, as separate <c>clientKind</c> and <c>clientVersion</c>
    /// values so the history timeline can show which client created a session.
    /// </summary>
    private static void AddCreatedByClientMetadata(
        IDictionary<string, object?> timelineMetadata,
        string? sessionMetadata)
    {
        // Any missing object, missing property or non-string value returns without adding
        // anything. For example, a createdByClient object that has a kind but no version adds
        // nothing.
        if (SessionCreationSupport.ParseMetadataObject(sessionMetadata)["createdByClient"] is not System.Text.Json.Nodes.JsonObject createdByClient
            || !createdByClient.TryGetPropertyValue("kind", out var kindNode)
            || kindNode is not System.Text.Json.Nodes.JsonValue { } kindValue
            || !kindValue.TryGetValue<string>(out var kind)
            || !createdByClient.TryGetPropertyValue("version", out var versionNode)
            || versionNode is not System.Text.Json.Nodes.JsonValue { } versionValue
            || !versionValue.TryGetValue<string>(out var version))
        {
            return;
        }

        timelineMetadata["clientKind"] = kind;
        timelineMetadata["clientVersion"] = version;
    }

    /// <summary>
    /// Initializes if needed, hands out the current next code, and advances the stored value. A
    /// negative stored value is handed out as 0.
    /// </summary>
    private async Task<SessionManagerAllocationResult> AllocateNextSessionCodeAsync(ProjectId projectId, SessionType requestedSessionType)
    {
        var initialization = await EnsureInitializedAsync(projectId);
        var allocatedCode = NormalizeNextSessionCode(PersistentState.NextSessionCode);
        // Advanced only in memory here; the checkpoint timer or deactivation persists it.
        PersistentState.NextSessionCode = SessionCode.Next(allocatedCode).Value;

        _logger.LogInformation(
            "Allocated session code {SessionCode} for project {ProjectId}. SessionType={SessionType} AllocationSource={AllocationSource} InitializationElapsedMs={InitializationElapsedMs}",
            allocatedCode.Value,
            projectId,
            requestedSessionType,
            initialization.AllocationSource,
            initialization.InitializationElapsedMs);

        return new SessionManagerAllocationResult(
            allocatedCode,
            initialization.AllocationSource,
            initialization.InitializationElapsedMs);
    }

    /// <summary>
    /// Retries only recognized concurrency conflicts, waiting a growing backoff between attempts.
    /// Other exceptions escape on the first throw.
    /// </summary>
    private async Task<SessionManagerPersistenceResult<TResult>> PersistWithRetryAsync<TResult>(
        ProjectId projectId,
        SessionType requestedSessionType,
        SessionCode allocatedCode,
        Func<SessionCode, Task<TResult>> persistAsync)
    {
        var policy = ResolveConcurrencyPolicy();
        var persistenceStopwatch = Stopwatch.StartNew();
        var retryCount = 0;
        var attemptCount = 0;
        // Keeps the last conflict so the exhaustion log can include it.
        Exception? conflictException;

        while (true)
        {
            attemptCount++;

            try
            {
                return new SessionManagerPersistenceResult<TResult>(
                    await persistAsync(allocatedCode),
                    retryCount,
                    persistenceStopwatch.ElapsedMilliseconds);
            }
            catch (Exception exception)
            {
                conflictException = exception;
                // The decision carries the next retry count and delay, so this loop does not
                // compute them itself.
                var decision = ResolvePersistenceConflictDecision(exception, policy, retryCount);
                if (!decision.IsRecognized)
                {
                    // Unrecognized failures are rethrown at once, keeping their original stack.
                    throw;
                }

                if (!decision.ShouldRetry)
                {
                    // Leaves the loop when the budget is spent; the exhaustion error is raised
                    // below.
                    break;
                }

                retryCount = decision.RetryCount;
                var backoff = TimeSpan.FromMilliseconds(decision.BackoffDelayMilliseconds);
                _logger.LogWarning(
                    exception,
                    "SessionManagerGrain create persistence conflict for project {ProjectId}. SessionType={SessionType} SessionCode={SessionCode} RetryCount={RetryCount} RetryBudget={RetryBudget} BackoffDelayMs={BackoffDelayMs} PersistenceElapsedMs={PersistenceElapsedMs} DetailedDiagnostics={DetailedDiagnostics}",
                    projectId,
                    requestedSessionType,
                    allocatedCode.Value,
                    retryCount,
                    policy.RetryBudget,
                    backoff.TotalMilliseconds,
                    persistenceStopwatch.ElapsedMilliseconds,
                    policy.EnableDetailedDiagnostics);
                // The pause happens after the warning, so the logged delay is the one about to be
                // waited.
                await Task.Delay(backoff);
            }
        }

        _logger.LogError(
            conflictException,
            "SessionManagerGrain create persistence conflict exhausted retries for project {ProjectId}. SessionType={SessionType} SessionCode={SessionCode} RetryCount={RetryCount} AttemptCount={AttemptCount} RetryBudget={RetryBudget} BaseDelayMs={BaseDelayMs} BackoffMultiplier={BackoffMultiplier} PersistenceElapsedMs={PersistenceElapsedMs}",
            projectId,
            requestedSessionType,
            allocatedCode.Value,
            retryCount,
            attemptCount,
            policy.RetryBudget,
            policy.BaseDelayMilliseconds,
            policy.BackoffMultiplier,
            persistenceStopwatch.ElapsedMilliseconds);

        // The attempt count is the retry budget plus one. For example, a budget of 3 gives 4
        // attempts before this exception.
        throw new BusinessException(
            code: SessionManagerCreateConcurrencyConflictCode,
            message: $"Session creation for project '{projectId.Value}' hit a persistence concurrency conflict after {attemptCount} attempts (retryBudget={policy.RetryBudget}, baseDelayMs={policy.BaseDelayMilliseconds}, backoffMultiplier={policy.BackoffMultiplier:0.##}, elapsedMs={persistenceStopwatch.ElapsedMilliseconds}).");
    }

    /// <summary>
    /// Returns None for unrecognized exceptions, a non-retrying decision once retryCount reaches
    /// the budget, and otherwise the incremented count with its backoff. For example, with budget
    /// 2, counts 0 and 1 retry and count 2 stops.
    /// </summary>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    private static SessionManagerPersistenceConflictDecision ResolvePersistenceConflictDecision(
        Exception exception,
        SessionManagerResolvedConcurrencyPolicy policy,
        int retryCount)
    {
        if (!IsRecognizedPersistenceConcurrencyConflict(exception))
        {
            return SessionManagerPersistenceConflictDecision.None;
        }

        if (retryCount >= policy.RetryBudget)
        {
            return new SessionManagerPersistenceConflictDecision(
                IsRecognized: true,
                ShouldRetry: false,
                RetryCount: retryCount,
                BackoffDelayMilliseconds: 0);
        }

        var nextRetryCount = retryCount + 1;
        return new SessionManagerPersistenceConflictDecision(
            IsRecognized: true,
            ShouldRetry: true,
            RetryCount: nextRetryCount,
            BackoffDelayMilliseconds: ResolveBackoffDelayMilliseconds(policy, nextRetryCount));
    }

    [Obfuscation(Feature = "ultra", Exclude = false)]
    private SessionManagerResolvedConcurrencyPolicy ResolveConcurrencyPolicy()
    {
        // A missing SessionManager section falls back to a default options instance before the
        // limits are resolved.
        var options = _sessionConcurrencyOptions.Value.SessionManager ?? new SessionManagerConcurrencyPolicyOptions();
        return new SessionManagerResolvedConcurrencyPolicy(
            RetryBudget: options.ResolveRetryBudget(),
            BaseDelayMilliseconds: options.ResolveBaseDelayMilliseconds(),
            BackoffMultiplier: options.ResolveBackoffMultiplier(),
            EnableDetailedDiagnostics: options.EnableDetailedDiagnostics);
    }

    [Obfuscation(Feature = "ultra", Exclude = false)]
    private static int ResolveBackoffDelayMilliseconds(SessionManagerResolvedConcurrencyPolicy policy, int retryCount)
    {
        // A base delay of zero or less disables the backoff regardless of the multiplier.
        if (policy.BaseDelayMilliseconds <= 0)
        {
            return 0;
        }

        // Grows linearly after the first retry. With base 100 ms and multiplier 1.5, retry 1 waits
        // 100 ms, retry 2 waits 250 ms and retry 3 waits 400 ms.
        var multiplier = retryCount <= 1
            ? 1d
            : 1d + ((retryCount - 1) * policy.BackoffMultiplier);
        // Rounds halves away from zero, so 150.5 ms becomes 151 ms.
        return (int)Math.Round(policy.BaseDelayMilliseconds * multiplier, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Clears the shared task whether initialization succeeds or throws, so a later call can start
    /// a new one.
    /// </summary>
    private async Task<SessionManagerInitializationSnapshot> InitializeWithResetAsync(ProjectId projectId)
    {
        try
        {
            return await InitializeCoreAsync(projectId);
        }
        finally
        {
            _initializationTask = null;
        }
    }

    private async Task<SessionManagerInitializationSnapshot> InitializeCoreAsync(ProjectId projectId)
    {
        var initializationStopwatch = Stopwatch.StartNew();

        // A negative persisted value counts as 0 when compared with the database.
        var persistedNextSessionCode = NormalizeNextSessionCode(PersistentState.NextSessionCode);
        var databaseNextSessionCode = await RunScopedDbServiceAsync(dbService => dbService.GetNextSessionCodeBaselineAsync(projectId));
        // Taking the larger value keeps codes ahead of both sources. For example, persisted 12 and
        // database 9 give 12, labelled grain-state.
        var effectiveNextSessionCode = SessionCode.From(Math.Max(databaseNextSessionCode.Value, persistedNextSessionCode.Value));
        var allocationSource = ResolveAllocationSource(databaseNextSessionCode, persistedNextSessionCode);

        // These changes stay in memory. They are written with the next checkpoint only if
        // NextSessionCode differs from the last checkpointed value.
        PersistentState.NextSessionCode = effectiveNextSessionCode.Value;
        PersistentState.IsInitialized = true;
        // Set together with IsInitialized, so later calls in this activation take the fast path.
        _initializedThisActivation = true;
        PersistentState.LastInitializedAtUtc = DateTime.UtcNow;
        PersistentState.LastAllocationSource = allocationSource;
        _logger.LogInformation(
            "SessionManagerGrain initialized for project {ProjectId}. DatabaseNextSessionCode={DatabaseNextSessionCode} PersistedNextSessionCode={PersistedNextSessionCode} EffectiveNextSessionCode={EffectiveNextSessionCode} AllocationSource={AllocationSource} InitializationElapsedMs={InitializationElapsedMs}",
            projectId,
            databaseNextSessionCode.Value,
            persistedNextSessionCode.Value,
            effectiveNextSessionCode.Value,
            allocationSource,
            initializationStopwatch.ElapsedMilliseconds);

        return new SessionManagerInitializationSnapshot(
            effectiveNextSessionCode,
            allocationSource,
            initializationStopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Suppresses the flush first so deactivation cannot write the counter back. It then drops any
    /// shared initialization and the in-progress flag before clearing state and requesting
    /// deactivation.
    /// </summary>
    public async Task ResetStateAsync()
    {
        _suppressCheckpointFlush = true;
        _initializationTask = null;
        _checkpointInProgress = false;

        await GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    /// <summary>
    /// The token is not used. Exceptions from the flush propagate to the timer.
    /// </summary>
    private Task OnCheckpointTimerAsync(CancellationToken cancellationToken)
    {
        _ = cancellationToken;
        return FlushCheckpointAsync();
    }

    /// <summary>
    /// Returns null when the key cannot be read or is not a non-empty GUID. Callers treat that as
    /// having no project.
    /// </summary>
    private ProjectId? TryGetProjectIdFromKey()
    {
        string primaryKey;
        try
        {
            primaryKey = this.GetPrimaryKeyString();
        }
        catch (NullReferenceException)
        {
            return null;
        }

        if (!Guid.TryParse(primaryKey, out var projectGuid) || projectGuid == Guid.Empty)
        {
            return null;
        }

        return ProjectId.From(projectGuid);
    }

    /// <summary>
    /// Clamps negative stored values to 0, so -5 becomes code 0.
    /// </summary>
    private static SessionCode NormalizeNextSessionCode(int value)
    {
        return SessionCode.From(Math.Max(0, value));
    }

    /// <summary>
    /// Normalizes at one shared timestamp and writes only when something changed and the caller
    /// asked for it.
    /// </summary>
    private async Task<ConcurrencyOverclockStateDto> GetNormalizedOverclockStateAsync(bool persistChanges)
    {
        var now = DateTime.UtcNow;
        if (NormalizeOverclockState(now) && persistChanges)
        {
            await _state.WriteStateAsync();
        }

        return BuildOverclockState(now);
    }

    /// <summary>
    /// Repairs the boost amount and a negative total, and clears a window that has ended. Returns
    /// true if any field changed.
    /// </summary>
    private bool NormalizeOverclockState(DateTime now)
    {
        var stateChanged = false;

        var boostAmount = NormalizeOverclockBoostAmount(PersistentState.OverclockBoostAmount);
        if (PersistentState.OverclockBoostAmount != boostAmount)
        {
            PersistentState.OverclockBoostAmount = boostAmount;
            stateChanged = true;
        }

        var normalizedTotalCount = Math.Max(0, PersistentState.OverclockTotalCount);
        if (PersistentState.OverclockTotalCount != normalizedTotalCount)
        {
            PersistentState.OverclockTotalCount = normalizedTotalCount;
            stateChanged = true;
        }

        // A window ending exactly at now also counts as expired.
        if (PersistentState.OverclockActiveUntilUtc is { } activeUntilUtc &&
            activeUntilUtc <= now)
        {
            PersistentState.OverclockActiveUntilUtc = null;
            stateChanged = true;
        }

        return stateChanged;
    }

    /// <summary>
    /// Cooldown is not stored. It is derived from the last activation time and shown only while it
    /// lies in the future.
    /// </summary>
    private ConcurrencyOverclockStateDto BuildOverclockState(DateTime now)
    {
        var activeUntilUtc = PersistentState.OverclockActiveUntilUtc;
        // Uses a strict comparison, matching the expiry rule in NormalizeOverclockState.
        var isActive = activeUntilUtc is { } activeUntil && activeUntil > now;
        var lastActivatedAtUtc = PersistentState.LastOverclockActivatedAtUtc;
        var cooldownUntilUtc = lastActivatedAtUtc?.Add(ConcurrencyOverclockConstants.CooldownDuration);
        return new ConcurrencyOverclockStateDto
        {
            TotalCount = Math.Max(0, PersistentState.OverclockTotalCount),
            LastActivatedAtUtc = lastActivatedAtUtc,
            ActiveUntilUtc = isActive ? activeUntilUtc : null,
            CooldownUntilUtc = cooldownUntilUtc is { } value && value > now ? cooldownUntilUtc : null,
            BoostAmount = NormalizeOverclockBoostAmount(PersistentState.OverclockBoostAmount),
            IsActive = isActive
        };
    }

    /// <summary>
    /// Keeps positive values unchanged, so 0 or -2 becomes 3 and 5 stays 5.
    /// </summary>
    private static int NormalizeOverclockBoostAmount(int boostAmount)
    {
        // No DB migration: 旧记录会落成 0，这里临时把它视为默认抬升档位，避免历史数据静默变成 +1 实际等于无效果。
        return boostAmount <= 0
            ? 3
            : boostAmount;
    }

    /// <summary>
    /// The first failing check wins: ineligible, then active, then cooldown, then not-at-limit. A
    /// null result allows activation.
    /// </summary>
    private static string? ResolveOverclockDisabledReasonCode(
        ConcurrencyOverclockStateDto stateSnapshot,
        ConcurrencyOverclockActivationCommandDto command)
    {
        if (!command.IsEligible)
        {
            return "ineligible";
        }

        if (stateSnapshot.IsActive)
        {
            return "active";
        }

        if (stateSnapshot.CooldownUntilUtc.HasValue)
        {
            return "cooldown";
        }

        // With 4 active against a limit of 5 the result is not-at-limit. At 5 of 5 activation is
        // allowed.
        if (command.CurrentActiveCount < command.BaseConcurrentLimit)
        {
            return "not-at-limit";
        }

        return null;
    }

    /// <summary>
    /// Used only on the fast path, where the label comes from state rather than a fresh comparison.
    /// </summary>
    private static string NormalizeAllocationSource(string? allocationSource)
    {
        return string.IsNullOrWhiteSpace(allocationSource) ? "empty" : allocationSource.Trim();
    }

    /// <summary>
    /// Labels which source set the starting code. Database 7 against persisted 7 yields
    /// database-and-grain-state, and both at 0 yield empty.
    /// </summary>
    private static string ResolveAllocationSource(SessionCode databaseNextSessionCode, SessionCode persistedNextSessionCode)
    {
        if (databaseNextSessionCode.Value == 0 && persistedNextSessionCode.Value == 0)
        {
            return "empty";
        }

        if (databaseNextSessionCode.Value > persistedNextSessionCode.Value)
        {
            return "database";
        }

        if (persistedNextSessionCode.Value > databaseNextSessionCode.Value)
        {
            return "grain-state";
        }

        return "database-and-grain-state";
    }

    /// <summary>
    /// Matches by exception type anywhere in the chain, or by message words: concurrency alone, or
    /// modified or conflict together with project or session. Matching is case-insensitive.
    /// </summary>
    private static bool IsRecognizedPersistenceConcurrencyConflict(Exception exception)
    {
        for (var current = exception; current is not null; current = current.InnerException!)
        {
            if (current is AbpDbConcurrencyException or DbUpdateConcurrencyException)
            {
                return true;
            }

            if (current.Message.Contains("concurrency", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if ((current.Message.Contains("modified", StringComparison.OrdinalIgnoreCase) ||
                 current.Message.Contains("conflict", StringComparison.OrdinalIgnoreCase)) &&
                (current.Message.Contains("project", StringComparison.OrdinalIgnoreCase) ||
                 current.Message.Contains("session", StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens a service scope per call to fetch the optional telemetry service. It records start and
    /// a success or failure outcome with elapsed time, then rethrows failures unchanged.
    /// </summary>
    private async Task<TResult> RunWithAgentTelemetryAsync<TResult>(
        AgentTelemetryContext telemetryContext,
        Func<Task<TResult>> action)
    {
        ArgumentNullException.ThrowIfNull(action);

        // The scope lives until the action finishes, because await using disposes it when this
        // method returns.
        await using var scope = _rootServiceProvider.CreateAsyncScope();
        var telemetry = scope.ServiceProvider.GetService<CalsaBexAIAgentTelemetry>();

        using var activity = telemetry?.StartAgentExecutionActivity(telemetryContext);
        telemetry?.RecordAgentStarted(telemetryContext);

        var stopwatch = Stopwatch.StartNew();
        try
        {
            var result = await action();
            stopwatch.Stop();
            telemetry?.RecordAgentOutcome(telemetryContext, stopwatch.Elapsed, "success");
            return result;
        }
        catch (Exception exception)
        {
            stopwatch.Stop();
            telemetry?.RecordAgentOutcome(
                telemetryContext,
                stopwatch.Elapsed,
                "failure",
                CalsaBexTelemetryTagNormalizer.NormalizeErrorType(exception));
            throw;
        }
    }

    /// <summary>
    /// Each call gets its own SessionManagerGrainDbService through RunInUoWAsync, so no database
    /// service is held across grain calls.
    /// </summary>
    private async Task<TResult> RunScopedDbServiceAsync<TResult>(
        Func<SessionManagerGrainDbService, Task<TResult>> action)
    {
        ArgumentNullException.ThrowIfNull(action);

        return await _rootServiceProvider.RunInUoWAsync<SessionManagerGrainDbService, TResult>(action);
    }
}
