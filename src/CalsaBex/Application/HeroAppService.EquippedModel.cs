/*
 * Part of the hero application service that picks the model an equipment slot should use. It first
 * matches the normalized requested id against the configured models. For executor types that
 * support managed runtime models, it then checks the id against the agent CLI, resolves a model
 * identity from the request or the configuration, and looks for a model with that identity. Only
 * as a last step does it create a model and look it up again in the returned settings. Callers
 * should keep the settings returned alongside the model, because creating a model produces updated
 * settings.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application
{
    public partial class HeroAppService : ApplicationService, IHeroAppService
    {
        /// <summary>
        /// Resolves the model selected for an equipment slot. Reuses an existing model when possible
        /// and creates a reusable wizard model when the requested model identity is not yet present.
        /// </summary>
        private async Task<(HeroSystemSettingsDto Settings, HeroModelSettingDto Model)> ResolveEquippedModelAsync(
            HeroSystemSettingsDto settings,
            HeroAgentCliSettingDto agentCli,
            AIProviderType executorType,
            string requestedModelEquipmentId,
            string? requestedModel,
            HeroConfigurationDto configuration,
            CancellationToken cancellationToken)
        {
            var normalizedRequestedId = NormalizeRequestedModelId(requestedModelEquipmentId, executorType);
            // The id match ignores case, and if several models share an id, the first one in
            // settings wins.
            var existingModel = settings.Models.FirstOrDefault(model =>
                string.Equals(model.Id, normalizedRequestedId, StringComparison.OrdinalIgnoreCase));

            if (existingModel is not null)
            {
                // When a model matches, the settings come back unchanged and no CLI check or model
                // creation takes place.
                return (settings, existingModel);
            }

            // Executor types without managed runtime support can only use models already in
            // settings, so an id that matches none of them is reported as unknown.
            if (!SupportsManagedRuntimeModel(executorType))
            {
                throw new UserFriendlyException($"Unknown model id '{requestedModelEquipmentId}'.", logLevel: LogLevel.Warning);
            }

            // This check runs before identity resolution, so it applies even when a model identity
            // could be found.
            EnsureCatalogModelCompatibleWithAgentCli(normalizedRequestedId, agentCli);

            var modelIdentity = ResolveRequestedModelIdentity(requestedModel, configuration);
            if (string.IsNullOrWhiteSpace(modelIdentity))
            {
                throw new UserFriendlyException($"Unknown model id '{requestedModelEquipmentId}'.", logLevel: LogLevel.Warning);
            }

            // A model that already has this identity is reused, which avoids creating a second
            // model for the same identity.
            var matchedModel = FindModelByModelIdentity(settings, agentCli, executorType, modelIdentity);
            if (matchedModel is not null)
            {
                return (settings, matchedModel);
            }

            var updatedSettings = await CreateWizardModelAsync(settings, agentCli, modelIdentity, cancellationToken);
            // The new model is found by identity in the updated settings rather than taken from
            // the create call; if it cannot be found there, the user gets a failure message.
            var createdModel = FindModelByModelIdentity(updatedSettings, agentCli, executorType, modelIdentity)
                ?? throw new UserFriendlyException("Failed to create a reusable model for the selected model.", logLevel: LogLevel.Warning);

            return (updatedSettings, createdModel);
        }
    }
}
