/*
 * Validates and normalizes the inputs of a session-creation request and turns them into session
 * metadata for preset tasks and chat sessions. Target repositories are deduplicated by path,
 * access types are reduced to read or write, and draft image links in message content are checked
 * against the declared draft image refs. Each preset-task input binding is read from a JSON inputs
 * object and becomes either a typed value or a failure message. The builders then merge the
 * resolved preset task, vaults, repositories and rendered target projects into one JSON metadata
 * string. Several thin wrappers pass the service's injected repositories, grain factory and logger
 * on to SessionCreationSupport and TargetProjectRenderResolver.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.DTOs;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Replaces the whole chat-binding object with a new one that holds only the hero id, so any
    /// keys stored under the old binding are lost. Other root keys are kept. Example: heroId "h1"
    /// sets root[ChatBindingMetadataKey] to an object whose only entry is ChatHeroIdMetadataKey =
    /// "h1".
    /// </summary>
    private static string UpsertChatBindingMetadata(string metadata, string heroId)
    {
        // A blank hero id returns the metadata string exactly as given, without parsing it.
        if (string.IsNullOrWhiteSpace(heroId))
        {
            return metadata;
        }

        var root = SessionCreationSupport.ParseMetadataObject(metadata);
        var chatBinding = new JsonObject();
        if (!string.IsNullOrWhiteSpace(heroId))
        {
            chatBinding[ChatHeroIdMetadataKey] = heroId;
        }

        root[ChatBindingMetadataKey] = chatBinding;
        return root.ToJsonString();
    }

    /// <summary>
    /// A missing or blank access type defaults to write access. Otherwise the trimmed, lowercased
    /// value must equal one of the two constants exactly. Any other value throws, which rejects the
    /// whole request.
    /// </summary>
    private static string NormalizeTargetRepositoryAccessType(string? accessType)
    {
        if (string.IsNullOrWhiteSpace(accessType))
        {
            return VaultAccessWrite;
        }

        return accessType.Trim().ToLowerInvariant()
            switch
            {
                VaultAccessRead => VaultAccessRead,
                VaultAccessWrite => VaultAccessWrite,
                _ => throw new SessionCreationRequestException($"Unsupported target repository accessType '{accessType}'. Expected 'read' or 'write'.")
            };
    }

    /// <summary>
    /// Deduplicates entries by path, ignoring case, and the last entry wins. A later duplicate
    /// replaces the earlier data and takes the later position. Example: paths "A", "b", "a" give
    /// [b, a], where the "a" result carries the third entry's data.
    /// </summary>
    private List<TargetRepositoryDto> NormalizeTargetRepositories(IReadOnlyList<TargetRepositoryDto>? targetRepositories)
    {
        // Null or empty input returns a new empty list, never null.
        if (targetRepositories == null || targetRepositories.Count == 0)
        {
            return [];
        }

        var normalizedByPath = new Dictionary<string, TargetRepositoryDto>(StringComparer.OrdinalIgnoreCase);
        var orderedPaths = new List<string>();

        foreach (var repository in targetRepositories)
        {
            // One entry without a usable path aborts the whole call, so a partially normalized
            // list is never returned.
            var normalizedPath = NormalizeOptionalText(repository.Path);
            if (normalizedPath == null)
            {
                throw new SessionCreationRequestException("Each target repository must include a valid path.");
            }

            // Name falls back to the display name and then to the path, and DisplayName falls back
            // to the resolved name. An entry that has only a path therefore gets that path as both
            // Name and DisplayName.
            var normalizedName = NormalizeOptionalText(repository.Name)
                                 ?? NormalizeOptionalText(repository.DisplayName)
                                 ?? normalizedPath;
            var normalizedDisplayName = NormalizeOptionalText(repository.DisplayName) ?? normalizedName;
            var normalizedRepository = new TargetRepositoryDto
            {
                Path = normalizedPath,
                Name = normalizedName,
                DisplayName = normalizedDisplayName,
                AccessType = NormalizeTargetRepositoryAccessType(repository.AccessType)
            };

            // Removes the earlier position with the same case-insensitive comparison that the
            // dictionary uses, so each path appears only once in orderedPaths, at its latest
            // position.
            if (normalizedByPath.ContainsKey(normalizedPath))
            {
                orderedPaths.RemoveAll(path => string.Equals(path, normalizedPath, StringComparison.OrdinalIgnoreCase));
            }

            normalizedByPath[normalizedPath] = normalizedRepository;
            orderedPaths.Add(normalizedPath);
        }

        // Each ordered path finds its entry through the case-insensitive dictionary, so the stored
        // key's casing does not matter here.
        return orderedPaths
            .Select(path => normalizedByPath[path])
            .ToList();
    }

    /// <summary>
    /// Wraps a single message as a NotFound result whose payload has one "error" entry.
    /// </summary>
    private static CalreroTaskSessionCreationResult BuildCalreroTaskNotFound(string error)
    {
        return CalreroTaskSessionCreationResult.NotFound(new Dictionary<string, object?>
        {
            ["error"] = error
        });
    }

    /// <summary>
    /// Passes the injected project repository and specs service to the shared normalizer, so every
    /// caller here uses the same dependencies.
    /// </summary>
    private Task<List<NormalizedTargetProject>> NormalizeTargetProjectsAsync(
        Guid ownerProjectId,
        IReadOnlyList<TargetProjectReferenceDto>? targetProjects)
    {
        return SessionCreationSupport.NormalizeTargetProjectsAsync(
            _projectRepository,
            _monoSpecsService,
            ownerProjectId,
            targetProjects);
    }

    /// <summary>
    /// Resolves how each normalized target project is rendered, using the project repository, the
    /// repository resolver and the service logger.
    /// </summary>
    private Task<List<RenderedTargetProject>> ResolveRenderedTargetProjectsAsync(
        IReadOnlyList<NormalizedTargetProject> projects)
    {
        return TargetProjectRenderResolver.ResolveAsync(
            _projectRepository,
            _selectAllRepositoryResolver,
            _logger,
            projects);
    }

    /// <summary>
    /// Creates the session through the grain factory's session manager rather than directly.
    /// </summary>
    private Task<SessionCreationResult> CreateSessionThroughManagerAsync(SessionCreateCommand command)
    {
        return SessionCreationSupport.CreateSessionThroughManagerAsync(_grainFactory, command);
    }

    /// <summary>
    /// calreroTaskContext.ProjectId must be set, because reading .Value on an empty Guid? throws.
    /// The id is written in "D" format, hyphenated 32-digit text.
    /// </summary>
    private static CalreroTaskPreDispatchContext BuildPreDispatchContext(
        string sessionId,
        string workingDirectory,
        CalreroTaskContextResult calreroTaskContext)
    {
        return new CalreroTaskPreDispatchContext(
            sessionId,
            workingDirectory,
            calreroTaskContext.ProjectId!.Value.ToString("D"),
            calreroTaskContext.ProjectPath);
    }

    /// <summary>
    /// A UserFriendlyException from the image service is rethrown as
    /// SessionCreationRequestException with the same message, so callers treat image problems as
    /// request errors. Other exceptions pass through unchanged.
    /// </summary>
    private async Task<List<SessionMessageImageRefDto>?> NormalizeChatImageReferencesAsync(
        SessionId sessionId,
        List<SessionMessageImageRefDto>? imageRefs,
        Guid? ownerUserId)
    {
        try
        {
            return await _imagesDomainService.NormalizeImageReferencesForSessionAsync(
                sessionId.Value,
                imageRefs,
                ownerUserId);
        }
        catch (UserFriendlyException exception)
        {
            throw new SessionCreationRequestException(exception.Message);
        }
    }

    /// <summary>
    /// Every image URL in the content whose ownerId group starts with "draft-" must appear among
    /// the CalreroImageUrl values of draftImageRefs. The first missing URL throws. Content with no
    /// draft links passes even when draftImageRefs is null.
    /// </summary>
    public static void ValidateDraftImageLinks(string? content, IReadOnlyList<SessionMessageImageRefDto>? draftImageRefs)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return;
        }

        // Compares the full matched URL, not just the owner id, so a draft link with a different
        // path fails.
        var referencedDraftLinks = SessionCreationSupport.CalreroImageUrlRegex.Matches(content)
            .Where(match => match.Groups["ownerId"].Value.StartsWith("draft-", StringComparison.OrdinalIgnoreCase))
            .Select(match => match.Value)
            .ToList();

        if (referencedDraftLinks.Count == 0)
        {
            return;
        }

        // A null list counts as empty. Null entries and blank URLs are skipped, and the remaining
        // URLs are trimmed and compared without regard to case.
        var knownDraftLinks = (draftImageRefs ?? Array.Empty<SessionMessageImageRefDto>())
            .Where(imageRef => imageRef != null && !string.IsNullOrWhiteSpace(imageRef.CalreroImageUrl))
            .Select(imageRef => imageRef.CalreroImageUrl.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var referencedDraftLink in referencedDraftLinks)
        {
            if (!knownDraftLinks.Contains(referencedDraftLink))
            {
                throw new SessionCreationRequestException($"Draft image link '{referencedDraftLink}' is invalid or missing from draftImageRefs.");
            }
        }
    }

    /// <summary>
    /// An empty list gives null rather than "[]", so callers can leave the metadata out entirely.
    /// </summary>
    private static string? SerializeChatImageRefs(IReadOnlyList<SessionMessageImageRefDto> imageRefs)
    {
        return imageRefs.Count > 0
            ? JsonSerializer.Serialize(imageRefs)
            : null;
    }

    /// <summary>
    /// Returns null when there are no images. Otherwise it returns a dictionary with a single
    /// chatImageRefs key that holds the serialized JSON array.
    /// </summary>
    public static Dictionary<string, string>? BuildChatImageRefsMetadata(IReadOnlyList<SessionMessageImageRefDto> imageRefs)
    {
        var serializedImageRefs = SerializeChatImageRefs(imageRefs);
        return serializedImageRefs == null
            ? null
            : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["chatImageRefs"] = serializedImageRefs
            };
    }

    /// <summary>
    /// Writes to the case-insensitive dictionary in a fixed order, and later writes overwrite
    /// earlier ones. The fixed keys come first, then copied preset metadata (which can replace keys
    /// such as projectId), then the resolved repository path, vaults, target repositories and
    /// target projects. Moving these steps changes which value wins when names collide.
    /// </summary>
    private static string BuildNormalSessionPresetMetadata(
        ResolvedPresetTaskRequest resolvedPresetTask,
        string effectivePromptId,
        string projectId,
        string projectName,
        string projectPath,
        string workingDirectory,
        string? effectiveRepositoryPath,
        string? outputVaultId,
        string? outputVaultName,
        string? outputVaultType,
        string? outputVaultPath,
        IReadOnlyList<ResearchReferenceVaultSummary> resolvedReferenceVaults,
        IReadOnlyList<RenderedTargetProject> renderedTargetProjects)
    {
        var metadata = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["promptId"] = effectivePromptId,
            ["projectId"] = projectId,
            ["projectName"] = projectName,
            ["projectPath"] = projectPath,
            ["workingDirectory"] = workingDirectory,
            ["presetTaskId"] = resolvedPresetTask.Definition.Id,
            ["presetTaskLocale"] = resolvedPresetTask.PromptLocale,
            ["presetTaskVersion"] = resolvedPresetTask.Definition.Version,
            ["presetTaskGroupId"] = resolvedPresetTask.Definition.GroupId,
            ["presetTaskSourceKind"] = resolvedPresetTask.Definition.SourceKind
        };

        // The calreroTask key takes precedence. The autoTask key is read only when the calreroTask one
        // is absent.
        if (resolvedPresetTask.Metadata.TryGetValue("calreroTaskPresetTaskInput", out var presetTaskInput) ||
            resolvedPresetTask.Metadata.TryGetValue("autoTaskPresetTaskInput", out presetTaskInput))
        {
            metadata["presetTaskInput"] = presetTaskInput;
        }
        // Skips keys with either preset-task prefix, including the two input keys handled just
        // above. Every other key is copied as it is.
        foreach (var pair in resolvedPresetTask.Metadata)
        {
            if (!pair.Key.StartsWith("calreroTaskPresetTask", StringComparison.OrdinalIgnoreCase) &&
                !pair.Key.StartsWith("autoTaskPresetTask", StringComparison.OrdinalIgnoreCase))
            {
                metadata[pair.Key] = pair.Value;
            }
        }

        // The resolved repository path is recorded only when it is non-blank.
        if (!string.IsNullOrWhiteSpace(effectiveRepositoryPath))
        {
            metadata["presetTaskResolvedRepositoryPath"] = effectiveRepositoryPath;
        }

        // Adds the output vault object when any of id, name or type is non-blank. A physical path
        // alone does not add it, but the path is included when the object is written.
        if (!string.IsNullOrWhiteSpace(outputVaultId) ||
            !string.IsNullOrWhiteSpace(outputVaultName) ||
            !string.IsNullOrWhiteSpace(outputVaultType))
        {
            metadata["presetTaskOutputVault"] = new Dictionary<string, object?>
            {
                ["id"] = outputVaultId,
                ["name"] = outputVaultName,
                ["type"] = outputVaultType,
                ["physicalPath"] = outputVaultPath
            };
        }

        // Each reference vault becomes a plain dictionary so it serializes as a JSON object with
        // fixed key names.
        if (resolvedReferenceVaults.Count > 0)
        {
            metadata["presetTaskReferenceVaults"] = resolvedReferenceVaults
                .Select(referenceVault => new Dictionary<string, object?>
                {
                    ["id"] = referenceVault.Id,
                    ["name"] = referenceVault.Name,
                    ["type"] = referenceVault.Type,
                    ["physicalPath"] = referenceVault.PhysicalPath,
                    ["accessType"] = referenceVault.AccessType
                })
                .ToList();
        }

        if (resolvedPresetTask.TargetRepositories.Count > 0)
        {
            // A repository with a null access type is written as write access, which matches the
            // default in NormalizeTargetRepositoryAccessType.
            metadata["targetRepositories"] = resolvedPresetTask.TargetRepositories
                .Select(repository => new Dictionary<string, object?>
                {
                    ["path"] = repository.Path,
                    ["name"] = repository.Name,
                    ["displayName"] = repository.DisplayName,
                    ["accessType"] = repository.AccessType ?? VaultAccessWrite
                })
                .ToList();
        }

        if (renderedTargetProjects.Count > 0)
        {
            // Each rendered project writes its own metadata and receives its repository-scope
            // fallback.
            metadata["targetProjects"] = renderedTargetProjects
                .Select(project => project.Project.ToMetadata(project.RepositoryScopeFallback))
                .ToList();
        }

        return JsonSerializer.Serialize(metadata);
    }

    /// <summary>
    /// Returns an error message, or null when the hero is compatible or cannot be checked. Only the
    /// first agent requirement is considered. No agent requirement, a universal one, or a heroId
    /// that is not a Guid all return null before any lookup.
    /// </summary>
    private async Task<string?> ValidatePresetTaskHeroCompatibilityAsync(
        PresetTaskDefinition definition,
        string? heroId,
        CancellationToken cancellationToken)
    {
        var agentRequirement = definition.Requirements.FirstOrDefault(requirement => requirement.IsAgentRequirement);
        if (agentRequirement == null
            || agentRequirement.IsUniversalAgentRequirement
            || !Guid.TryParse(heroId, out var heroGuid))
        {
            return null;
        }

        var hero = await _heroRepository.FindAsync(HeroId.From(heroGuid), cancellationToken: cancellationToken);
        // An enabled hero whose provider is compatibility-only is rejected before the
        // requirement's own Supports check runs.
        if (hero != null && hero.IsEnabled && AIProviderTypeExtensions.IsCompatibilityOnlyProviderType(hero.ExecutorType))
        {
            return $"Selected hero '{hero.Name}' uses a provider that is no longer supported.";
        }

        // A hero that is missing or disabled passes this check, and so does one whose executor
        // type the requirement supports.
        if (hero == null
            || !hero.IsEnabled
            || agentRequirement.Supports(hero.ExecutorType))
        {
            return null;
        }

        // Sorts the family names ordinally so the same requirement always produces the same
        // message text.
        var supportedFamilies = string.Join(", ", agentRequirement.AgentFamilies.OrderBy(value => value, StringComparer.Ordinal));
        return
            $"Selected hero '{hero.Name}' is incompatible with preset task '{definition.Id}'. Compatible agents: {supportedFamilies}.";
    }

    /// <summary>
    /// Gives the agent family only for an existing, enabled hero. An unparsable id, a missing hero
    /// or a disabled hero all give null.
    /// </summary>
    private async Task<string?> ResolvePresetTaskHeroAgentFamilyAsync(
        string? heroId,
        CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(heroId, out var heroGuid))
        {
            return null;
        }

        var hero = await _heroRepository.FindAsync(HeroId.From(heroGuid), cancellationToken: cancellationToken);
        return hero is { IsEnabled: true }
            ? PresetTaskAgentFamilies.Resolve(hero.ExecutorType)
            : null;
    }

    /// <summary>
    /// Takes the failure text from the lookup. Diagnostics are attached only when the lookup found
    /// a disabled definition.
    /// </summary>
    private CalreroTaskSessionCreationResult BuildUnavailablePresetTaskFailure(
        PresetTaskCatalogLookupResult lookup,
        string normalizedTargetType,
        string? outputVaultId,
        string? vaultId)
    {
        var message = lookup.BuildUnavailableMessage();
        return BuildCalreroTaskFailure(
            message,
            workingDirectory: null,
            targetType: normalizedTargetType,
            vaultId: vaultId,
            outputVaultId: outputVaultId,
            presetTaskDiagnostics: lookup.DisabledDefinition?.Diagnostics);
    }

    /// <summary>
    /// Resolves one binding from the inputs object. It returns true with a null value for an absent
    /// optional field, and false with a message on any rule violation. The checks run in this
    /// order: command-catalog parameter, then a binding with no matching field definition, then the
    /// field's declared value type.
    /// </summary>
    private bool TryResolveBoundInput(
        PresetTaskDefinition definition,
        PresetTaskInputBindingDefinition binding,
        JsonElement inputsElement,
        out object? normalizedValue,
        out string? failureMessage)
    {
        normalizedValue = null;
        failureMessage = null;

        var fieldDefinition = FindFieldByOutput(definition, binding.Input);
        var sourceKey = binding.Input;
        // Aliases are tried only when the primary key is absent, and the first alias present is
        // used. A present primary key always wins.
        if (!TryGetJsonProperty(inputsElement, sourceKey, out var element))
        {
            var matchedAlias = (binding.Aliases ?? Array.Empty<string>()).FirstOrDefault(candidate =>
                TryGetJsonProperty(inputsElement, candidate, out _));
            if (matchedAlias != null)
            {
                sourceKey = matchedAlias;
                TryGetJsonProperty(inputsElement, sourceKey, out element);
            }
        }

        // An Undefined kind means neither the key nor any alias was found.
        if (element.ValueKind == JsonValueKind.Undefined)
        {
            if (binding.Required)
            {
                failureMessage = $"Preset task field '{binding.Input}' is required.";
                return false;
            }

            return true;
        }

        // The command-catalog parameter must be a non-empty list of catalog command ids. The
        // Required flag is not consulted, so an empty selection always fails here.
        if (definition.CommandCatalog != null &&
            string.Equals(definition.CommandCatalog.ParameterId, binding.Input, StringComparison.OrdinalIgnoreCase))
        {
            var commandIds = NormalizeStringArray(element);
            if (commandIds == null || commandIds.Count == 0)
            {
                failureMessage = $"Preset task field '{binding.Input}' requires at least one command selection.";
                return false;
            }

            // In "single" mode exactly one id is allowed. For example, ["a","b"] fails even when
            // both ids are known.
            if (string.Equals(definition.CommandCatalog.SelectionMode, "single", StringComparison.OrdinalIgnoreCase) &&
                commandIds.Count != 1)
            {
                failureMessage = $"Preset task field '{binding.Input}' only supports a single command selection.";
                return false;
            }

            var allowedCommandIds = definition.CommandCatalog.Commands
                .Select(command => command.Id)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var invalidCommandId = commandIds.FirstOrDefault(commandId => !allowedCommandIds.Contains(commandId));
            if (invalidCommandId != null)
            {
                failureMessage = $"Preset task field '{binding.Input}' has unsupported command '{invalidCommandId}'.";
                return false;
            }

            normalizedValue = commandIds;
            return true;
        }

        // A binding with no field definition is normalized generically. It fails only when it is
        // required and the value normalizes to null.
        if (fieldDefinition == null)
        {
            normalizedValue = NormalizeScalarOrArrayValue(element);
            if (binding.Required && normalizedValue == null)
            {
                failureMessage = $"Preset task field '{binding.Input}' is required.";
                return false;
            }

            return true;
        }

        switch (fieldDefinition.ValueType)
        {
            // Only JSON true or false is accepted. A string such as "true" is rejected.
            case "boolean":
                if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                {
                    failureMessage = $"Preset task field '{binding.Input}' must be a boolean.";
                    return false;
                }

                normalizedValue = element.GetBoolean();
                return true;
            // The value must be a JSON array. A null result from NormalizeStringArray means it
            // held entries that are not strings. An empty array is allowed unless the binding is
            // required.
            case "multiple":
                if (element.ValueKind != JsonValueKind.Array)
                {
                    failureMessage = $"Preset task field '{binding.Input}' must be an array.";
                    return false;
                }

                normalizedValue = NormalizeStringArray(element);
                if (normalizedValue == null)
                {
                    failureMessage = $"Preset task field '{binding.Input}' must contain only strings.";
                    return false;
                }

                if (binding.Required &&
                    normalizedValue is List<string> { Count: 0 })
                {
                    failureMessage = $"Preset task field '{binding.Input}' requires at least one selection.";
                    return false;
                }

                return true;
            // The value must be a JSON string. It is then normalized, and a required field that
            // normalizes to null fails.
            case "single":
                if (element.ValueKind != JsonValueKind.String)
                {
                    failureMessage = $"Preset task field '{binding.Input}' must be a string.";
                    return false;
                }

                normalizedValue = NormalizeOptionalText(element.GetString());
                if (binding.Required && normalizedValue == null)
                {
                    failureMessage = $"Preset task field '{binding.Input}' is required.";
                    return false;
                }

                return true;
            default:
                // A url-list transform or value type on the binding takes precedence over the
                // field's renderer.
                if (string.Equals(binding.Transform, "url-list", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(binding.ValueType, "url-list", StringComparison.OrdinalIgnoreCase))
                {
                    // A value that is not a string is read as its raw JSON text.
                    var rawValue = element.ValueKind == JsonValueKind.String
                        ? element.GetString()
                        : element.ToString();
                    var normalized = NormalizeOptionalText(rawValue);
                    if (normalized == null)
                    {
                        if (binding.Required)
                        {
                            failureMessage = $"Preset task field '{binding.Input}' is required.";
                            return false;
                        }

                        return true;
                    }

                    // Splits on both CRLF and LF, so text with Windows line endings leaves no
                    // trailing carriage returns. The message lists every invalid entry rather than
                    // only the first.
                    var normalizedRepositoryUrls = NormalizeResearchRepositoryUrls(
                        normalized.Split(["\r\n", "\n"], StringSplitOptions.None));
                    var invalidRepositoryUrls = CollectInvalidResearchRepositoryUrls(normalizedRepositoryUrls);
                    if (invalidRepositoryUrls.Count > 0)
                    {
                        failureMessage = $"Preset task field '{binding.Input}' must contain absolute http/https URLs. Invalid entries: {string.Join(", ", invalidRepositoryUrls)}.";
                        return false;
                    }

                    normalizedValue = normalizedRepositoryUrls;
                    return true;
                }

                // Text, multiline-text and hero-override renderers keep the value as text. Objects
                // and arrays become their JSON text.
                if (string.Equals(fieldDefinition.Renderer, "text", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fieldDefinition.Renderer, "multiline-text", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fieldDefinition.Renderer, "hero-override", StringComparison.OrdinalIgnoreCase))
                {
                    var renderedText = NormalizeOptionalText(
                        element.ValueKind == JsonValueKind.String
                            ? element.GetString()
                            : element.ToString());
                    if (renderedText == null)
                    {
                        if (binding.Required)
                        {
                            failureMessage = $"Preset task field '{binding.Input}' is required.";
                            return false;
                        }

                        return true;
                    }

                    normalizedValue = renderedText;
                    return true;
                }

                // Any other field type falls back to the generic scalar-or-array normalization.
                normalizedValue = NormalizeScalarOrArrayValue(element);
                if (binding.Required && normalizedValue == null)
                {
                    failureMessage = $"Preset task field '{binding.Input}' is required.";
                    return false;
                }

                return true;
        }
    }

    /// <summary>
    /// A single failure reports type:name together with its message. Several failures report only
    /// the type:name pairs, and their messages are left out.
    /// </summary>
    private static string BuildPresetTaskRequirementFailureMessage(
        IReadOnlyList<PresetTaskRequirementCheckItem> failedRequirements)
    {
        if (failedRequirements.Count == 1)
        {
            var requirement = failedRequirements[0];
            return $"Preset task requirement '{requirement.Type}:{requirement.Name}' failed: {requirement.Message}";
        }

        var requirementSummary = string.Join(
            ", ",
            failedRequirements.Select(requirement => $"{requirement.Type}:{requirement.Name}"));
        return $"Preset task requirements failed: {requirementSummary}.";
    }

    /// <summary>
    /// A derived value is always reduced to text, whatever its JSON kind. An absent value and a
    /// blank value are treated the same way.
    /// </summary>
    private static bool TryResolveDerivedInput(
        PresetTaskInputBindingDefinition binding,
        JsonElement derivedElement,
        out object? normalizedValue,
        out string? failureMessage)
    {
        normalizedValue = null;
        failureMessage = null;

        if (!TryGetJsonProperty(derivedElement, binding.Input, out var element))
        {
            if (binding.Required)
            {
                failureMessage = $"Preset task derived field '{binding.Input}' is required.";
                return false;
            }

            return true;
        }

        var normalized = NormalizeOptionalText(
            element.ValueKind == JsonValueKind.String
                ? element.GetString()
                : element.ToString());
        if (normalized == null)
        {
            if (binding.Required)
            {
                failureMessage = $"Preset task derived field '{binding.Input}' is required.";
                return false;
            }

            return true;
        }

        normalizedValue = normalized;
        return true;
    }

    /// <summary>
    /// Returns null with no failure when the definition has no scene. Callers tell that case apart
    /// from a rejection by checking failureMessage.
    /// </summary>
    private string? ResolveSceneKey(
        PresetTaskDefinition definition,
        JsonElement sceneElement,
        out string? failureMessage)
    {
        failureMessage = null;
        if (definition.Scene == null)
        {
            return null;
        }

        var sceneKey = definition.Scene.DefaultSceneKey;
        // A sceneKey property that is present replaces the default even when it is blank. A blank
        // value then fails instead of falling back to the default.
        if (TryGetJsonProperty(sceneElement, "sceneKey", out var sceneKeyElement))
        {
            sceneKey = NormalizeOptionalText(sceneKeyElement.GetString()) ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(sceneKey))
        {
            failureMessage = "Preset task sceneKey is required.";
            return null;
        }

        // An empty registration list accepts any non-blank key. Otherwise the key must match a
        // registration, ignoring case.
        if (definition.Scene.Registrations.Count > 0 &&
            definition.Scene.Registrations.All(registration => !string.Equals(
                registration.SceneKey,
                sceneKey,
                StringComparison.OrdinalIgnoreCase)))
        {
            failureMessage = $"Preset task scene '{sceneKey}' is not supported.";
            return null;
        }

        return sceneKey;
    }

}
