/*
 * Records a failed automatic task dispatch on a session, and decides which script key and hero a
 * new task session should use. The failure helper writes the failure into the session metadata
 * through AutoTaskDispatchMetadata.Upsert, stores it, and broadcasts the updated session. The
 * resolver finds the scenario for the resolved script key. It then works through a fixed order of
 * hero sources and returns a CalreroTaskScenarioResolution that names which source won.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Web.Controllers;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Gives back the caller's result with updated metadata. If the repository has no session for
    /// the id, the failure is merged only into the returned copy: nothing is stored or broadcast.
    /// </summary>
    private async Task<SessionCreationResult> MarkCalreroTaskDispatchFailedAsync(
        SessionCreationResult createdSession,
        string promptId,
        string? projectId,
        string? projectName,
        string? projectPath,
        string? repositoryPath,
        string? workingDirectory,
        string error)
    {
        var session = await _sessionRepository.FindAsync(createdSession.SessionId);
        if (session == null)
        {
            return createdSession with
            {
                Metadata = AutoTaskDispatchMetadata.Upsert(
                    createdSession.Metadata,
                    "failed",
                    promptId,
                    projectId,
                    projectName,
                    projectPath,
                    repositoryPath,
                    workingDirectory,
                    error)
            };
        }

        session.Metadata = AutoTaskDispatchMetadata.Upsert(
            session.Metadata,
            "failed",
            promptId,
            projectId,
            projectName,
            projectPath,
            repositoryPath,
            workingDirectory,
            error);
        // The update is stored before the broadcast, so the response built next reflects the
        // failed state.
        await _sessionRepository.UpdateAsync(session);

        // A broadcast error is logged and swallowed. The failure has already been stored, so the
        // method still returns normally.
        try
        {
            var sessionResponse = await _sessionAppService.BuildSessionResponseDtoAsync(session);
            await _messageService.SendSessionUpdatedAsync(session.Id, sessionResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to broadcast CalreroTask dispatch failure for session {SessionId}",
                session.Id.Value);
        }

        // The stored metadata replaces the caller's copy, so the caller sees exactly what was
        // persisted.
        return createdSession with
        {
            Metadata = session.Metadata
        };
    }

    /// <summary>
    /// Hero sources are checked in this order: a rejected manual override, an accepted manual
    /// override, a scenario member matching the requested id, the picker, and finally
    /// "no-executable-hero". The script key is resolved in every case.
    /// </summary>
    private async Task<CalreroTaskScenarioResolution> ResolveCalreroTaskScenarioAsync(
        CreateCalreroTaskSessionRequest request,
        CalreroTaskHeroSelectionMode heroSelectionMode)
    {
        // The returned scenarios are discarded; the call is only awaited before the grain is
        // queried.
        await _heroAppService.GetScenariosAsync();

        var heroScenarioGrain = _grainFactory.GetHeroScenarioConfigurationGrain();
        var resolvedScriptKey = HeroScenarioCatalog.ResolveCalreroTaskScriptKey(
            request.PromptId,
            request.ScriptKey);
        var scenario = await heroScenarioGrain.GetScenarioAsync(resolvedScriptKey);

        var manualHeroOverride = await ResolveCalreroTaskManualHeroOverrideAsync(request.HeroId);
        // An override error wins over every other source. The result echoes the trimmed requested
        // id but carries no executor or hero name.
        if (!string.IsNullOrWhiteSpace(manualHeroOverride.Error))
        {
            return new CalreroTaskScenarioResolution(
                resolvedScriptKey,
                null,
                "manual-hero-rejected",
                request.HeroId?.Trim(),
                null,
                manualHeroOverride.Error);
        }

        if (!string.IsNullOrWhiteSpace(manualHeroOverride.HeroId))
        {
            return new CalreroTaskScenarioResolution(
                resolvedScriptKey,
                manualHeroOverride.ExecutorType,
                "manual-hero",
                manualHeroOverride.HeroId,
                manualHeroOverride.HeroName);
        }

        // The match ignores case. If the scenario is null, this yields null and resolution falls
        // through to the picker.
        var requestedHero = scenario?.Members.FirstOrDefault(member =>
            string.Equals(member.HeroId, request.HeroId, StringComparison.OrdinalIgnoreCase));
        if (requestedHero is not null)
        {
            return new CalreroTaskScenarioResolution(
                resolvedScriptKey,
                requestedHero.ExecutorType,
                "requested-scenario-hero",
                requestedHero.HeroId,
                requestedHero.Name);
        }

        // Picking runs only when no manual override applied and the requested id matched no
        // scenario member; the special emergency team is passed as a delegate, so the grain is
        // queried only if the picker calls it.
        var picked = await CalreroTaskScenarioHeroPicker.PickAsync(
            scenario?.Members,
            async () => (await heroScenarioGrain.GetSpecialEmergencyTeamAsync()).Members,
            heroSelectionMode);

        if (picked is not null)
        {
            return new CalreroTaskScenarioResolution(
                resolvedScriptKey,
                picked.ExecutorType,
                picked.SelectionSource,
                picked.HeroId,
                picked.HeroName);
        }

        // Reached only when the picker returns null. The script key is still reported, but no
        // executor or hero is set.
        return new CalreroTaskScenarioResolution(
            resolvedScriptKey,
            null,
            "no-executable-hero",
            null,
            null);
    }
}
