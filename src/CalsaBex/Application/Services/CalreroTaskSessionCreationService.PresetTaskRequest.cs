/*
 * Checks a request's optional preset task and turns it into prompt parameters and recorded
 * metadata. It takes one catalog snapshot and enforces the preset's target-type rules, rewriting
 * vault fields on the request when the preset targets a vault. It then checks that each
 * PresetTaskInput section uses only names the preset defines, and resolves file inputs, bound and
 * derived inputs, hero compatibility, scene key, target repositories and requirements, in that
 * order. Any failure returns early with a failure result and no resolved request. The request
 * object itself is changed along the way (vault ids, reference lists, ResearchDirection,
 * RepositoryUrls, HeroId), so callers reading it afterwards see those values.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.DomainServices;
using TallaTia.Libs.Skills;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;

namespace CalsaBex.Application.Services;

/// <summary>
/// Creates Calrero chat sessions, scene instances, and live preset-task scene submissions.
/// </summary>
// The primary constructor below belongs to another generation of this class; the built one is in
// CalreroTaskSessionCreationService.cs, so it stays here as text only.
public sealed partial class CalreroTaskSessionCreationService /*(
    IAssistantService assistantService,
    IChatSessionService chatSessionService,
    ICommandService commandService,
    IProjectRepository projectRepository,
    IProjectDomainService projectDomainService,
    VaultService vaultService,
    ITargetRepositoryVaultService targetRepositoryVaultService,
    IVaultAssistantService vaultAssistantService,
    IVaultAssistantRequestService vaultAssistantRequestService,
    ICalreroTaskSceneCatalog sceneCatalog,
    IPresetTaskCatalogProvider presetTaskCatalogProvider,
    IPresetTaskRequirementCheckService presetTaskRequirementCheckService,
    IUnitOfWorkManager unitOfWorkManager)*/ : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// At most one element of the returned pair is set: both null means no preset was asked for, a
    /// resolved request means success, and a failure means the request must be rejected.
    /// </summary>
    private async Task<(ResolvedPresetTaskRequest? PresetTaskRequest, CalreroTaskSessionCreationResult? Failure)>
        TryResolvePresetTaskRequestAsync(
            CreateCalreroTaskSessionRequest request,
            string normalizedTargetType,
            string? outputVaultId,
            CancellationToken cancellationToken)
    {
        var presetTaskId = NormalizeOptionalText(request.PresetTaskId);
        if (presetTaskId is null)
        {
            // With no preset id, neither element is set, so the caller carries on as a plain
            // session without preset handling.
            return (null, null);
        }

        // The snapshot is read once, so every later check and the returned request use the same
        // preset definition.
        var catalogSnapshot = await _presetTaskCatalogProvider.GetSnapshotAsync(cancellationToken);
        var lookup = catalogSnapshot.Lookup(presetTaskId);
        // Without an active definition the whole lookup is handed to the failure builder, together
        // with the request's own VaultId rather than any rewritten value.
        if (lookup.ActiveDefinition is null)
        {
            return (null, BuildUnavailablePresetTaskFailure(
                lookup,
                normalizedTargetType,
                outputVaultId,
                request.VaultId));
        }

        var preset = lookup.ActiveDefinition;
        // The preset's default is compared case-insensitively, but normalizedTargetType is later
        // compared ordinally with "vault", so callers must pass it already in that exact
        // lower-case form.
        var presetUsesVaultTarget = string.Equals(preset.DefaultTargetType, "vault", StringComparison.OrdinalIgnoreCase);
        // This flag only chooses the wording of the missing-vault-target message below.
        var isResearchPreset = string.Equals(preset.Id, ResearchInvestigationPresetTaskId, StringComparison.OrdinalIgnoreCase);
        if (presetUsesVaultTarget)
        {
            // The output vault falls back to VaultId, and VaultId is then set to the same value so
            // the two fields agree. For example, no OutputVaultId and VaultId "v1" leaves both as
            // "v1".
            request.OutputVaultId = NormalizeOptionalText(request.OutputVaultId) ?? NormalizeOptionalText(request.VaultId);
            request.VaultId = request.OutputVaultId;
            if (request.ReferenceVaultIds is { Count: > 0 } && !string.IsNullOrWhiteSpace(request.OutputVaultId))
            {
                // The output vault is dropped from the reference list, case-insensitively, so it
                // is not also passed as a reference. For example, ["A", "b"] with output vault "B"
                // becomes ["A"].
                request.ReferenceVaultIds = request.ReferenceVaultIds
                    .Where(id => !string.Equals(id, request.OutputVaultId, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            if (request.EditableVaultIds is { Count: > 0 } && !string.IsNullOrWhiteSpace(request.OutputVaultId))
            {
                // Same removal for editable vaults, so the output vault appears only as the output
                // target.
                request.EditableVaultIds = request.EditableVaultIds
                    .Where(id => !string.Equals(id, request.OutputVaultId, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
        }

        // The empty branch is the accepted vault case: a vault preset, a vault target and an
        // output vault id after the rewrite above. These messages report request.OutputVaultId,
        // while later failures report the outputVaultId parameter.
        if (presetUsesVaultTarget && string.Equals(normalizedTargetType, "vault", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(request.OutputVaultId))
        {
        }
        else if (presetUsesVaultTarget)
        {
            return (null, BuildCalreroTaskFailure(
                isResearchPreset
                    ? "Research requests require a selected CodeRef vault target."
                    : "This preset task requires a selected vault target.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: request.OutputVaultId));
        }
        else if (string.Equals(normalizedTargetType, "vault", StringComparison.Ordinal))
        {
            // A non-vault preset with a vault target is rejected; any other target type goes on to
            // input validation.
            return (null, BuildCalreroTaskFailure(
                "This preset task currently supports repository targets only.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // The pattern binds presetTaskInput only for a JSON object; any other value kind is
        // rejected here.
        if (request.PresetTaskInput is not { ValueKind: JsonValueKind.Object } presetTaskInput)
        {
            return (null, BuildCalreroTaskFailure(
                "PresetTaskInput must be a JSON object.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // The conditions short-circuit, so the first section that is present but not an object
        // stops the checks; later code tests rawFileInputs for Object kind before using it.
        if (!TryGetOptionalObject(presetTaskInput, "inputs", out var rawInputs) ||
            !TryGetOptionalObject(presetTaskInput, "targets", out var rawTargets) ||
            !TryGetOptionalObject(presetTaskInput, "scene", out var rawScene) ||
            !TryGetOptionalObject(presetTaskInput, "derived", out var rawDerived) ||
            !TryGetOptionalObject(presetTaskInput, "fileInputs", out var rawFileInputs) ||
            !TryGetOptionalObject(presetTaskInput, "targetScopes", out var rawTargetScopes))
        {
            return (null, BuildCalreroTaskFailure(
                "PresetTaskInput sections must be JSON objects when provided.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // Plain inputs are bindings with no producer, other than sceneKey, and each may be
        // supplied under its name or any alias. For example, Input "repositoryUrls" with alias
        // "repos" allows both keys in the inputs section.
        var knownLegacyInputs = preset.InputBindings
            .Where(binding => binding.Producer is null && !string.Equals(binding.Input, "sceneKey", StringComparison.OrdinalIgnoreCase))
            .SelectMany(binding => new[] { binding.Input }.Concat(binding.Aliases ?? Array.Empty<string>()))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!ValidateKnownProperties(rawInputs, knownLegacyInputs, out var unsupportedInput))
        {
            return (null, BuildCalreroTaskFailure(
                $"Preset task input '{unsupportedInput}' is not defined by preset '{presetTaskId}'.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // The same set of selection ids checks both the targets section and the targetScopes
        // section below.
        var knownTargetSelections = preset.TargetSelections.Select(selection => selection.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!ValidateKnownProperties(rawTargets, knownTargetSelections, out var unsupportedTarget))
        {
            return (null, BuildCalreroTaskFailure(
                $"Preset task target selection '{unsupportedTarget}' is not defined by preset '{presetTaskId}'.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        if (!ValidateKnownProperties(rawTargetScopes, knownTargetSelections, out var unsupportedScopeTarget))
        {
            return (null, BuildCalreroTaskFailure(
                $"Preset task target selection '{unsupportedScopeTarget}' is not defined by preset '{presetTaskId}'.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // A non-null error means a scope entry could not be parsed; the scopes are used only when
        // it is null.
        var targetScopes = ParseTargetScopes(preset, rawTargetScopes, out var targetScopeError);
        if (targetScopeError is not null)
        {
            return (null, BuildCalreroTaskFailure(
                targetScopeError,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // Derived names come only from bindings with a producer, and unlike plain inputs they have
        // no aliases.
        var knownDerivedInputs = preset.InputBindings
            .Where(binding => binding.Producer is not null)
            .Select(binding => binding.Input)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!ValidateKnownProperties(rawDerived, knownDerivedInputs, out var unsupportedDerivedInput))
        {
            return (null, BuildCalreroTaskFailure(
                $"Preset task derived input '{unsupportedDerivedInput}' is not defined by preset '{presetTaskId}'.",
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // Starts empty so the Count check before the metadata is written still works when no file
        // inputs are sent.
        var fileInputReferences = new List<PresetTaskFileInputReference>();
        if (rawFileInputs.ValueKind == JsonValueKind.Object)
        {
            // The project is loaded only when file inputs are sent, since its Path is the base the
            // resolver needs for them.
            var project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(request.ProjectId), cancellationToken);
            if (project is null)
            {
                return (null, BuildCalreroTaskFailure(
                    "The selected project was not found.",
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: outputVaultId));
            }

            // On success the out argument replaces the empty list with the resolved references.
            if (!PresetTaskFileInputResolver.TryResolve(
                    preset,
                    rawFileInputs,
                    rawInputs,
                    project.Path,
                    out fileInputReferences,
                    out var fileInputError))
            {
                return (null, BuildCalreroTaskFailure(
                    fileInputError!,
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: outputVaultId));
            }

            // The file references are folded into rawInputs before the bound-input loop, so
            // file-backed values are resolved like typed inputs.
            rawInputs = PresetTaskFileInputResolver.ApplyReferences(rawInputs, fileInputReferences);
        }

        // Only non-null results are stored, so an input the client left out is simply missing from
        // this dictionary, and the later lookups skip it.
        var resolvedLegacyInputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var binding in preset.InputBindings.Where(binding =>
                     binding.Producer is null &&
                     !string.Equals(binding.Input, "sceneKey", StringComparison.OrdinalIgnoreCase)))
        {
            // This uses the same filter as knownLegacyInputs; the first binding that fails to
            // resolve ends the whole request.
            if (!TryResolveBoundInput(preset, binding, rawInputs, out var boundInputValue, out var boundInputError))
            {
                return (null, BuildCalreroTaskFailure(
                    boundInputError!,
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: outputVaultId));
            }

            if (boundInputValue is not null)
            {
                resolvedLegacyInputs[binding.Input] = boundInputValue;
            }
        }

        // Each producer binding reads its value from the derived section, and again only non-null
        // values are kept.
        var resolvedDerivedInputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var binding in preset.InputBindings.Where(binding => binding.Producer is not null))
        {
            if (!TryResolveDerivedInput(binding, rawDerived, out var derivedInputValue, out var derivedInputError))
            {
                return (null, BuildCalreroTaskFailure(
                    derivedInputError!,
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: outputVaultId));
            }

            if (derivedInputValue is not null)
            {
                resolvedDerivedInputs[binding.Input] = derivedInputValue;
            }
        }

        // Each legacy mapping applied below is recorded here and later written into the metadata
        // as a deprecated mapping.
        var compatibilityDiagnostics = new List<string>();
        if (resolvedLegacyInputs.TryGetValue("researchDirection", out var legacyResearchDirection))
        {
            // This overwrites any ResearchDirection already on the request, and the as-cast gives
            // null when the resolved value is not a string.
            request.ResearchDirection = legacyResearchDirection as string;
            compatibilityDiagnostics.Add("ResearchDirection->inputs.researchDirection");
        }

        if (resolvedLegacyInputs.TryGetValue("repositoryUrls", out var legacyRepositoryUrls))
        {
            // The as-cast gives null unless the resolved value is exactly a List<string>, so
            // another shape clears RepositoryUrls.
            request.RepositoryUrls = legacyRepositoryUrls as List<string>;
            compatibilityDiagnostics.Add("RepositoryUrls->inputs.repositoryUrls");
        }

        // A hero id from inputs is used only when the request has none, so an explicit HeroId
        // always wins.
        if (resolvedLegacyInputs.TryGetValue(ChatHeroIdMetadataKey, out var legacyHeroIdValue)
            && legacyHeroIdValue is string legacyHeroId
            && string.IsNullOrWhiteSpace(request.HeroId))
        {
            request.HeroId = legacyHeroId;
        }

        // Hero checks run only when a hero id remains after normalization; otherwise no agent
        // family is passed to prompt selection.
        var normalizedHeroId = NormalizeOptionalText(request.HeroId);
        string? selectedPresetTaskHeroAgentFamily = null;
        if (!string.IsNullOrWhiteSpace(normalizedHeroId))
        {
            // The check returns a message when the hero cannot run this preset, and null when it
            // can.
            var compatibilityFailure = await ValidatePresetTaskHeroCompatibilityAsync(
                preset,
                normalizedHeroId,
                cancellationToken);
            if (compatibilityFailure is not null)
            {
                return (null, BuildCalreroTaskFailure(
                    compatibilityFailure,
                    targetType: normalizedTargetType,
                    vaultId: request.VaultId,
                    outputVaultId: outputVaultId));
            }

            // The agent family found here steers prompt selection below, and the normalized id is
            // written back to the request.
            selectedPresetTaskHeroAgentFamily = await ResolvePresetTaskHeroAgentFamilyAsync(
                normalizedHeroId,
                cancellationToken);
            request.HeroId = normalizedHeroId;
        }

        // A non-null error means the scene section gave a key the preset does not accept.
        var resolvedSceneKey = ResolveSceneKey(preset, rawScene, out var sceneKeyError);
        if (sceneKeyError is not null)
        {
            return (null, BuildCalreroTaskFailure(
                sceneKeyError,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }

        // Repositories are resolved from the raw targets together with the parsed scopes; the
        // failure message is used only when Success is false.
        var repositoryResolution = await TryResolveTargetRepositoriesAsync(
            preset,
            request.ProjectId,
            rawTargets,
            targetScopes,
            cancellationToken);
        var targetRepositories = repositoryResolution.Repositories;
        var repositoryResolutionError = repositoryResolution.FailureMessage;
        if (!repositoryResolution.Success)
        {
            return (null, BuildCalreroTaskFailure(
                repositoryResolutionError!,
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId));
        }
        // A non-null access type means a select-all scope is in force, which changes the scope
        // markdown and the select-all prompt parameters; the fallback flag is only recorded in
        // metadata.
        var selectAllAccessType = repositoryResolution.SelectAllAccessType;
        var selectAllScopeFallbackUsed = repositoryResolution.SelectAllFallback;

        // Requirements are checked after every input check, so input errors are reported first,
        // and all failed requirements are returned together.
        var requirementCheck = await _presetTaskRequirementCheckService.CheckAsync(preset, cancellationToken);
        var failedRequirements = requirementCheck.Requirements
            .Where(requirement => !requirement.Passed)
            .ToList();
        if (failedRequirements.Count > 0)
        {
            return (null, BuildCalreroTaskFailure(
                BuildPresetTaskRequirementFailureMessage(failedRequirements),
                targetType: normalizedTargetType,
                vaultId: request.VaultId,
                outputVaultId: outputVaultId,
                failedRequirements: failedRequirements));
        }

        // An explicit PresetTaskLocale wins; otherwise a locale is derived from PromptId, and the
        // preset then settles the locale it will use.
        var requestedPresetTaskLocale = preset.ResolvePromptLocale(
            NormalizeOptionalText(request.PresetTaskLocale) ?? ResolvePresetTaskLocale(request.PromptId));
        // Title and description use the requested locale, while the prompt key, stored locale and
        // scope markdown use the locale of this selection.
        var promptSelection = preset.ResolvePromptSelection(requestedPresetTaskLocale, selectedPresetTaskHeroAgentFamily);

        // This applies only when select-all is active and the client sent a targetScopeMarkdown
        // value; that value is replaced by markdown built from the resolved repositories.
        if (selectAllAccessType is not null && resolvedDerivedInputs.ContainsKey("targetScopeMarkdown"))
        {
            resolvedDerivedInputs["targetScopeMarkdown"] = BuildTargetScopeMarkdown(targetRepositories, promptSelection.Locale);
        }

        // These three base parameters are always present, whatever bindings the preset declares.
        var promptParameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["presetTaskId"] = preset.Id,
            ["presetTaskTitle"] = preset.ResolveText(
                requestedPresetTaskLocale,
                preset.Panel.Title,
                preset.Title),
            ["presetTaskDescription"] = preset.ResolveText(
                requestedPresetTaskLocale,
                preset.Panel.Description,
                preset.Description)
        };

        // Each binding with a PromptParameter takes its value from one source: derived inputs, the
        // scene key, or plain inputs. A missing value leaves the parameter unset. The loop that
        // fills metadata further down follows the same order.
        foreach (var binding in preset.InputBindings)
        {
            if (string.IsNullOrWhiteSpace(binding.PromptParameter))
            {
                continue;
            }

            if (binding.Producer is not null)
            {
                if (resolvedDerivedInputs.TryGetValue(binding.Input, out var derivedValue))
                {
                    promptParameters[binding.PromptParameter] = derivedValue;
                }

                continue;
            }

            if (string.Equals(binding.Input, "sceneKey", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(resolvedSceneKey))
                {
                    promptParameters[binding.PromptParameter] = resolvedSceneKey;
                }

                continue;
            }

            if (resolvedLegacyInputs.TryGetValue(binding.Input, out var compatibilityInputValue))
            {
                promptParameters[binding.PromptParameter] = compatibilityInputValue;
            }
        }

        // A null access type defaults to write, and isRoot marks the repository whose path is ".";
        // the metadata copy below leaves isRoot out.
        promptParameters["targetRepositories"] = targetRepositories
            .Select(repository => new Dictionary<string, object?>
            {
                ["path"] = repository.Path,
                ["name"] = repository.Name,
                ["displayName"] = repository.DisplayName,
                ["accessType"] = repository.AccessType ?? VaultAccessWrite,
                ["isRoot"] = string.Equals(repository.Path, ".", StringComparison.Ordinal)
            })
            .ToList();

        // True only when a select-all scope resolved an access type.
        promptParameters["targetRepositoriesSelectAll"] = selectAllAccessType is not null;

        // An empty string instead of null when there is no select-all, so the parameter always has
        // a string value.
        promptParameters["targetRepositoriesScopeAccess"] = selectAllAccessType ?? string.Empty;

        // "presetTaskId" and "calreroTaskPresetTaskId" both hold the same id. The locale recorded
        // here is the one selected, which may differ from the one requested.
        var taskPromptMetadata = new Dictionary<string, object?>
        {
            ["presetTaskId"] = preset.Id,
            ["calreroTaskPresetTaskId"] = preset.Id,
            ["calreroTaskPresetTaskLocale"] = promptSelection.Locale,
            ["calreroTaskPresetTaskVersion"] = preset.Version,
            ["calreroTaskPresetTaskGroupId"] = preset.GroupId,
            ["calreroTaskPresetTaskSourceKind"] = preset.SourceKind,
            ["calreroTaskPresetTaskPromptStrategy"] = promptSelection.Strategy,
            ["calreroTaskPresetTaskPromptUsedFallback"] = promptSelection.UsedFallback,
            ["calreroTaskPresetTaskInput"] = new Dictionary<string, object?>
            {
                ["inputs"] = resolvedLegacyInputs,
                ["targets"] = new Dictionary<string, object?>
                {
                    ["targetRepositories"] = targetRepositories
                        .Select(repository => new Dictionary<string, object?>
                        {
                            ["path"] = repository.Path,
                            ["name"] = repository.Name,
                            ["displayName"] = repository.DisplayName,
                            ["accessType"] = repository.AccessType ?? VaultAccessWrite
                        })
                        .ToList()
                },
                ["scene"] = string.IsNullOrWhiteSpace(resolvedSceneKey)
                    ? null
                    : new Dictionary<string, object?>
                    {
                        ["sceneKey"] = resolvedSceneKey
                    },
                ["derived"] = resolvedDerivedInputs
            }
        };

        // The casts hold because calreroTaskPresetTaskInput is always built above as a
        // Dictionary<string, object?>. Target scopes and file inputs are added only when they are
        // present.
        if (targetScopes.Count > 0)
        {
            ((Dictionary<string, object?>)taskPromptMetadata["calreroTaskPresetTaskInput"])!["targetScopes"] = targetScopes
                .ToDictionary(
                    pair => pair.Key,
                    pair => (object?)new Dictionary<string, object?>
                    {
                        // Each scope keeps only its mode and access type in the metadata.
                        ["mode"] = pair.Value.Mode,
                        ["accessType"] = pair.Value.AccessType
                    });
        }

        // The key is written only when the fallback was used, so readers must treat its absence as
        // false.
        if (selectAllScopeFallbackUsed)
        {
            taskPromptMetadata["targetRepositoryScopeFallback"] = true;
        }

        // File inputs are stored by key with their path and template, and only when at least one
        // was resolved.
        if (fileInputReferences.Count > 0)
        {
            ((Dictionary<string, object?>)taskPromptMetadata["calreroTaskPresetTaskInput"])!["fileInputs"] = fileInputReferences
                .ToDictionary(
                    reference => reference.Key,
                    reference => (object?)new Dictionary<string, object?>
                    {
                        ["path"] = reference.Path,
                        ["template"] = reference.Template
                    });
        }

        // Each mapping becomes an entry with code "legacy-input-mapped" and deprecated set to
        // true.
        if (compatibilityDiagnostics.Count > 0)
        {
            taskPromptMetadata["calreroTaskCompatibilityDiagnostics"] = compatibilityDiagnostics
                .Select(mapping => new Dictionary<string, object?>
                {
                    ["code"] = "legacy-input-mapped",
                    ["mapping"] = mapping,
                    ["deprecated"] = true
                })
                .ToList();
        }

        // The variant and agent family keys are added only when the prompt selection has a
        // non-blank value.
        if (!string.IsNullOrWhiteSpace(promptSelection.VariantId))
        {
            taskPromptMetadata["calreroTaskPresetTaskPromptVariantId"] = promptSelection.VariantId;
        }

        if (!string.IsNullOrWhiteSpace(promptSelection.AgentFamily))
        {
            taskPromptMetadata["calreroTaskPresetTaskAgentFamily"] = promptSelection.AgentFamily;
        }

        // Like the prompt loop, but keyed by MetadataKey; because the indexer is used, a
        // MetadataKey equal to a key set above replaces that value.
        foreach (var binding in preset.InputBindings)
        {
            if (string.IsNullOrWhiteSpace(binding.MetadataKey))
            {
                continue;
            }

            if (binding.Producer is not null)
            {
                if (resolvedDerivedInputs.TryGetValue(binding.Input, out var derivedValue))
                {
                    taskPromptMetadata[binding.MetadataKey] = derivedValue;
                }

                continue;
            }

            if (string.Equals(binding.Input, "sceneKey", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(resolvedSceneKey))
                {
                    taskPromptMetadata[binding.MetadataKey] = resolvedSceneKey;
                }

                continue;
            }

            if (resolvedLegacyInputs.TryGetValue(binding.Input, out var compatibilityInputValue))
            {
                taskPromptMetadata[binding.MetadataKey] = compatibilityInputValue;
            }
        }

        // A resolved scene key is also stored under this fixed key, whether or not a binding maps
        // it.
        if (!string.IsNullOrWhiteSpace(resolvedSceneKey))
        {
            taskPromptMetadata["calreroTaskSceneKey"] = resolvedSceneKey;
        }

        // The prompt key joins the preset id and the selected locale. For example, id "audit" with
        // locale "en" gives "task-preset.audit.en".
        return (
            new ResolvedPresetTaskRequest(
                preset,
                "task-preset." + preset.Id + "." + promptSelection.Locale,
                promptSelection.Locale,
                promptSelection.AgentFamily,
                promptSelection,
                promptParameters,
                taskPromptMetadata,
                targetRepositories),
            null);
    }
}
