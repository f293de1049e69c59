/*
 * Works out which repositories a preset task targets and renders them as a Markdown list, with
 * small JSON helpers for the request payload. ParseTargetScopes turns the request's target-scope
 * object into a map from selection id to select-all scope, and TryResolveTargetRepositoriesAsync
 * reads that map. With a matching scope, the project's repositories come from the select-all
 * resolver. Otherwise the explicit repository array is parsed and checked against the selection's
 * allowed access types. When that array is missing or empty and the selection's scope source is
 * "owner-project-repositories", the project root plus any mono-specs sub-repositories are used
 * instead.
 */
using System.IO;
using System.Text.Json;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed partial class CalreroTaskSessionCreationService : ICalreroTaskSessionCreationService, ITransientDependency
{
    /// <summary>
    /// Only the first selection of kind "repositories" is considered. The select-all path runs only
    /// when that selection exists, has an entry in targetScopes under its id, and its scope source
    /// is "owner-project-repositories". Any other combination takes the explicit-list path, with
    /// SelectAllFallback false.
    /// </summary>
    private async Task<TargetRepositoriesResolution> TryResolveTargetRepositoriesAsync(
        PresetTaskDefinition definition,
        Guid projectId,
        JsonElement targetsElement,
        IReadOnlyDictionary<string, TargetRepositoryScopeDto> targetScopes,
        CancellationToken cancellationToken)
    {
        PresetTaskTargetSelectionDefinition? repositorySelection = definition.TargetSelections.FirstOrDefault(
            selection => string.Equals(selection.Kind, "repositories", StringComparison.OrdinalIgnoreCase));
        if (repositorySelection == null || !targetScopes.TryGetValue(repositorySelection.Id, out TargetRepositoryScopeDto? targetScope)
            || !string.Equals(repositorySelection.ScopeSource, "owner-project-repositories", StringComparison.OrdinalIgnoreCase))
        {
            (bool isValid, List<TargetRepositoryDto> targetRepositories, string? failureMessage) = await TryResolveExplicitTargetRepositoriesAsync(
                definition,
                projectId,
                targetsElement,
                cancellationToken);
            return new TargetRepositoriesResolution(isValid, targetRepositories, failureMessage, SelectAllAccessType: null, SelectAllFallback: false);
        }

        // The project may come back null. That case is not checked here but is reported by the
        // resolver as ProjectMissing.
        Project? project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken);
        SelectAllRepositoryResolution resolution = await _selectAllRepositoryResolver.ResolveAsync(project, targetScope.AccessType);
        switch (resolution.Status)
        {
            case SelectAllRepositoryResolutionStatus.ProjectMissing:
                return new TargetRepositoriesResolution(
                    false,
                    new List<TargetRepositoryDto>(),
                    $"Project '{projectId}' does not exist.",
                    SelectAllAccessType: null,
                    SelectAllFallback: false);
            // A failed repository query does not fail the request. It falls back to the explicit
            // list and sets SelectAllFallback so callers can tell this result apart from a real
            // select-all.
            case SelectAllRepositoryResolutionStatus.QueryFailed:
                _logger.LogWarning(
                    "Select-all scope for target '{TargetId}' in project {ProjectId} fell back to the explicit list: {FailureMessage}",
                    repositorySelection.Id,
                    projectId,
                    resolution.FailureMessage);
                (bool degradedIsValid, List<TargetRepositoryDto> degradedTargetRepositories, string? degradedFailureMessage) = await TryResolveExplicitTargetRepositoriesAsync(
                    definition,
                    projectId,
                    targetsElement,
                    cancellationToken);
                return new TargetRepositoriesResolution(degradedIsValid, degradedTargetRepositories, degradedFailureMessage, SelectAllAccessType: null, SelectAllFallback: true);
            // Every status other than ProjectMissing and QueryFailed lands here and is treated as
            // a successful select-all using resolution.Repositories.
            default:
                List<TargetRepositoryDto> targetRepositories = NormalizeTargetRepositories(resolution.Repositories.ToList());
                // An empty select-all result fails only for a required selection. For an optional
                // one it returns success with an empty list and the scope's access type still set.
                if (targetRepositories.Count == 0 && repositorySelection.Required)
                {
                    return new TargetRepositoriesResolution(
                        false,
                        new List<TargetRepositoryDto>(),
                        $"Preset task target selection '{repositorySelection.Id}' must include at least one repository.",
                        SelectAllAccessType: null,
                        SelectAllFallback: false);
                }

                // On success the scope's access type is passed as SelectAllAccessType. Every other
                // path leaves it null.
                return new TargetRepositoriesResolution(
                    true,
                    targetRepositories,
                    FailureMessage: null,
                    targetScope.AccessType,
                    SelectAllFallback: false);
        }
    }

    /// <summary>
    /// Stops at the first bad property and returns the scopes gathered so far, so callers must
    /// check failureMessage rather than the returned map. A non-object element, such as an absent
    /// property's default value, yields an empty map with no error.
    /// </summary>
    private static Dictionary<string, TargetRepositoryScopeDto> ParseTargetScopes(
        PresetTaskDefinition definition,
        JsonElement targetScopesElement,
        out string? failureMessage)
    {
        // Keys ignore case, so the lookup by repositorySelection.Id in
        // TryResolveTargetRepositoriesAsync matches whatever casing the request used.
        var scopes = new Dictionary<string, TargetRepositoryScopeDto>(StringComparer.OrdinalIgnoreCase);
        failureMessage = null;
        if (targetScopesElement.ValueKind != JsonValueKind.Object)
        {
            return scopes;
        }

        foreach (JsonProperty property in targetScopesElement.EnumerateObject())
        {
            PresetTaskTargetSelectionDefinition? selection = definition.TargetSelections.FirstOrDefault(
                candidate => string.Equals(candidate.Id, property.Name, StringComparison.OrdinalIgnoreCase));
            // A property naming no selection, or a selection of another kind, is rejected rather
            // than ignored.
            if (selection == null || !string.Equals(selection.Kind, "repositories", StringComparison.OrdinalIgnoreCase))
            {
                failureMessage = $"Preset task target selection '{property.Name}' does not accept a select-all scope.";
                return scopes;
            }

            TargetRepositoryScopeDto? scope;
            try
            {
                // Each scope is deserialized from its own raw JSON with case-insensitive property
                // names. Malformed JSON is reported through the catch below instead of escaping
                // the method.
                scope = JsonSerializer.Deserialize<TargetRepositoryScopeDto>(
                    property.Value.GetRawText(),
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException ex)
            {
                failureMessage = $"Preset task target selection '{property.Name}' has an invalid select-all scope: {ex.Message}";
                return scopes;
            }

            string? scopeError = TargetRepositoryScopeDto.Validate(scope, $"presetTaskInput.targetScopes.{property.Name}");
            if (scopeError != null)
            {
                failureMessage = $"Preset task target selection '{property.Name}' has an invalid select-all scope: {scopeError}";
                return scopes;
            }

            // The access type is compared to the selection's allowed list ignoring case, so "Read"
            // passes where "read" is allowed.
            if (!selection.AllowedAccessTypes.Contains(scope!.AccessType, StringComparer.OrdinalIgnoreCase))
            {
                failureMessage = $"Preset task target selection '{property.Name}' does not allow accessType '{scope.AccessType}' for its select-all scope.";
                return scopes;
            }

            // Stored under the definition's id rather than the request's property name. Two
            // properties differing only in case overwrite each other, and the last one wins.
            scopes[selection.Id] = scope;
        }

        return scopes;
    }

    /// <summary>
    /// Returns an empty string for no repositories. Otherwise it returns a writable group, then a
    /// read-only group, each under a heading in the locale's language and separated by one blank
    /// line. Lines are joined with "\n" and there is no trailing newline.
    /// </summary>
    private static string BuildTargetScopeMarkdown(IReadOnlyList<TargetRepositoryDto> repositories, string locale)
    {
        if (repositories.Count == 0)
        {
            return string.Empty;
        }

        // Any locale starting with "zh", such as "zh-CN" or "ZH-tw", gets the Chinese headings,
        // and every other locale gets English.
        bool isChinese = locale.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
        // A null access type counts as "write". The comparison is exact and case-sensitive, so a
        // value such as "Write" or "admin" appears in neither group.
        var writable = repositories.Where(repository => (repository.AccessType ?? "write") == "write").ToList();
        var readOnly = repositories.Where(repository => (repository.AccessType ?? "write") == "read").ToList();

        static string BuildTargetScopeLine(TargetRepositoryDto repository)
        {
            // The label prefers DisplayName, then Name, then Path. For example, Path "libs/core"
            // with an empty DisplayName and Name "core" renders as "- `libs/core` (core)".
            string label = !string.IsNullOrWhiteSpace(repository.DisplayName)
                ? repository.DisplayName
                : !string.IsNullOrWhiteSpace(repository.Name) ? repository.Name : repository.Path;
            return $"- `{repository.Path}` ({label})";
        }

        var lines = new List<string>();
        if (writable.Count > 0)
        {
            lines.Add(isChinese ? "可写仓库：" : "Writable repositories:");
            lines.AddRange(writable.Select(BuildTargetScopeLine));
        }

        if (readOnly.Count > 0)
        {
            // The blank line is added only when a writable group precedes the read-only one, so a
            // read-only-only list starts directly with its heading.
            if (lines.Count > 0)
            {
                lines.Add(string.Empty);
            }

            lines.Add(isChinese ? "只读仓库：" : "Read-only repositories:");
            lines.AddRange(readOnly.Select(BuildTargetScopeLine));
        }

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Parses the caller-supplied repository array for the first "repositories" selection. It
    /// returns a validity flag, the normalized list and an error text, and the error text is null
    /// on success.
    /// </summary>
    private async Task<(bool IsValid, List<TargetRepositoryDto> TargetRepositories, string? FailureMessage)> TryResolveExplicitTargetRepositoriesAsync(
        PresetTaskDefinition definition,
        Guid projectId,
        JsonElement targetsElement,
        CancellationToken cancellationToken)
    {
        var targetRepositories = new List<TargetRepositoryDto>();

        PresetTaskTargetSelectionDefinition? repositorySelection = definition.TargetSelections.FirstOrDefault(
            selection => string.Equals(selection.Kind, "repositories", StringComparison.OrdinalIgnoreCase));
        // A definition with no repositories selection needs no targets, so this is a valid empty
        // result.
        if (repositorySelection == null)
        {
            return (true, targetRepositories, FailureMessage: null);
        }

        // The property is looked up by the selection id ignoring case. A missing property, or a
        // non-object targetsElement, takes this branch.
        if (!TryGetJsonProperty(targetsElement, repositorySelection.Id, out JsonElement repositoriesElement))
        {
            // For an owner-project scope, an absent list means the whole project: the root plus
            // any mono-specs sub-repositories.
            if (string.Equals(repositorySelection.ScopeSource, "owner-project-repositories", StringComparison.OrdinalIgnoreCase))
            {
                return await ResolveAllAgentsDocumentationRepositoriesAsync(projectId, cancellationToken);
            }

            if (repositorySelection.Required)
            {
                return (false, targetRepositories, $"Preset task target selection '{repositorySelection.Id}' is required.");
            }

            return (true, targetRepositories, FailureMessage: null);
        }

        try
        {
            // A present value that is not an array, including JSON null, is an error rather than
            // an empty selection.
            if (repositoriesElement.ValueKind != JsonValueKind.Array)
            {
                return (false, targetRepositories, $"Preset task target selection '{repositorySelection.Id}' must be an array.");
            }

            // The fallback to an empty list covers a null deserialization result, and the parsed
            // entries are then normalized before any counting.
            List<TargetRepositoryDto> parsedTargetRepositories = JsonSerializer.Deserialize<List<TargetRepositoryDto>>(
                repositoriesElement.GetRawText(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<TargetRepositoryDto>();
            targetRepositories = NormalizeTargetRepositories(parsedTargetRepositories);
        }
        catch (JsonException ex)
        {
            return (false, targetRepositories, $"Preset task target selection '{repositorySelection.Id}' could not be parsed: {ex.Message}");
        }

        // The count is taken after normalization, so a list that normalizes to nothing is handled
        // the same way as an empty array.
        if (targetRepositories.Count == 0)
        {
            if (string.Equals(repositorySelection.ScopeSource, "owner-project-repositories", StringComparison.OrdinalIgnoreCase))
            {
                return await ResolveAllAgentsDocumentationRepositoriesAsync(projectId, cancellationToken);
            }

            if (repositorySelection.Required)
            {
                return (false, targetRepositories, $"Preset task target selection '{repositorySelection.Id}' must include at least one repository.");
            }

            return (true, targetRepositories, FailureMessage: null);
        }

        // Only the first entry with a disallowed access type is reported. A null access type is
        // checked as "write", but the message shows the raw value, so it can read as empty.
        TargetRepositoryDto? invalidRepository = targetRepositories.FirstOrDefault(
            repository => !repositorySelection.AllowedAccessTypes.Contains(repository.AccessType ?? "write", StringComparer.OrdinalIgnoreCase));
        if (invalidRepository != null)
        {
            return (false, targetRepositories, $"Preset task target '{invalidRepository.Path}' uses unsupported accessType '{invalidRepository.AccessType}'.");
        }

        return (true, targetRepositories, FailureMessage: null);
    }

    /// <summary>
    /// Builds the owner-project repository list without querying the select-all resolver. Every
    /// entry gets "write" access.
    /// </summary>
    private async Task<(bool IsValid, List<TargetRepositoryDto> TargetRepositories, string? FailureMessage)> ResolveAllAgentsDocumentationRepositoriesAsync(
        Guid projectId,
        CancellationToken cancellationToken)
    {
        Project? project = await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken);
        if (project == null)
        {
            // Here a missing project is an invalid result with a message, not an exception.
            return (false, new List<TargetRepositoryDto>(), $"Project '{projectId}' does not exist.");
        }

        var repositories = new List<TargetRepositoryDto>
        {
            new TargetRepositoryDto
            {
                // The project root is always the first entry, with path ".". Its name is the last
                // folder of project.Path with trailing separators trimmed, so "/work/app/" gives
                // "app".
                Path = ".",
                Name = Path.GetFileName(project.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                DisplayName = project.Name,
                AccessType = "write"
            }
        };

        try
        {
            // Sub-repositories are added only when the mono-specs config reports the project as
            // mono-specs. A missing config leaves just the root entry.
            if ((await _monoSpecsService.GetConfigAsync(project.Path)).IsMonoSpecs)
            {
                List<RepositoryInfoDto> subRepositories = await _monoSpecsService.GetSubRepositoriesAsync(project.Path);
                repositories.AddRange(subRepositories.Select(repository => new TargetRepositoryDto
                {
                    Path = repository.Path,
                    Name = repository.Name,
                    DisplayName = repository.DisplayName,
                    AccessType = "write"
                }));
            }
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            // A standalone project has no mono-specs sub-repositories.
        }

        // The combined root and sub-repository list goes through the same normalization as
        // explicit targets.
        return (true, NormalizeTargetRepositories(repositories), FailureMessage: null);
    }
    /// <summary>
    /// Searches every field of every panel section in order and returns the first whose Output
    /// matches ignoring case, or null if none does.
    /// </summary>
    private static PresetTaskPanelFieldDefinition? FindFieldByOutput(PresetTaskDefinition definition, string output)
    {
        return definition.Panel.Sections
            .SelectMany(section => section.Fields)
            .FirstOrDefault(field => string.Equals(field.Output, output, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An absent property counts as success with a default element. A present property succeeds
    /// only if it holds a JSON object.
    /// </summary>
    private static bool TryGetOptionalObject(JsonElement parent, string propertyName, out JsonElement objectElement)
    {
        if (!TryGetJsonProperty(parent, propertyName, out objectElement))
        {
            objectElement = default;
            return true;
        }

        return objectElement.ValueKind == JsonValueKind.Object;
    }

    /// <summary>
    /// Non-object elements pass with no unknown name. The case rule for names comes from the
    /// comparer of the set passed in, and only the first unknown name is reported.
    /// </summary>
    private static bool ValidateKnownProperties(JsonElement element, IReadOnlySet<string> allowedPropertyNames, out string? unknownPropertyName)
    {
        unknownPropertyName = null;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return true;
        }

        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (!allowedPropertyNames.Contains(property.Name))
            {
                unknownPropertyName = property.Name;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A single string becomes a one-item list. An array must contain only strings, and any
    /// non-string item makes the whole result null. Values that NormalizeOptionalText turns into
    /// null are skipped, and a value equal to an earlier one ignoring case is dropped, so the first
    /// spelling is kept.
    /// </summary>
    private static List<string>? NormalizeStringArray(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.String)
        {
            string? singleValue = NormalizeOptionalText(value.GetString());
            return singleValue == null ? null : new List<string> { singleValue };
        }

        if (value.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var normalizedValues = new List<string>();
        foreach (JsonElement item in value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            string? normalizedValue = NormalizeOptionalText(item.GetString());
            if (normalizedValue != null && !normalizedValues.Contains(normalizedValue, StringComparer.OrdinalIgnoreCase))
            {
                normalizedValues.Add(normalizedValue);
            }
        }

        return normalizedValues;
    }

    private static object? NormalizeScalarOrArrayValue(JsonElement value)
    {
        // Numbers become long when they fit Int64 and double otherwise, so 3 yields 3L and 2.5
        // yields 2.5. The raw text is the last resort. Objects, JSON null and any other kind yield
        // null.
        return value.ValueKind switch
        {
            JsonValueKind.String => NormalizeOptionalText(value.GetString()),
            JsonValueKind.Number => value.TryGetInt64(out long intValue) ? intValue : value.TryGetDouble(out double doubleValue) ? doubleValue : value.ToString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => NormalizeStringArray(value),
            _ => null
        };
    }

    /// <summary>
    /// The locale is the text after the last dot of the prompt id, so "summary.zh-CN" gives "zh-CN"
    /// and "a.b.fr" gives "fr". An empty id, an id with no dot, or an id ending in a dot falls back
    /// to "en-US".
    /// </summary>
    private static string ResolvePresetTaskLocale(string promptId)
    {
        string? trimmedPromptId = NormalizeOptionalText(promptId);
        if (trimmedPromptId == null)
        {
            return "en-US";
        }

        int lastDotIndex = trimmedPromptId.LastIndexOf('.');
        if (lastDotIndex < 0 || lastDotIndex == trimmedPromptId.Length - 1)
        {
            return "en-US";
        }

        return trimmedPromptId[(lastDotIndex + 1)..];
    }

    /// <summary>
    /// Scans properties in document order and returns the first whose name matches ignoring case,
    /// so a later duplicate differing only in case is never seen. A non-object element always
    /// yields false.
    /// </summary>
    private static bool TryGetJsonProperty(JsonElement element, string propertyName, out JsonElement value)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            value = default;
            return false;
        }

        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        value = default;
        return false;
    }

    private sealed record ResearchReferenceVaultSummary(
        string Id,
        string Name,
        string Type,
        string PhysicalPath,
        string AccessType = "read");

    private sealed partial record CalreroTaskScenarioResolution(
        string ScriptKey,
        AIProviderType? ExecutorType,
        string Source,
        string HeroId,
        string HeroName,
        string? Error = null);
}
