/*
 * Runs one proposal-description optimization per call for a session. It reads the session snapshot
 * and the resolved Generate-stage hero selection from the session grain, then builds an execution
 * route and a normalized request by layering fallbacks. Both go to the workflow service, whose
 * callback writes the applied title, description, metadata and proposal name back to the session
 * grain. Around the run it persists a runtime snapshot with status "started" and then "completed",
 * "invalid" or "failed", so state must be initialized before any snapshot is persisted.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using StageHeroSelectionDto = CalsaBex.Models.StageHeroSelectionDto;

namespace CalsaBex.Orleans;

/// <summary>
/// Handles Proposal Description optimization execution for one session without coupling to the generic session team runtime.
/// </summary>
internal sealed class ProposalDescriptionGrain(
    ILogger<ProposalDescriptionGrain> logger,
    IGrainFactory grainFactory,
    ProposalOptimizationBundleWorkflowService workflowService,
    [global::Orleans.Runtime.PersistentState("proposal-description", "Default")]
    IPersistentState<ProposalDescriptionGrainState> state)
    : Grain, IProposalDescriptionGrain
{
    /// <summary>
    /// Used when neither the resolved selection nor the request's scenario settings supply a stage
    /// key, both in the route and in the scenario settings.
    /// </summary>
    private const string DefaultProposalStageKey = "generate";

    /// <summary>
    /// Passes the persisted state and the grain's idle-deactivation callback to the shared reset
    /// helper.
    /// </summary>
    public Task ResetStateAsync()
        => GrainResetHelper.ClearAndDeactivateAsync(state, null, DeactivateOnIdle);

    /// <summary>
    /// Optimizes the active proposal bundle using the shared proposal stage routing contract.
    /// </summary>
    public async Task<ProposalOptimizationBundleResponseDto> OptimizeProposalBundleAsync(
        SessionId sessionId,
        ProposalOptimizationBundleRequestDto request,
        string correlationId,
        string source = "manual")
    {
        // PersistSnapshotAsync dereferences state.State with a null-forgiving operator, so it must
        // be non-null before the first persist below.
        state.State ??= new ProposalDescriptionGrainState();
        var sessionGrain = grainFactory.GetSessionGrain(sessionId);
        var snapshot = await sessionGrain.GetSessionResponseAsync();
        // The requested hero id is only a hint; the result may be null, and every use below falls
        // back to the request values.
        var resolvedProposalStageSelection = await sessionGrain.ResolveProposalStageSelectionAsync(
            ProposalStageExecutorKey.Generate,
            request.ScenarioSettings?.SelectedHeroId);
        // A new id for every call, so each run's route, persisted snapshot and error log share one
        // id.
        var optimizationCessionId = CessionId.New();
        // Precedence is resolved selection, then request settings, then a literal. For example,
        // with no resolved selection and no request StageKey, StageKey becomes "generate" and
        // SelectionSource becomes "session-state-fallback". ScriptKey has no literal fallback and
        // may stay null.
        var executionRoute = new ProposalOptimizationExecutionRouteDto
        {
            CessionId = optimizationCessionId.Value,
            HeroId = resolvedProposalStageSelection?.HeroId,
            HeroName = resolvedProposalStageSelection?.HeroName,
            HeroIcon = resolvedProposalStageSelection?.HeroIcon,
            ExecutorType = resolvedProposalStageSelection?.ExecutorType,
            SelectionSource = resolvedProposalStageSelection?.SelectionSource
                ?? request.ScenarioSettings?.SelectionSource
                ?? "session-state-fallback",
            StageKey = resolvedProposalStageSelection?.StageKey
                ?? request.ScenarioSettings?.StageKey
                ?? DefaultProposalStageKey,
            ScriptKey = resolvedProposalStageSelection?.ScriptKey
                ?? request.ScenarioSettings?.ScriptKey
        };
        // A blank or whitespace title such as "  " is replaced by the session's current title. The
        // project path comes from the session, not the request.
        var normalizedRequest = new ProposalOptimizationBundleRequestDto
        {
            Title = string.IsNullOrWhiteSpace(request.Title) ? snapshot.Title : request.Title,
            Description = request.Description,
            ProjectPath = ResolveProjectPath(snapshot),
            IsDefaultTitle = request.IsDefaultTitle,
            OptimizationDirection = request.OptimizationDirection,
            OriginalChiefComplaint = request.OriginalChiefComplaint,
            ScenarioSettings = BuildScenarioSettings(request.ScenarioSettings, resolvedProposalStageSelection),
            ProposalContentLanguage = request.ProposalContentLanguage
        };

        // Records "started" before the workflow runs, so the stored snapshot shows an in-progress
        // run before any outcome exists.
        await PersistSnapshotAsync(executionRoute, correlationId, "started", null);

        try
        {
            // Null session metadata is passed as an empty string.
            var response = await workflowService.ExecuteAsync(
                new ProposalOptimizationExecutionRequest(
                    sessionId,
                    snapshot.Metadata ?? string.Empty,
                    correlationId,
                    source,
                    normalizedRequest,
                    executionRoute),
                async appliedState =>
                {
                    // The callback pushes the workflow's applied fields into the session grain, so
                    // session state changes come from the workflow's result and not from the raw
                    // request.
                    await sessionGrain.UpdateSessionAsync(new SessionUpdateCommand
                    {
                        Title = appliedState.Title,
                        Description = appliedState.Description,
                        Metadata = appliedState.Metadata,
                        ProposalName = appliedState.ProposalName
                    });
                });

            // A valid summary is stored as "completed", otherwise as "invalid", along with the
            // codes of any diagnostics.
            await PersistSnapshotAsync(
                executionRoute,
                correlationId,
                response.Summary.IsValid ? "completed" : "invalid",
                response.Summary.Diagnostics.Select(item => item.Code));

            return response;
        }
        catch (Exception ex)
        {
            // Any exception from the workflow or the session update ends here.
            logger.LogError(
                ex,
                "Proposal description optimization failed for session {SessionId} with cession {CessionId}",
                sessionId,
                optimizationCessionId.Value);

            // The exception's type name becomes the only diagnostic stored with the "failed"
            // status.
            await PersistSnapshotAsync(
                executionRoute,
                correlationId,
                "failed",
                [ex.GetType().Name]);
            // Rethrows the original exception with its stack so the caller still sees the failure
            // after it is recorded.
            throw;
        }
    }

    /// <summary>
    /// Replaces LastRuntimeSnapshot on every call, so only the latest status survives, and writes
    /// it to storage at once. Null diagnostics become an empty list, and blank entries are dropped:
    /// ["E1", " "] is stored as ["E1"].
    /// </summary>
    private async Task PersistSnapshotAsync(
        ProposalOptimizationExecutionRouteDto executionRoute,
        string correlationId,
        string status,
        IEnumerable<string>? diagnostics = null)
    {
        // Relies on OptimizeProposalBundleAsync having initialized the state first.
        var persistedState = state.State!;
        persistedState.LastRuntimeSnapshot = new ProposalDescriptionRuntimeSnapshotState
        {
            CorrelationId = correlationId,
            HeroId = executionRoute.HeroId,
            HeroName = executionRoute.HeroName,
            HeroIcon = executionRoute.HeroIcon,
            ExecutorType = executionRoute.ExecutorType,
            SelectionSource = executionRoute.SelectionSource,
            StageKey = executionRoute.StageKey,
            ScriptKey = executionRoute.ScriptKey,
            OptimizationCessionId = executionRoute.CessionId,
            Status = status,
            UpdatedAtUtc = DateTime.UtcNow,
            Diagnostics = diagnostics?.Where(item => !string.IsNullOrWhiteSpace(item)).ToList() ?? []
        };

        await state.WriteStateAsync();
    }

    /// <summary>
    /// Merges the request settings with the resolved selection. The resolved selection wins for
    /// script, hero, stage and selection source, while captain, roster and extension fields come
    /// only from the request.
    /// </summary>
    private static ProposalOptimizationScenarioSettingsDto? BuildScenarioSettings(
        ProposalOptimizationScenarioSettingsDto? requestedSettings,
        StageHeroSelectionDto? resolvedSelection)
    {
        // Null only when both inputs are null; if just one is present, settings are still built.
        if (requestedSettings is null && resolvedSelection is null)
        {
            return null;
        }

        // ExtensionFields is always a new dictionary with case-insensitive keys, copied from the
        // request when present and empty otherwise.
        return new ProposalOptimizationScenarioSettingsDto
        {
            ScriptKey = resolvedSelection?.ScriptKey ?? requestedSettings?.ScriptKey,
            SelectedHeroId = resolvedSelection?.HeroId ?? requestedSettings?.SelectedHeroId,
            CaptainHeroId = requestedSettings?.CaptainHeroId,
            RosterId = requestedSettings?.RosterId,
            ExtensionFields = requestedSettings?.ExtensionFields is not null
                ? new Dictionary<string, string>(
                    requestedSettings.ExtensionFields,
                    StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
            StageKey = resolvedSelection?.StageKey
                ?? requestedSettings?.StageKey
                ?? DefaultProposalStageKey,
            SelectionSource = resolvedSelection?.SelectionSource ?? requestedSettings?.SelectionSource
        };
    }

    /// <summary>
    /// A non-blank working directory takes precedence; otherwise the project path is used, which
    /// may be null.
    /// </summary>
    private static string? ResolveProjectPath(SessionResponseDto snapshot)
        => !string.IsNullOrWhiteSpace(snapshot.WorkingDirectory)
            ? snapshot.WorkingDirectory
            : snapshot.ProjectPath;
}
