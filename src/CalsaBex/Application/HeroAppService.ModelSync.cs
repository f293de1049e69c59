using System.Security.Cryptography;
using System.Text;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Custom model lookups, the wizard model created for a new model identity, and the sync of a
/// changed custom model to the heroes that equip it.
/// </summary>
public partial class HeroAppService : ApplicationService, IHeroAppService
{
    private static ModelCatalogEntryState? TryGetCustomModelEntry(
        ModelCatalogSnapshot? catalog,
        string agentCliId,
        string modelId)
    {
        if (catalog?.EntriesByAgentCliId is null
            || !catalog.EntriesByAgentCliId.TryGetValue(agentCliId, out var entries)
            || entries is null)
        {
            return null;
        }

        return entries.FirstOrDefault(entry => string.Equals(entry.Id, modelId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A hash of what a model hands to the heroes that equip it: its default parameters and field
    /// constraints, keys in ordinal order.
    /// </summary>
    private static string BuildModelFingerprint(HeroModelSettingDto model)
    {
        var builder = new StringBuilder();
        foreach (var parameter in model.DefaultParameters.OrderBy(item => item.Key.ToLowerInvariant(), StringComparer.Ordinal))
        {
            builder.Append(parameter.Key.ToLowerInvariant()).Append('=').Append(parameter.Value).Append('\n');
        }

        foreach (var constraint in model.FieldConstraints.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            builder.Append(constraint.Key).Append(':').Append(constraint.IsRequired).Append(':').Append(constraint.IsReadOnly).Append('\n');
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    private static HeroModelSyncImpactDto CreateEmptyModelSyncImpact(string modelId, string agentCliId) => new()
    {
        ModelId = modelId,
        AgentCliId = agentCliId
    };

    /// <summary>
    /// The token carries the fingerprint the heroes were built from and the fingerprint of the
    /// saved model, joined by <see cref="ModelSyncTokenSeparator"/>.
    /// </summary>
    private async Task<HeroModelSyncImpactDto> BuildModelSyncImpactAsync(
        string modelId,
        string agentCliId,
        HeroModelSettingDto updatedModel,
        string previousFingerprint,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var heroes = await _heroRepository.GetListAsync();
        var candidates = DetectModelSyncCandidates(heroes, agentCliId, modelId, previousFingerprint);
        var syncable = candidates.Where(candidate => candidate.IsSyncable).ToList();
        return new HeroModelSyncImpactDto
        {
            ModelId = modelId,
            AgentCliId = agentCliId,
            AffectedHeroCount = syncable.Count,
            SkippedHeroCount = candidates.Count - syncable.Count,
            SampleHeroNames = syncable.Take(ModelSyncSampleLimit).Select(candidate => candidate.Hero.Name).ToList(),
            SyncToken = $"{previousFingerprint}{ModelSyncTokenSeparator}{BuildModelFingerprint(updatedModel)}"
        };
    }

    private static (string PreviousFingerprint, string ExpectedFingerprint) ParseModelSyncToken(string syncToken)
    {
        var parts = syncToken.Trim().Split(ModelSyncTokenSeparator);
        if (parts.Length != 2 || parts.Any(string.IsNullOrWhiteSpace))
        {
            throw new UserFriendlyException("Model sync token is invalid.", logLevel: LogLevel.Warning);
        }

        return (parts[0], parts[1]);
    }

    /// <summary>
    /// The heroes that equip the model under the AgentCLI. A hero can be synced when it is
    /// editable and its model parameters are still those of the model version it was built from
    /// (the previous fingerprint); a hero whose model parameters were changed by hand is skipped.
    /// </summary>
    private List<ModelSyncCandidate> DetectModelSyncCandidates(
        IEnumerable<Hero> heroes,
        string agentCliId,
        string modelId,
        string previousFingerprint)
    {
        return heroes
            .Where(hero => string.Equals(hero.CliEquipmentId, agentCliId, StringComparison.OrdinalIgnoreCase)
                           && string.Equals(hero.ModelEquipmentId, modelId, StringComparison.OrdinalIgnoreCase))
            .Select(hero =>
            {
                var configuration = DeserializeConfiguration(hero.ConfigurationJson);
                var builtFrom = BuildModelFingerprint(new HeroModelSettingDto
                {
                    DefaultParameters = configuration.Model.Parameters
                        .Where(parameter => parameter.Value is not null)
                        .ToDictionary(parameter => parameter.Key, parameter => parameter.Value!, StringComparer.OrdinalIgnoreCase),
                    FieldConstraints = configuration.Model.FieldConstraints
                });
                var isSyncable = !hero.IsReadOnly
                                 && string.Equals(builtFrom, previousFingerprint, StringComparison.Ordinal);
                return new ModelSyncCandidate(hero, configuration, isSyncable);
            })
            .ToList();
    }

    /// <summary>
    /// Rejects a requested model id that the system catalog binds to another AgentCLI.
    /// </summary>
    private void EnsureCatalogModelCompatibleWithAgentCli(string modelId, HeroAgentCliSettingDto agentCli)
    {
        var catalogItem = _modelCatalogProvider.GetSnapshot().Items
            .FirstOrDefault(item => string.Equals(item.Id, modelId, StringComparison.OrdinalIgnoreCase));
        if (catalogItem is null)
        {
            return;
        }

        var boundToAgentCli = string.IsNullOrWhiteSpace(catalogItem.AgentCliId)
            ? catalogItem.CompatiblePrimaryFamilies.Contains(agentCli.Family, StringComparer.OrdinalIgnoreCase)
            : string.Equals(catalogItem.AgentCliId.Trim(), agentCli.Id, StringComparison.OrdinalIgnoreCase);
        if (!boundToAgentCli)
        {
            throw new UserFriendlyException(
                $"Model '{modelId}' is not compatible with AgentCLI '{agentCli.Name}'.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// The requested model name, else the "model" parameter of the configuration.
    /// </summary>
    private static string? ResolveRequestedModelIdentity(string? requestedModel, HeroConfigurationDto configuration)
    {
        return NormalizeOptional(requestedModel)
               ?? (configuration.Model.Parameters.TryGetValue("model", out var configuredModel)
                   ? NormalizeOptional(configuredModel)
                   : null);
    }

    private static HeroModelSettingDto? FindModelByModelIdentity(
        HeroSystemSettingsDto settings,
        HeroAgentCliSettingDto agentCli,
        AIProviderType executorType,
        string modelIdentity)
    {
        var normalizedIdentity = NormalizeRequestedModelId(modelIdentity, executorType);
        return settings.Models.FirstOrDefault(model =>
            string.Equals(model.AgentCliId, agentCli.Id, StringComparison.OrdinalIgnoreCase)
            && model.DefaultParameters.TryGetValue("model", out var modelValue)
            && (string.Equals(modelValue, modelIdentity, StringComparison.OrdinalIgnoreCase)
                || string.Equals(modelValue, normalizedIdentity, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Creates a reusable custom model for the identity under the AgentCLI and returns the rebuilt
    /// settings.
    /// </summary>
    private Task<HeroSystemSettingsDto> CreateWizardModelAsync(
        HeroSystemSettingsDto settings,
        HeroAgentCliSettingDto agentCli,
        string modelIdentity,
        CancellationToken cancellationToken)
    {
        return CreateModelAsync(
            new CreateHeroModelDto
            {
                AgentCliId = agentCli.Id,
                Name = modelIdentity,
                DefaultParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["model"] = modelIdentity
                }
            },
            cancellationToken);
    }

    /// <summary>
    /// A reasoning effort in the lower-case form the Codex CLI takes; null when blank or not one
    /// of the efforts Codex accepts.
    /// </summary>
    private static string? NormalizeOptionalReasoningParameter(string? value)
    {
        var normalized = NormalizeOptional(value)?.ToLowerInvariant();
        return normalized is not null && CodexConfigValueNormalizer.AllowedModelReasoningEfforts.Contains(normalized)
            ? normalized
            : null;
    }
}
