/*
 * Manages Agent CLI enablement and icons, per-hero custom avatar settings, and avatar rotation
 * across heroes. Agent CLI calls first resolve a configured CLI by trimmed, case-insensitive id.
 * They then read or write overrides in the system configuration grain. Icon changes store files
 * through the custom avatar storage service before recording a snapshot in the grain. New files
 * are deleted if that step fails, and files of a replaced icon are deleted once it succeeds. Hero
 * avatars live as prefixed keys in the configuration's AdditionalSettings, and reading them also
 * checks that the image files exist on disk. Avatar rotation writes each planned hero and restores
 * earlier state on failure before any follow-up work runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Models;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.Application.Services;
using HeroClaudeCodeOptions = CalsaBex.Models.Hero.ClaudeCodeOptions;
using HeroCopilotOptions = CalsaBex.Models.Hero.CopilotOptions;
using HeroCodebuddyCliOptions = CalsaBex.Models.Hero.CodebuddyCliOptions;
using HeroCodexOptions = CalsaBex.Models.Hero.CodexOptions;
using HeroGeminiOptions = CalsaBex.Models.Hero.GeminiOptions;
using HeroHermesOptions = CalsaBex.Models.Hero.HermesOptions;
using Volo.Abp.Application.Services;
using Volo.Abp.Auditing;
using Volo.Abp.Validation;
using Volo.Abp;

namespace CalsaBex.Application
{
    /// <summary>
    /// Application service for Hero management
    /// </summary>
    [AutoConstructor]
    public partial class HeroAppService : ApplicationService, IHeroAppService
    {
        /// <summary>
        /// Every custom avatar key below starts with this prefix, and ApplyHeroCustomAvatarSettings
        /// removes all keys with it before writing, so a new avatar key must keep the prefix or
        /// stale values will survive updates.
        /// </summary>
        private const string HeroCustomAvatarSettingsPrefix = "hero.customAvatar.";
        private const string HeroCustomAvatarAvatarIdKey = "hero.customAvatar.avatarId";
        private const string HeroCustomAvatarFileNameKey = "hero.customAvatar.fileName";
        private const string HeroCustomAvatarContentTypeKey = "hero.customAvatar.contentType";
        private const string HeroCustomAvatarUpdatedAtUtcKey = "hero.customAvatar.updatedAtUtc";
        private const string HeroCustomAvatarUseKey = "hero.customAvatar.use";
        private const int MaxAvatarRotationAssignments = 100;
        private const string BuiltInSkillEnabledState = "enabled";
        private const string BuiltInSkillDisabledState = "disabled";

        private static readonly JsonSerializerOptions JsonOptions = PCodeConsts.JsonOptions;

        // Built-in Secondary defaults (Id -> Model mappings)
        private const string Glm5ModelId = "secondary-glm-5";
        private const string Glm5TurboModelId = "secondary-glm-5-turbo";
        private const string Glm50CodebuddyModelId = "secondary-glm-5-codebuddy";
        private const string Glm51ModelId = "secondary-glm-5-1";
        private const string Glm52ModelId = "secondary-glm-5-2";
        private const string MinimaxM27ModelId = "secondary-minimax-m2-7";
        private const string MinimaxM27HighSpeedModelId = "secondary-minimax-m2-7-high-speed";
        private const string MinimaxM25ModelId = "secondary-minimax-m2-5";
        private const string KimiK25ModelId = "secondary-kimi-k2-5";
        private const string Gpt55ModelId = "secondary-gpt-5-5";
        private const string Gpt54ModelId = "secondary-gpt-5-4";
        private const string ClaudeOpus4ModelId = "secondary-claude-opus-4";
        private const string Glm5ModelValue = "glm-5";
        private const string Glm5TurboModelValue = "glm-5-turbo";
        private const string Glm50CodebuddyModelValue = "glm-5.0";
        private const string Glm51ModelValue = "glm-5.1";
        private const string Glm52ModelValue = "glm-5.2";
        private const string MinimaxM27ModelValue = "minimax-m2.7";
        private const string MinimaxM27HighSpeedModelValue = "minimax-m2.7-high-speed";
        private const string MinimaxM25ModelValue = "minimax-m2.5";
        private const string Gpt55ModelValue = "gpt-5.5";
        private const string Gpt54ModelValue = "gpt-5.4";
        private const string ClaudeOpus4ModelValue = "anthropic/claude-opus-4";
        private const string ClaudeOpus46ModelValue = "anthropic/claude-opus-4-6";
        private const string ClaudeOpus47ModelValue = "anthropic/claude-opus-4-7";
        /// <summary>
        /// Compared case-insensitively, so "Kimi-K2.5" and "kimi-k2.5" both count as legacy ids.
        /// </summary>
        private static readonly IReadOnlySet<string> KimiLegacyModelIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "kimi-for-coding",
            "kimi-k2.5"
        };

        /// <summary>
        /// ToArray copies each provider's managed key list into a new array once, during static
        /// initialization of this class.
        /// </summary>
        private static readonly IReadOnlyDictionary<AIProviderType, IReadOnlyList<string>> ManagedCliParameterKeysByProvider =
            new Dictionary<AIProviderType, IReadOnlyList<string>>
            {
                [AIProviderType.ClaudeCodeCli] = HeroClaudeCodeOptions.ManagedCliParameterKeys.ToArray(),
                [AIProviderType.GitHubCopilot] = HeroCopilotOptions.ManagedCliParameterKeys.ToArray(),
                [AIProviderType.CodebuddyCli] = HeroCodebuddyCliOptions.ManagedCliParameterKeys.ToArray(),
                [AIProviderType.CodexCli] = HeroCodexOptions.ManagedCliParameterKeys.ToArray(),
                [AIProviderType.GeminiCli] = HeroGeminiOptions.ManagedCliParameterKeys.ToArray(),
                [AIProviderType.HermesCli] = HeroHermesOptions.ManagedCliParameterKeys.ToArray()
            };

        private static readonly IReadOnlyDictionary<AIProviderType, IReadOnlyList<string>> ManagedModelParameterKeysByProvider =
            new Dictionary<AIProviderType, IReadOnlyList<string>>
            {
                [AIProviderType.ClaudeCodeCli] = HeroClaudeCodeOptions.ManagedCliModelParameterKeys.ToArray(),
                [AIProviderType.GitHubCopilot] = HeroCopilotOptions.ManagedCliModelParameterKeys.ToArray(),
                [AIProviderType.CodebuddyCli] = HeroCodebuddyCliOptions.ManagedCliModelParameterKeys.ToArray(),
                [AIProviderType.CodexCli] = HeroCodexOptions.ManagedCliModelParameterKeys.ToArray(),
                [AIProviderType.GeminiCli] = HeroGeminiOptions.ManagedCliModelParameterKeys.ToArray(),
                [AIProviderType.HermesCli] = HeroHermesOptions.ManagedCliModelParameterKeys.ToArray()
            };

        private const string CopilotFusionTierParameterKey = "fusionTier";
        private const string CopilotFusionModelValue = "fusion";

        /// <summary>
        /// Union of every provider's managed CLI and model keys plus the Copilot fusion tier key,
        /// minus any key that Claude Code, Codebuddy, Codex, Gemini or Hermes list as an additional
        /// CLI parameter. The exclusion is not per provider: a key that is managed for one provider
        /// but additional for another is left out for all of them. Matching is ordinal, so keys
        /// that differ only in letter case are treated as different keys.
        /// </summary>
        private static readonly IReadOnlySet<string> ModelOnlyCliParameterKeys = new HashSet<string>(
            ManagedCliParameterKeysByProvider.Values
                .Concat(ManagedModelParameterKeysByProvider.Values)
                .SelectMany(keys => keys)
                .Concat([CopilotFusionTierParameterKey])
                .Except(
                    HeroClaudeCodeOptions.AdditionalCliParameterKeys
                        .Concat(HeroCodebuddyCliOptions.AdditionalCliParameterKeys)
                        .Concat(HeroCodexOptions.AdditionalCliParameterKeys)
                        .Concat(HeroGeminiOptions.AdditionalCliParameterKeys)
                        .Concat(HeroHermesOptions.AdditionalCliParameterKeys),
                    StringComparer.Ordinal),
            StringComparer.Ordinal);

        private readonly IHeroRepository _heroRepository;
        private readonly global::Orleans.IGrainFactory _grainFactory;
        private readonly IPromptsAppService _promptsAppService;
        private readonly ISoulMarketplaceCatalogProvider _soulMarketplaceCatalogProvider;
        private readonly IHeroAgentCliPresetProvider _heroAgentCliPresetProvider;
        private readonly IModelCatalogProvider _modelCatalogProvider;
        private readonly ICliVersionService _cliVersionService;
        private readonly IHeroRealtimeDashboardComposer _heroRealtimeDashboardComposer;
        private readonly IHeroAvatarCatalogService _heroAvatarCatalogService;
        private readonly IHeroCustomAvatarStorageService _heroCustomAvatarStorageService;
        private readonly IMemoryCache _memoryCache;
        private readonly IConfiguration _configuration;
        private readonly TimeProvider _timeProvider;
        private readonly MagpieAgentModelCatalogService _magpieAgentModelCatalogService;
        private readonly IProjectRepository _projectRepository;
        private readonly IMonoSpecsService _monoSpecsService;
        private readonly IHeroBuiltInSkillSettings _heroBuiltInSkillSettings;
        private readonly DshImageInputResolver _dshImageInputResolver;

        private const int DefaultDshStartupTimeoutMs = 45000;
        private const int ModelSyncSampleLimit = 3;
        private const string ModelSyncTokenSeparator = "::";
        private const string DefaultModelSource = "system-default";
        private const string CustomModelSource = "user-custom";
        private const string DefaultCustomSecondarySourceLabel = "hero.catalogCopy.sources.userModel";
        private const string DefaultSecondaryCatalogUserId = "default";
        /// <summary>
        /// Root folder under the active save config; ReadPersistedCustomAvatarFromConfiguration
        /// builds avatar paths as heroes/custom-avatar-library/{avatarId}.
        /// </summary>
        private const string HeroPersonaRootDirectoryName = "heroes";
        private const string HeroPersonaDirectoryName = "persona";

        private readonly IPresetTaskCatalogProvider _presetTaskCatalogProvider;

        private const string ScenarioCatalogCacheKey = "hero-scenario-catalog";
        private const string SelectableHeroLookupCacheKey = "hero-scenario-selectable-heroes";
        private const string ScenarioSummarySyncThrottleCacheKey = "hero-scenario-summary-sync";
        /// <summary>
        /// The catalog cache, the selectable-hero cache and the summary sync throttle all use the
        /// same 30-second window.
        /// </summary>
        private static readonly TimeSpan ScenarioCatalogCacheDuration = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan SelectableHeroLookupCacheDuration = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan ScenarioSummarySyncThrottleDuration = TimeSpan.FromSeconds(30);
        /// <summary>
        /// These strings are user-facing and describe the scenario used when an execution scenario
        /// has no suitable member.
        /// </summary>
        private const string FallbackScenarioDisplayName = "Fallback Crew";
        private const string FallbackScenarioDescription = "Backup heroes used when an execution scenario has no suitable member.";
        private const string FallbackRequiredMessage = "Set up the Fallback Crew with at least one enabled hero before adding heroes to an execution scenario.";

        /// <summary>
        /// Unknown or blank ids are rejected by ResolveConfiguredAgentCliAsync. The CLI must be
        /// available before any change is stored, and this holds for disabling as well as enabling.
        /// </summary>
        public async Task UpdateAgentCliEnablementAsync(
            string agentCliId,
            UpdateHeroAgentCliEnablementDto input)
        {
            // Checked before any lookup, so a null body fails without touching the grain.
            ArgumentNullException.ThrowIfNull(input);

            var agentCli = await ResolveConfiguredAgentCliAsync(agentCliId);
            if (!await _cliVersionService.IsCliAvailableAsync(agentCli.ProviderType))
            {
                throw new UserFriendlyException(
                    $"CLI not available for AgentCLI '{agentCli.Name}'.",
                    logLevel: LogLevel.Warning);
            }

            // The grain keeps the per-id override map that BuildEffectiveAgentCliEnablementAsync
            // later merges with defaults and availability.
            var systemConfigurationGrain = _grainFactory.GetSystemConfigurationGrain();
            await systemConfigurationGrain.SetAgentCliEnabledAsync(agentCli.Id, input.IsEnabled);
            // Runs only after the grain write succeeds, so a failed write leaves the caches
            // untouched.
            InvalidateScenarioReadCaches();
        }

        /// <summary>
        /// Replaces the admin-managed icon of an Agent CLI.
        /// Reuses the shared custom avatar storage of the Hero custom avatar upload.
        /// </summary>
        [DisableValidation]
        [DisableAuditing]
        public async Task<AgentCliIconDto?> SetAgentCliIconAsync(
            string agentCliId,
            Stream stream,
            string fileName,
            string? contentType,
            long fileSize,
            CancellationToken cancellationToken = default)
        {
            // Checked before the id is resolved and before anything is uploaded.
            ArgumentNullException.ThrowIfNull(stream);

            // Resolving the id before the upload means an unknown id never leaves uploaded files
            // behind.
            var agentCli = await ResolveConfiguredAgentCliAsync(agentCliId, cancellationToken);
            var uploaded = await _heroCustomAvatarStorageService.UploadAsync(
                stream,
                fileName,
                contentType,
                fileSize,
                cancellationToken);

            // The avatar id ties the grain snapshot to the stored files, so an upload without one
            // cannot be recorded.
            var avatarId = uploaded.AvatarId
                ?? throw new InvalidOperationException("Uploaded Agent CLI icon has no avatar id.");
            // When storage returns no timestamp, the current UTC time is used. SpecifyKind only
            // labels the value as UTC without converting it, so the offset is zero.
            var snapshot = new AgentCliIconOverrideSnapshot
            {
                AvatarId = avatarId,
                FileName = uploaded.FileName,
                UpdatedAtUtc = new DateTimeOffset(
                    DateTime.SpecifyKind(uploaded.UpdatedAtUtc ?? DateTime.UtcNow, DateTimeKind.Utc))
            };

            AgentCliIconOverrideSnapshot? replaced;
            try
            {
                var systemConfigurationGrain = _grainFactory.GetSystemConfigurationGrain();
                // The grain returns the snapshot it replaced, or null when the CLI had no icon
                // before.
                replaced = await systemConfigurationGrain.SetAgentCliIconAsync(
                    agentCli.Id,
                    snapshot);
            }
            catch
            {
                // Persistence failed. Keep the state entry as the single source of truth
                // and remove only the orphaned freshly-uploaded files.
                await TryDeleteAgentCliIconFilesAsync(avatarId);
                // Rethrown after cleanup so the caller still sees the original persistence error.
                throw;
            }

            // Old files are removed only when a different avatar was replaced, because deleting by
            // the same id would remove the files the new snapshot points at.
            if (replaced is not null && !string.Equals(replaced.AvatarId, avatarId, StringComparison.Ordinal))
            {
                await TryDeleteAgentCliIconFilesAsync(replaced.AvatarId);
            }

            // The preview URLs are copied into a new ordinal dictionary rather than handing out
            // the storage result's own dictionary.
            return new AgentCliIconDto
            {
                AvatarId = snapshot.AvatarId,
                UpdatedAtUtc = snapshot.UpdatedAtUtc,
                PreviewUrlsBySize = new Dictionary<string, string>(
                    uploaded.PreviewUrlsBySize, StringComparer.Ordinal)
            };
        }

        /// <summary>
        /// Removes the admin-managed icon of an Agent CLI and reverts to its built-in default.
        /// Also cleans up the stored files of the removed custom-library image.
        /// </summary>
        public async Task ClearAgentCliIconAsync(
            string agentCliId,
            CancellationToken cancellationToken = default)
        {
            // An unknown id throws here, before the grain is asked to clear anything.
            var agentCli = await ResolveConfiguredAgentCliAsync(agentCliId, cancellationToken);
            var systemConfigurationGrain = _grainFactory.GetSystemConfigurationGrain();
            // The grain entry is cleared first and returns the removed snapshot, or null when no
            // icon was set; files are deleted only after the state no longer points to them.
            var cleared = await systemConfigurationGrain.ClearAgentCliIconAsync(agentCli.Id);
            if (cleared is not null)
            {
                await TryDeleteAgentCliIconFilesAsync(cleared.AvatarId);
            }
        }

        /// <summary>
        /// Best-effort file cleanup used after the grain state has already changed. Cancellation
        /// still propagates, while any other error is only logged as a warning, so the calling
        /// operation still succeeds.
        /// </summary>
        private async Task TryDeleteAgentCliIconFilesAsync(string avatarId)
        {
            try
            {
                await _heroCustomAvatarStorageService.DeleteSharedAvatarAsync(avatarId);
            }
            catch (Exception deleteError) when (deleteError is not OperationCanceledException)
            {
                Logger.LogWarning(
                    deleteError,
                    "Could not delete the files of Agent CLI icon {AvatarId}. The state entry is already updated.",
                    avatarId);
            }
        }

        /// <summary>
        /// For each configured CLI, the grain override is used when present, otherwise
        /// DefaultEnabled, and the result is ANDed with its provider's availability. A provider
        /// missing from the availability map counts as unavailable. For example, DefaultEnabled
        /// true with no override and an unavailable provider gives false. The result is keyed
        /// case-insensitively.
        /// </summary>
        private async Task<Dictionary<string, bool>> BuildEffectiveAgentCliEnablementAsync(CancellationToken cancellationToken = default)
        {
            var agentClis = await GetConfiguredAgentClisAsync(cancellationToken);
            var systemConfigurationGrain = _grainFactory.GetSystemConfigurationGrain();
            var overrideMap = await systemConfigurationGrain.GetAgentCliEnablementAsync()
                ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            var availabilityByProvider = await _cliVersionService.GetCliAvailabilitiesAsync(
                agentClis.Select(primary => primary.ProviderType),
                cancellationToken);

            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var agentCli in agentClis)
            {
                var explicitEnabled = overrideMap.TryGetValue(agentCli.Id, out var enabled)
                    ? enabled
                    : agentCli.DefaultEnabled;
                var availability = availabilityByProvider.TryGetValue(agentCli.ProviderType, out var available) && available;
                result[agentCli.Id] = explicitEnabled && availability;
            }

            return result;
        }

        /// <summary>
        /// A blank id counts as enabled. Otherwise the trimmed id is false only when the map holds
        /// it with the value false, so ids missing from the map also count as enabled.
        /// </summary>
        private static bool ResolveAgentCliEnabled(
            string? agentCliId,
            IReadOnlyDictionary<string, bool> effectivePrimaryEnablement)
        {
            if (string.IsNullOrWhiteSpace(agentCliId))
            {
                return true;
            }

            var normalizedAgentCliId = agentCliId.Trim();
            return !(effectivePrimaryEnablement.TryGetValue(normalizedAgentCliId, out var enabled) && !enabled);
        }

        /// <summary>
        /// Returns the first configured CLI whose id matches the trimmed input case-insensitively,
        /// and throws a warning-level user exception for a blank or unknown id.
        /// </summary>
        private async Task<HeroAgentCliSettingConfiguration> ResolveConfiguredAgentCliAsync(
            string agentCliId,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(agentCliId))
            {
                throw new UserFriendlyException(
                    "AgentCLI id is required.",
                    logLevel: LogLevel.Warning);
            }

            var normalizedId = agentCliId.Trim();
            var agentCli = (await GetConfiguredAgentClisAsync(cancellationToken))
                .FirstOrDefault(item => string.Equals(item.Id, normalizedId, StringComparison.OrdinalIgnoreCase));
            if (agentCli is null)
            {
                throw new UserFriendlyException(
                    $"Unknown AgentCLI id '{normalizedId}'.",
                    logLevel: LogLevel.Warning);
            }

            return agentCli;
        }

        /// <summary>
        /// RemoveCustomAvatar wins over any avatar sent in the same request. An avatar DTO with no
        /// usable fields yields null, and any other avatar must exist in the shared library or the
        /// call throws.
        /// </summary>
        private async Task<HeroCustomAvatarDto?> ResolveCustomAvatarForCreateAsync(
            HeroId heroId,
            CreateHeroDto input)
        {
            if (input.RemoveCustomAvatar)
            {
                return null;
            }

            var normalized = NormalizeCustomAvatarDto(input.CustomAvatar);
            if (normalized is null)
            {
                return null;
            }

            return await ResolveSharedAvatarReferenceAsync(normalized);
        }

        /// <summary>
        /// A remove flag wins, then a newly sent avatar, which is validated against the shared
        /// library. Without either, the persisted avatar is kept, but only while its files are
        /// still on disk.
        /// </summary>
        private async Task<HeroCustomAvatarDto?> ResolveCustomAvatarForUpdateAsync(
            Hero hero,
            UpdateHeroDto input,
            HeroConfigurationDto persistedConfiguration)
        {
            if (input.RemoveCustomAvatar)
            {
                return null;
            }

            var normalized = NormalizeCustomAvatarDto(input.CustomAvatar);
            if (normalized is not null)
            {
                return await ResolveSharedAvatarReferenceAsync(normalized);
            }

            return ReadPersistedCustomAvatarFromConfiguration(persistedConfiguration)?.Avatar;
        }

        /// <summary>
        /// The clone points at the same shared avatar id as the source; no image files are copied.
        /// </summary>
        private Task<HeroCustomAvatarDto?> ResolveCustomAvatarForCloneAsync(
            Hero source,
            HeroId cloneId,
            HeroConfigurationDto persistedConfiguration)
        {
            return Task.FromResult(ReadPersistedCustomAvatarFromConfiguration(persistedConfiguration)?.Avatar);
        }

        /// <summary>
        /// UseCustomAvatar is true only when the stored flag is true and the avatar still resolves,
        /// so missing image files turn it off in the response.
        /// </summary>
        private void HydrateCustomAvatarForResponse(Hero hero, HeroDto dto)
        {
            var state = ReadPersistedCustomAvatarFromConfiguration(dto.Configuration);
            dto.CustomAvatar = state?.Avatar;
            dto.UseCustomAvatar = state?.UseCustomAvatar == true && state.Avatar is not null;
        }

        /// <summary>
        /// Clears every prefixed key and then writes back only the fields that are present. A null
        /// avatar therefore leaves no avatar keys at all, including the use flag.
        /// </summary>
        private void ApplyHeroCustomAvatarSettings(
            HeroConfigurationDto configuration,
            HeroCustomAvatarDto? customAvatar,
            bool useCustomAvatar)
        {
            configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);

            // ToList takes a copy of the matching keys so they can be removed without changing the
            // dictionary while it is being enumerated.
            foreach (var key in configuration.AdditionalSettings.Keys
                .Where(key => key.StartsWith(HeroCustomAvatarSettingsPrefix, StringComparison.Ordinal))
                .ToList())
            {
                configuration.AdditionalSettings.Remove(key);
            }

            if (customAvatar is null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(customAvatar.AvatarId))
            {
                configuration.AdditionalSettings[HeroCustomAvatarAvatarIdKey] = customAvatar.AvatarId!;
            }

            if (!string.IsNullOrWhiteSpace(customAvatar.FileName))
            {
                configuration.AdditionalSettings[HeroCustomAvatarFileNameKey] = customAvatar.FileName!;
            }

            if (!string.IsNullOrWhiteSpace(customAvatar.ContentType))
            {
                configuration.AdditionalSettings[HeroCustomAvatarContentTypeKey] = customAvatar.ContentType!;
            }

            if (customAvatar.UpdatedAtUtc.HasValue)
            {
                // Stored in round-trip "O" format after converting to UTC, which
                // ReadPersistedCustomAvatarFromConfiguration parses back.
                configuration.AdditionalSettings[HeroCustomAvatarUpdatedAtUtcKey] =
                    customAvatar.UpdatedAtUtc.Value.ToUniversalTime().ToString("O");
            }

            configuration.AdditionalSettings[HeroCustomAvatarUseKey] = useCustomAvatar ? "true" : "false";
        }

        /// <summary>
        /// Rebuilds the avatar from the stored id, and it has a side effect: it replaces
        /// AdditionalSettings with its normalized form. It returns null when the id key is missing
        /// or blank, when the avatar directory is missing, or when any size file is absent.
        /// </summary>
        private PersistedHeroCustomAvatarState? ReadPersistedCustomAvatarFromConfiguration(
            HeroConfigurationDto configuration)
        {
            configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);

            if (!configuration.AdditionalSettings.TryGetValue(HeroCustomAvatarAvatarIdKey, out var avatarId) ||
                string.IsNullOrWhiteSpace(avatarId))
            {
                return null;
            }

            var normalizedAvatarId = avatarId.Trim();
            // Initializes the save layout and checks the file system on every read, so each call
            // costs disk I/O.
            var saveLayout = SaveLayoutResolver.EnsureInitialized(ResolveConfiguration());
            var avatarDirectoryPath = EnsurePathInsideActiveSaveConfig(
                saveLayout,
                Path.Combine(
                    saveLayout.ActiveSaveConfigRootPath,
                    HeroPersonaRootDirectoryName,
                    "custom-avatar-library",
                    normalizedAvatarId));
            if (!Directory.Exists(avatarDirectoryPath))
            {
                return null;
            }

            // An avatar missing any single size file is treated as if it did not exist.
            if (!HeroAvatarFormat.Sizes.All(size =>
                    File.Exists(Path.Combine(avatarDirectoryPath, HeroAvatarFormat.BuildSizeFileName(size)))))
            {
                return null;
            }

            configuration.AdditionalSettings.TryGetValue(HeroCustomAvatarFileNameKey, out var fileName);
            configuration.AdditionalSettings.TryGetValue(HeroCustomAvatarUpdatedAtUtcKey, out var updatedAtRaw);

            // A missing or unparsable timestamp becomes null instead of failing the read.
            DateTime? updatedAtUtc = DateTime.TryParse(updatedAtRaw, out var parsedUpdatedAt)
                ? parsedUpdatedAt.ToUniversalTime()
                : null;

            // ContentType is always reported as "image/avif" here; the stored content-type key is
            // not read. The preview URLs for sizes 64, 128 and 512 are built from the avatar id.
            var avatar = new HeroCustomAvatarDto
            {
                AvatarId = normalizedAvatarId,
                UploadToken = normalizedAvatarId,
                FileName = fileName,
                ContentType = "image/avif",
                UpdatedAtUtc = updatedAtUtc,
                IsStaged = false,
                PreviewUrlsBySize = new Dictionary<string, string>(StringComparer.Ordinal)
                {
                    ["64"] = $"/api/hero-custom-avatar-assets/shared/{normalizedAvatarId}/64",
                    ["128"] = $"/api/hero-custom-avatar-assets/shared/{normalizedAvatarId}/128",
                    ["512"] = $"/api/hero-custom-avatar-assets/shared/{normalizedAvatarId}/512"
                }
            };

            return new PersistedHeroCustomAvatarState(avatar, ReadUseCustomAvatarFromConfiguration(configuration));
        }

        /// <summary>
        /// bool.TryParse accepts "true" in any letter case. A missing or unparsable value reads as
        /// false.
        /// </summary>
        private static bool ReadUseCustomAvatarFromConfiguration(HeroConfigurationDto configuration)
        {
            configuration.AdditionalSettings = NormalizeAdditionalSettings(configuration.AdditionalSettings);
            return configuration.AdditionalSettings.TryGetValue(HeroCustomAvatarUseKey, out var raw) &&
                   bool.TryParse(raw, out var value) &&
                   value;
        }

        /// <summary>
        /// The avatar id falls back to the upload token, and both fields end up holding the same
        /// value. The method returns null when id, file name and content type are all blank and no
        /// timestamp is set. Preview entries with a blank key or value are dropped and the rest are
        /// trimmed; two keys that differ only by surrounding whitespace make ToDictionary throw.
        /// </summary>
        private static HeroCustomAvatarDto? NormalizeCustomAvatarDto(HeroCustomAvatarDto? customAvatar)
        {
            if (customAvatar is null)
            {
                return null;
            }

            var avatarId = NormalizeOptional(customAvatar.AvatarId) ?? NormalizeOptional(customAvatar.UploadToken);
            var fileName = NormalizeOptional(customAvatar.FileName);
            var contentType = NormalizeOptional(customAvatar.ContentType);
            if (avatarId is null && fileName is null && contentType is null && !customAvatar.UpdatedAtUtc.HasValue)
            {
                return null;
            }

            return new HeroCustomAvatarDto
            {
                AvatarId = avatarId,
                UploadToken = avatarId,
                FileName = fileName,
                ContentType = contentType,
                UpdatedAtUtc = customAvatar.UpdatedAtUtc?.ToUniversalTime(),
                SortOrder = customAvatar.SortOrder,
                IsStaged = false,
                IsMissing = customAvatar.IsMissing,
                PreviewUrlsBySize = customAvatar.PreviewUrlsBySize
                    .Where(pair => !string.IsNullOrWhiteSpace(pair.Key) && !string.IsNullOrWhiteSpace(pair.Value))
                    .ToDictionary(pair => pair.Key.Trim(), pair => pair.Value.Trim(), StringComparer.Ordinal)
            };
        }

        /// <summary>
        /// Returns the shared library's own record rather than the caller's DTO, so any file name
        /// or URLs the client sent are replaced by the stored values.
        /// </summary>
        private async Task<HeroCustomAvatarDto> ResolveSharedAvatarReferenceAsync(HeroCustomAvatarDto customAvatar)
        {
            if (string.IsNullOrWhiteSpace(customAvatar.AvatarId))
            {
                throw new UserFriendlyException(
                    "Selecting a custom avatar requires a shared avatar id.",
                    logLevel: LogLevel.Warning);
            }

            var sharedLibraryGrain = _grainFactory.GetSharedCustomAvatarLibraryGrain();
            var existing = await sharedLibraryGrain.GetAsync(customAvatar.AvatarId);

            if (existing is null)
            {
                throw new UserFriendlyException(
                    "The selected shared custom avatar is missing.",
                    logLevel: LogLevel.Warning);
            }

            return existing;
        }

        /// <summary>
        /// The order is: validate the input, plan against a catalog snapshot, then write each
        /// hero's avatar and finally the rotation settings. A failure anywhere in that write phase
        /// restores every touched hero and rethrows. Only after a full success are per-hero caches
        /// invalidated and scenario summaries refreshed.
        /// </summary>
        public async Task<List<HeroDto>> ApplyAvatarRotationAsync(ApplyHeroAvatarRotationDto input)
        {
            ArgumentNullException.ThrowIfNull(input);

            var groupKeys = NormalizeRotationGroupKeys(input.GroupKeys);
            ValidateRotationAssignmentCount(input.Assignments);

            var snapshot = await _heroAvatarCatalogService.GetSnapshotAsync();
            var selectableGroups = ResolveSelectableRotationGroups(snapshot, groupKeys);
            var planned = await PlanAvatarRotationAsync(snapshot, selectableGroups, input.Assignments);

            // Resolved lazily from the service provider on each call.
            var settingsStore = LazyServiceProvider.LazyGetRequiredService<HeroAvatarRotationSettingsYamlStore>();
            var touched = new List<WrittenAvatarRotation>();
            try
            {
                foreach (var plan in planned)
                {
                    // Remember the pre-rotation state so a later failure can restore it.
                    touched.Add(new WrittenAvatarRotation(plan.Hero, plan.Hero.Icon, plan.Hero.ConfigurationJson));
                    await WriteHeroAvatarAsync(plan.Hero, plan.AvatarId);
                }

                // Written after all heroes, so a failure while saving the settings also rolls back
                // the hero avatars.
                await settingsStore.WriteAsync(new HeroAvatarRotationSettingsDocument
                {
                    GroupKeys = groupKeys,
                    AllowRepeat = input.AllowRepeat
                });
            }
            catch
            {
                await RestoreAvatarRotationAsync(touched);
                throw;
            }

            // These steps run outside the try block, so their failures never undo the rotation.
            foreach (var plan in planned)
            {
                // Runs before the summary sync, so the hero's skill settings are invalidated even
                // when the sync fails.
                _heroBuiltInSkillSettings.Invalidate(plan.Hero.Id.ToString());
                try
                {
                    await SyncHeroScenarioSummaryAsync(plan.Hero);
                }
                catch (Exception exception)
                {
                    Logger.LogWarning(
                        exception,
                        "Failed to refresh the scenario summary of hero {HeroId} after an avatar rotation",
                        plan.Hero.Id.Value);
                }
            }

            var settings = await BuildHeroSystemSettingsAsync();
            return planned.Select(plan => MapToDto(plan.Hero, settings)).ToList();
        }

        public async Task<HeroAvatarRotationSettingsDto> GetAvatarRotationSettingsAsync()
        {
            // Group keys are copied into a new list for the DTO.
            var document = await LazyServiceProvider.LazyGetRequiredService<HeroAvatarRotationSettingsYamlStore>().ReadAsync();
            return new HeroAvatarRotationSettingsDto
            {
                GroupKeys = document.GroupKeys.ToList(),
                AllowRepeat = document.AllowRepeat,
            };
        }

        /// <summary>
        /// Null input becomes an empty list and fails the "at least one" check. Any blank entry
        /// throws before trimming. Duplicates are removed case-insensitively, keeping the first
        /// spelling, so [" Cats", "cats", "Dogs"] becomes ["Cats", "Dogs"].
        /// </summary>
        private static List<string> NormalizeRotationGroupKeys(IEnumerable<string>? groupKeys)
        {
            var rawKeys = groupKeys?.ToList() ?? [];
            if (rawKeys.Any(string.IsNullOrWhiteSpace))
            {
                throw new UserFriendlyException(
                    "Avatar group keys cannot be empty.",
                    logLevel: LogLevel.Warning);
            }

            var keys = rawKeys
                .Select(key => key.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (keys.Count == 0)
            {
                throw new UserFriendlyException(
                    "At least one avatar group is required.",
                    logLevel: LogLevel.Warning);
            }

            return keys;
        }
    }
}
