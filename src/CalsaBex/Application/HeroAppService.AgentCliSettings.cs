/*
 * Builds the Agent CLI rows and their model lists for the hero settings service.
 * BuildAgentCliSettingsAsync merges the configured CLIs with state read from the system
 * configuration grain, installed CLI versions and availability, stored custom icons and per-model
 * image input lists, and returns one DTO per CLI. The model builders then take those CLI DTOs as
 * input. ExpandDefaultModels fans each configured model out to every matching CLI, and
 * BuildSyncedOpenCodeModelSettingsAsync projects the OpenCode catalog onto the OpenCode CLI row.
 * Both end in one of the two ToModelDto overloads, so the CLI list must be built first.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using CalsaBex.Application;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using HeroAgentCliSettingConfiguration = CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration;
using HeroModelFieldConstraintConfiguration = CalsaBex.Application.Contracts.Configuration.HeroModelFieldConstraintConfiguration;
using HeroModelSettingConfiguration = CalsaBex.Application.Contracts.Configuration.HeroModelSettingConfiguration;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Semver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Auditing;
using Volo.Abp.Application;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Users;
using Volo.Abp.Validation;

namespace CalsaBex.Application
{
    public partial class HeroAppService : ApplicationService, IHeroAppService
    {
        /// <summary>
        /// Enablement overrides and icon overrides both come from the same system configuration
        /// grain. Version and availability lookups are keyed by provider type, not by CLI id, so
        /// two CLIs that share a provider get the same version and availability.
        /// </summary>
        private async Task<List<HeroAgentCliSettingDto>> BuildAgentCliSettingsAsync(
            IReadOnlyList<HeroAgentCliSettingConfiguration> settings,
            CancellationToken cancellationToken = default)
        {
            var configGrain = _grainFactory.GetSystemConfigurationGrain();
            var overrides = await configGrain.GetAgentCliEnablementAsync();
            // A null override map from the grain is treated as "no overrides", so every CLI falls
            // back to its DefaultEnabled.
            var overrideMap = overrides ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            var iconOverrides = await configGrain.GetAgentCliIconsAsync();
            var customIcons = await BuildCustomAgentCliIconsAsync(iconOverrides, cancellationToken);
            // The provider types are enumerated separately for the version lookup and the
            // availability lookup. Each call gets the full sequence, duplicates included.
            var versionsByProvider = await _cliVersionService.GetCliVersionsAsync(
                settings.Select(static primary => primary.ProviderType), cancellationToken);
            var availabilityByProvider = await _cliVersionService.GetCliAvailabilitiesAsync(
                settings.Select(static primary => primary.ProviderType), cancellationToken);
            // Rows are ordered by SortOrder, and ties are broken case-insensitively by Name and
            // then Id, so the output order is deterministic. For example, two rows with SortOrder
            // 10 named "beta" and "Alpha" come out as Alpha, then beta.
            var ordered = settings
                .OrderBy(static x => x.SortOrder)
                .ThenBy(static x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(static x => x.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Only configured CLIs produce rows. The list is sized to the ordered count and keeps
            // that order.
            var builtIns = new List<HeroAgentCliSettingDto>(ordered.Count);
            foreach (var primary in ordered)
            {
                // A provider with no reported version gets a null CliVersion rather than failing.
                var cliVersion = versionsByProvider.TryGetValue(primary.ProviderType, out var v) ? v : null;
                // When the availability map has no entry for the provider, the CLI counts as
                // unavailable.
                var cliAvailable = availabilityByProvider.TryGetValue(primary.ProviderType, out var a) && a;
                // A persisted override wins over the configured default in both directions. For
                // example, DefaultEnabled true with a stored false gives false, and a CLI with no
                // stored entry keeps its default. The result is still combined with availability
                // below.
                var persistedEnabled = overrideMap.TryGetValue(primary.Id, out var value) ? value : primary.DefaultEnabled;
                // Only the DshCli provider resolves an image-input decision. Every other
                // provider passes null here, so ImageInputReasonCode stays null and the supported
                // features are built without a DSH decision.
                DshImageInputDecision? dshDecision = primary.ProviderType == AIProviderType.DshCli
                    ? await ResolveDshImageInputAsync(primary, cancellationToken)
                    : null;
                // ModelImageInputsAvailable separates "no list for this provider" (false with an
                // empty list) from "a list that happens to be empty" (true with an empty list).
                builtIns.Add(new HeroAgentCliSettingDto
                {
                    Id = primary.Id,
                    Name = primary.Name,
                    Family = primary.Family,
                    Icon = primary.Icon,
                    SourceLabel = primary.SourceLabel,
                    ProviderType = primary.ProviderType,
                    SortOrder = primary.SortOrder,
                    DefaultParameters = ClonePublishedPrimaryDefaults(primary.ProviderType, primary.DefaultParameters),
                    // 不可用的 CLI 强制为禁用。
                    IsEnabled = persistedEnabled && cliAvailable,
                    IsBeta = primary.IsBeta,
                    CliVersion = cliVersion,
                    IsCliAvailable = cliAvailable,
                    SupportedFeatures = BuildDshAwareSupportedFeatures(primary, dshDecision),
                    BuiltInSkillsReasonCode = primary.BuiltInSkillsReasonCode,
                    ImageInputReasonCode = dshDecision?.Reason,
                    CustomIcon = customIcons.TryGetValue(primary.Id, out var customIcon) ? customIcon : null,
                    ModelImageInputsAvailable = ReadModelImageInputs(primary.ProviderType) is not null,
                    ModelImageInputs = ReadModelImageInputs(primary.ProviderType) ?? new List<HeroAgentCliModelImageInputDto>(),
                });
            }

            // The returned list contains only built-in rows, one per configured setting.
            return builtIns;
        }

        /// <summary>
        ///   Reads the per-model image input decisions for the given provider.
        ///   Returns null when the provider has no such list or it cannot be read.
        /// </summary>
        private static List<HeroAgentCliModelImageInputDto>? ReadModelImageInputs(AIProviderType providerType)
        {
            // OmpCli is checked first and reads its own list. Of the other providers, only
            // PiCli gets a list. Everything else returns null, which the caller reports as
            // ModelImageInputsAvailable = false with an empty list.
            if (providerType == AIProviderType.OmpCli)
            {
                // For OmpCli, entries with Unknown support are dropped. PiCli entries are passed
                // through unfiltered.
                return ReadOmpModelImageInputs();
            }

            if (providerType != AIProviderType.PiCli)
            {
                return null;
            }

            // A null result from the resolver is passed on as null, so the row reports no model
            // image inputs.
            var entries = PiImageInputResolver.ListModels(null);
            if (entries is null)
            {
                return null;
            }

            // Each decision maps to the literal "image" or "text_only", and its reason code is
            // kept as-is.
            return entries
                .Select(entry => new HeroAgentCliModelImageInputDto
                {
                    Provider = entry.Provider,
                    ModelId = entry.ModelId,
                    Input = entry.Decision.AcceptsImages ? "image" : "text_only",
                    ReasonCode = entry.Decision.ReasonCode,
                })
                .ToList();
        }

        private static List<HeroAgentCliModelImageInputDto>? ReadOmpModelImageInputs()
        {
            // HOME is preferred. The user profile folder is used only when HOME is unset, empty or
            // whitespace.
            var homeDirectory = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrWhiteSpace(homeDirectory))
            {
                homeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }

            // A null result from the resolver means no list is available, and it is passed on
            // unchanged.
            var entries = OmpImageInputResolver.ListModels(homeDirectory);
            if (entries is null)
            {
                return null;
            }

            // Entries whose support is Unknown are left out. The remaining ones are shown as
            // "image" or "text_only" together with the decision's reason code.
            return entries
                .Where(entry => entry.Decision.Support != OmpImageInputSupport.Unknown)
                .Select(entry => new HeroAgentCliModelImageInputDto
                {
                    Provider = entry.Provider,
                    ModelId = entry.ModelId,
                    Input = entry.Decision.AcceptsImages ? "image" : "text_only",
                    ReasonCode = entry.Decision.ReasonCode,
                })
                .ToList();
        }

        private async Task<Dictionary<string, AgentCliIconDto>> BuildCustomAgentCliIconsAsync(
            IReadOnlyDictionary<string, AgentCliIconOverrideSnapshot>? overrides,
            CancellationToken cancellationToken = default)
        {
            // PilotSwarm custom icons are shared assets. A missing file must not hide the Agent CLI row.
            var icons = new Dictionary<string, AgentCliIconDto>(StringComparer.OrdinalIgnoreCase);
            // Without stored overrides no CLI gets a custom icon, and every row keeps its default.
            if (overrides is null)
            {
                return icons;
            }

            foreach (var (agentCliId, snapshot) in overrides)
            {
                // An override with a blank avatar id is skipped silently, without a warning.
                if (string.IsNullOrWhiteSpace(snapshot.AvatarId))
                {
                    continue;
                }

                HeroCustomAvatarDto? avatar;
                try
                {
                    // Cancellation is rethrown so the whole build stops. Any other read failure
                    // only drops this one icon, as the next lines show.
                    avatar = await _heroCustomAvatarStorageService.GetSharedAvatarAsync(snapshot.AvatarId, cancellationToken);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    Logger.LogWarning(
                        exception,
                        "Agent CLI icon {AvatarId} for {AgentCliId} could not be read. The default monogram applies.",
                        snapshot.AvatarId,
                        agentCliId);
                    continue;
                }

                // A null avatar counts as "no stored files": a warning is logged and the icon is
                // skipped.
                if (avatar is null)
                {
                    Logger.LogWarning(
                        "Agent CLI icon {AvatarId} for {AgentCliId} has no stored files. The default monogram applies.",
                        snapshot.AvatarId,
                        agentCliId);
                    continue;
                }

                // Icons are keyed by CLI id case-insensitively, matching the lookup in
                // BuildAgentCliSettingsAsync. Preview URLs are copied into a new map that compares
                // size keys with ordinal case.
                icons[agentCliId] = new AgentCliIconDto
                {
                    AvatarId = snapshot.AvatarId,
                    UpdatedAtUtc = snapshot.UpdatedAtUtc,
                    PreviewUrlsBySize = new Dictionary<string, string>(avatar.PreviewUrlsBySize, StringComparer.Ordinal),
                };
            }

            return icons;
        }

        private async Task<List<HeroModelSettingDto>> BuildSyncedOpenCodeModelSettingsAsync(
            IReadOnlyList<HeroAgentCliSettingDto> agentClis,
            OpenCodeModelCatalogSnapshot openCodeCatalogSnapshot)
        {
            // Only the first OpenCodeCli row is used. When no such row exists, no synced models
            // are produced.
            var openCodePrimary = agentClis.FirstOrDefault(item => item.ProviderType == AIProviderType.OpenCodeCli);
            if (openCodePrimary is null)
            {
                return new List<HeroModelSettingDto>();
            }

            // The catalog is read from a grain under a fixed system key, not a per-user one.
            var openCodeCatalog = await _grainFactory.GetModelCatalogGrain("__system-opencode-model-catalog__").GetCatalogAsync();
            // A null catalog is treated as empty. The TryGetValue result is discarded because a
            // miss leaves the out value null, which the next line turns into an empty list.
            _ = (openCodeCatalog?.EntriesByAgentCliId ?? new Dictionary<string, List<ModelCatalogEntryState>>(StringComparer.OrdinalIgnoreCase))
                .TryGetValue(openCodePrimary.Id, out var graphExpandedEntries);
            var entries = graphExpandedEntries ?? new List<ModelCatalogEntryState>();
            // The snapshot projection is a fallback, used only when the grain has no entries for
            // this CLI and the snapshot is non-empty. Grain entries win whenever any exist.
            if (entries.Count == 0 && openCodeCatalogSnapshot.Entries.Count > 0)
            {
                entries = OpenCodeModelCatalogProjection.ToModelCatalogEntries(openCodeCatalogSnapshot, openCodePrimary.Id);
            }

            // Every synced model is read-only, uses the default source and names its own entry id
            // as the template. The result is sorted by SortOrder, Name and Id, just like the CLI
            // rows.
            return entries
                .Select(entry => ToModelDto(
                    entry.Id,
                    entry,
                    openCodePrimary,
                    source: DefaultModelSource,
                    isEditable: false,
                    sourceTemplateId: entry.Id))
                .OrderBy(item => item.SortOrder)
                .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(item => item.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Each configured model yields one DTO per matched CLI. A model with no match is dropped
        /// without a warning.
        /// </summary>
        private static List<HeroModelSettingDto> ExpandDefaultModels(
            IEnumerable<HeroModelSettingConfiguration> items,
            IReadOnlyList<HeroAgentCliSettingDto> agentClis)
        {
            // CLI ids must be unique ignoring case, because ToDictionary throws on a duplicate
            // key.
            var agentCliById = agentClis.ToDictionary(item => item.Id, StringComparer.OrdinalIgnoreCase);
            // Within each family, CLIs are ordered by SortOrder and then Name. This sets the order
            // of the expanded copies for a model matched by family.
            var agentClisByFamily = agentCliById.Values
                .GroupBy(item => item.Family, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => group.OrderBy(item => item.SortOrder).ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase).ToList(),
                    StringComparer.OrdinalIgnoreCase);
            var result = new List<HeroModelSettingDto>();

            // A null item sequence is treated as empty and yields an empty list.
            foreach (var item in items ?? Array.Empty<HeroModelSettingConfiguration>())
            {
                var matchedPrimaries = new List<HeroAgentCliSettingDto>();
                // An explicit AgentCliId is trimmed and then takes priority. If it is blank or
                // names no known CLI, matching falls back to the compatible families.
                if (!string.IsNullOrWhiteSpace(item.AgentCliId) &&
                    agentCliById.TryGetValue(item.AgentCliId.Trim(), out var physicalAgentCli))
                {
                    matchedPrimaries.Add(physicalAgentCli);
                }
                else
                {
                    // Families are de-duplicated case-insensitively before trimming, so values
                    // like " code" and "code" can both pass here. They can then add the same CLIs
                    // twice, which the DistinctBy below removes.
                    foreach (var family in item.CompatiblePrimaryFamilies.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        if (agentClisByFamily.TryGetValue(family.Trim(), out var matches))
                        {
                            matchedPrimaries.AddRange(matches);
                        }
                    }
                }

                matchedPrimaries = matchedPrimaries.DistinctBy(primary => primary.Id, StringComparer.OrdinalIgnoreCase).ToList();
                // When a model matches more than one CLI, each copy gets an id built from the
                // template id and the CLI id, so the ids don't collide. For example, "m1" matched
                // to CLIs "a" and "b" becomes two ids built from ("m1","a") and ("m1","b"). With a
                // single match, the id stays "m1".
                var requiresBranchScopedIdentity = matchedPrimaries.Count > 1;
                foreach (var primary in matchedPrimaries)
                {
                    var resolvedId = requiresBranchScopedIdentity
                        ? BuildBranchScopedModelId(item.Id, primary.Id)
                        : item.Id;
                    // Every expanded copy keeps the configured id as SourceTemplateId, so the
                    // copies can be traced back to one template.
                    result.Add(ToModelDto(resolvedId, item, primary, DefaultModelSource, isEditable: false, sourceTemplateId: item.Id));
                }
            }

            return result;
        }

        private static HeroModelSettingDto ToModelDto(
            string resolvedId,
            HeroModelSettingConfiguration item,
            HeroAgentCliSettingDto primary,
            string source,
            bool isEditable,
            string sourceTemplateId)
        {
            // Builds a model DTO from configuration for one CLI. PreferenceGroup is kept only for
            // the default source, and IsReadOnly is always the inverse of IsEditable.
            return new HeroModelSettingDto
            {
                Id = resolvedId,
                Name = item.Name,
                Family = item.Family,
                Summary = item.Summary,
                Icon = item.Icon,
                SourceLabel = item.SourceLabel,
                SortOrder = item.SortOrder,
                PreferenceGroup = source == DefaultModelSource ? item.PreferenceGroup : null,
                IsReadOnly = !isEditable,
                IsEditable = isEditable,
                Source = source,
                SourceTemplateId = sourceTemplateId,
                AgentCliId = primary.Id,
                AgentCliFamily = primary.Family,
                CompatiblePrimaryFamilies = new List<string> { primary.Family },
                DefaultParameters = new Dictionary<string, string>(item.DefaultParameters, StringComparer.OrdinalIgnoreCase),
                FieldConstraints = BuildFieldConstraints(
                    item.FieldConstraints,
                    item.DefaultParameters,
                    SupportsManagedRuntimeModel(primary.ProviderType)),
            };
        }

        private static HeroModelSettingDto ToModelDto(
            string resolvedId,
            ModelCatalogEntryState entry,
            HeroAgentCliSettingDto? primary,
            string source,
            bool isEditable,
            string sourceTemplateId)
        {
            // Builds a model DTO from a catalog entry, where the CLI may be null. In that case the
            // entry's own AgentCliId is used, the family is empty, there are no compatible
            // families, and the managed-runtime flag passed to BuildFieldConstraints is false. A
            // blank SourceLabel is replaced with the default custom label.
            return new HeroModelSettingDto
            {
                Id = resolvedId,
                Name = entry.Name,
                Family = entry.Family,
                Summary = entry.Summary,
                Icon = entry.Icon,
                SourceLabel = string.IsNullOrWhiteSpace(entry.SourceLabel) ? DefaultCustomSecondarySourceLabel : entry.SourceLabel,
                SortOrder = entry.SortOrder,
                IsReadOnly = !isEditable,
                IsEditable = isEditable,
                Source = source,
                SourceTemplateId = sourceTemplateId,
                AgentCliId = primary?.Id ?? entry.AgentCliId,
                AgentCliFamily = primary?.Family ?? string.Empty,
                CompatiblePrimaryFamilies = primary is null ? new List<string>() : new List<string> { primary.Family },
                DefaultParameters = new Dictionary<string, string>(entry.DefaultParameters, StringComparer.OrdinalIgnoreCase),
                FieldConstraints = BuildFieldConstraints(entry.FieldConstraints, entry.DefaultParameters, primary is not null && SupportsManagedRuntimeModel(primary.ProviderType)),
            };
        }
    }
}
