/*
 * Helpers behind the hero model catalog turn configured or stored field constraints into DTOs,
 * build and validate custom catalog entries, and derive preference ranks and a family
 * compatibility matrix. Constraint lists are de-duplicated by trimmed, case-insensitive key. When
 * the provider supports a managed runtime model, the lists are padded with a "model" field. Custom
 * entries take their family from a fixed fallback chain over the request, the branch's stored
 * entries and the default catalog. EnsureModelMutationAllowed is the guard that rejects edits to
 * system defaults, duplicate ids and moves between primary branches.
 */
using TallaTia.Libs.Core.Models;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

public partial class HeroAppService : ApplicationService, IHeroAppService
{
    /// <summary>
    /// Keeps the first constraint per trimmed key, ignoring case, so " model" followed by "Model"
    /// yields one "model" entry carrying the first item's flags. Empty results get fallback entries
    /// from EnsureFallbackFieldConstraints.
    /// </summary>
    private static List<HeroModelFieldConstraintDto> BuildFieldConstraints(
        IEnumerable<HeroModelFieldConstraintConfiguration> constraints,
        IReadOnlyDictionary<string, string> defaultParameters,
        bool supportsManagedRuntimeModel)
{
    return EnsureFallbackFieldConstraints(constraints
            .Where(item => !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .Select(item => new HeroModelFieldConstraintDto
            {
                Key = item.Key.Trim(),
                IsRequired = item.IsRequired,
                IsReadOnly = item.IsReadOnly,
                Description = item.Description,
            })
            .ToList(), defaultParameters, supportsManagedRuntimeModel);
}

    /// <summary>
    /// Same projection as the configuration overload, applied to stored constraint state.
    /// Description is copied untrimmed here, unlike in BuildCustomStateEntry.
    /// </summary>
    private static List<HeroModelFieldConstraintDto> BuildFieldConstraints(
        IEnumerable<ModelFieldConstraintState> constraints,
        IReadOnlyDictionary<string, string> defaultParameters,
        bool supportsManagedRuntimeModel)
{
    return EnsureFallbackFieldConstraints(constraints
            .Where(item => !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .Select(item => new HeroModelFieldConstraintDto
            {
                Key = item.Key.Trim(),
                IsRequired = item.IsRequired,
                IsReadOnly = item.IsReadOnly,
                Description = item.Description,
            })
            .ToList(), defaultParameters, supportsManagedRuntimeModel);
}

    /// <summary>
    /// Non-managed providers get the list back unchanged, even when it is empty. A non-empty list
    /// is also returned as is, without checking that it contains "model".
    /// </summary>
    private static List<HeroModelFieldConstraintDto> EnsureFallbackFieldConstraints(
        List<HeroModelFieldConstraintDto> constraints,
        IReadOnlyDictionary<string, string> defaultParameters,
        bool supportsManagedRuntimeModel)
{
    if (!supportsManagedRuntimeModel)
    {
        return constraints;
    }
    // With no explicit constraints, one optional field is made per default parameter key, sorted
    // case-insensitively. For example, {temperature, Model} gives "Model" (required) then
    // "temperature".
    if (constraints.Count == 0)
    {
        constraints = defaultParameters.Keys
                .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
                .Select(key => new HeroModelFieldConstraintDto
                {
                    Key = key,
                    IsRequired = string.Equals(key, "model", StringComparison.OrdinalIgnoreCase),
                    IsReadOnly = false,
                })
                .ToList();
    }

    // Reached only when both the constraints and the default parameters were empty, so
    // managed-runtime models always expose at least a required "model" field.
    if (constraints.Count == 0)
    {
        constraints.Add(new HeroModelFieldConstraintDto
        {
            Key = "model",
            IsRequired = true,
            IsReadOnly = false,
        });
    }
    return constraints;
}

    /// <summary>
    /// Builds the stored entry for a user-defined model. The name must be non-blank.
    /// Managed-runtime providers must supply a non-blank "model" parameter, while other providers
    /// have that parameter dropped.
    /// </summary>
    private ModelCatalogEntryState BuildCustomStateEntry(
        string modelId,
        HeroAgentCliSettingDto primary,
        ModelCatalogSnapshot snapshot,
        IReadOnlyList<HeroModelSettingDto> defaultCatalog,
        string name,
        string? family,
        string? summary,
        string? icon,
        string? sourceLabel,
        int? sortOrder,
        IReadOnlyDictionary<string, string>? defaultParameters,
        IReadOnlyCollection<HeroModelFieldConstraintDto> fieldConstraints)
{
    var normalizedName = name?.Trim();
    if (string.IsNullOrWhiteSpace(normalizedName))
    {
        throw new UserFriendlyException("Model name is required.");
    }

    var normalizedFamily = ResolveModelFamily(primary, modelId, family, snapshot, defaultCatalog);
    var normalizedParameters = NormalizeParameters(defaultParameters?.ToDictionary(item => item.Key, item => item.Value) ?? new Dictionary<string, string>());
    List<ModelFieldConstraintState> normalizedConstraints;
    // The "model" parameter is removed rather than rejected, so callers for non-managed providers
    // may still send it.
    if (!SupportsManagedRuntimeModel(primary.ProviderType))
    {
        normalizedParameters.Remove("model");
    }
    else if (!normalizedParameters.TryGetValue("model", out var modelValue) || string.IsNullOrWhiteSpace(modelValue))
    {
        throw new UserFriendlyException("Model parameter 'model' is required.");
    }

    // Constraints are de-duplicated by trimmed key with the first occurrence winning, and
    // descriptions are trimmed.
    normalizedConstraints = fieldConstraints
            .Where(item => !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .Select(item => new ModelFieldConstraintState
            {
                Key = item.Key.Trim(),
                IsRequired = item.IsRequired,
                IsReadOnly = item.IsReadOnly,
                Description = item.Description?.Trim(),
            })
            .ToList();
    // A required "model" constraint is put first whenever none exists, whatever the provider type.
    if (normalizedConstraints.All(item => !string.Equals(item.Key, "model", StringComparison.OrdinalIgnoreCase)))
    {
        normalizedConstraints.Insert(0, new ModelFieldConstraintState
        {
            Key = "model",
            IsRequired = true,
        });
    }

    var entry = new ModelCatalogEntryState
    {
        Id = modelId,
        AgentCliId = primary.Id,
        Name = normalizedName,
        Family = normalizedFamily,
        Summary = string.IsNullOrWhiteSpace(summary) ? null : summary.Trim(),
        Icon = string.IsNullOrWhiteSpace(icon) ? null : icon.Trim(),
        SourceLabel = string.IsNullOrWhiteSpace(sourceLabel)
            ? DefaultCustomSecondarySourceLabel
            : sourceLabel.Trim(),
        SortOrder = sortOrder ?? ResolveNextSortOrder(primary.Id),
        DefaultParameters = normalizedParameters,
        FieldConstraints = normalizedConstraints,
    };

    return entry;
}

    /// <summary>
    /// The first non-blank normalized family wins, in this order: the requested family, the family
    /// of the existing entry with this id in the branch, the first default-catalog family for this
    /// agent CLI, the first family among the branch's stored entries, then a fixed fallback.
    /// </summary>
    private static string ResolveModelFamily(
        HeroAgentCliSettingDto primary,
        string modelId,
        string? requestedFamily,
        ModelCatalogSnapshot snapshot,
        IReadOnlyList<HeroModelSettingDto> defaultCatalog)
{
    var normalizedRequestedFamily = NormalizeFamily(requestedFamily);
    if (!string.IsNullOrWhiteSpace(normalizedRequestedFamily))
    {
        return normalizedRequestedFamily!;
    }

    // When the branch has no stored entries, currentEntries stays null and the fourth step below
    // is skipped.
    if (snapshot.EntriesByAgentCliId.TryGetValue(primary.Id, out var currentEntries))
    {
        var existingFamily = NormalizeFamily(currentEntries?.FirstOrDefault(item => string.Equals(item.Id, modelId, StringComparison.OrdinalIgnoreCase))?.Family);
        if (!string.IsNullOrWhiteSpace(existingFamily))
        {
            return existingFamily!;
        }
    }

    var branchDefaultFamily = defaultCatalog
            .Where(item => string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase))
            .Select(item => NormalizeFamily(item.Family))
            .FirstOrDefault(item => !string.IsNullOrWhiteSpace(item));
    if (!string.IsNullOrWhiteSpace(branchDefaultFamily))
    {
        return branchDefaultFamily!;
    }

    var primaryFamily = currentEntries?
            .Select(item => NormalizeFamily(item.Family))
            .FirstOrDefault(item => !string.IsNullOrWhiteSpace(item));
    if (!string.IsNullOrWhiteSpace(primaryFamily))
    {
        return primaryFamily!;
    }

    // Last resort is keyed on the primary's own family: "deepagents" maps to "anthropic", and
    // anything else maps to "gpt".
    if (string.Equals(NormalizeFamily(primary.Family), "deepagents", StringComparison.Ordinal))
    {
        return "anthropic";
    }

    return "gpt";
}

    /// <summary>
    /// Returns the constant 1000 whatever agentCliId is given.
    /// </summary>
    private int ResolveNextSortOrder(string agentCliId)
{
    return 1000;
}

    /// <summary>
    /// Throws a UserFriendlyException when the mutation is not allowed and otherwise returns
    /// silently. A null snapshot or default catalog is treated as empty.
    /// </summary>
    private void EnsureModelMutationAllowed(
        string modelId,
        string agentCliId,
        ModelCatalogSnapshot snapshot,
        IReadOnlyList<HeroModelSettingDto> defaultCatalog,
        bool isCreate)
{
    var normalizedModelId = modelId.Trim();
    var normalizedAgentCliId = agentCliId.Trim();
    var currentEntries = snapshot?.EntriesByAgentCliId ?? new Dictionary<string, List<ModelCatalogEntryState>>(StringComparer.OrdinalIgnoreCase);

    // A match on either Id or SourceTemplateId blocks creates and updates alike. Branch-scoped
    // copies of a template are therefore also protected when their id equals the template id.
    var systemDefault = (defaultCatalog ?? Array.Empty<HeroModelSettingDto>()).FirstOrDefault(item =>
            string.Equals(item.Id, normalizedModelId, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(item.SourceTemplateId, normalizedModelId, StringComparison.OrdinalIgnoreCase));
    if (systemDefault is not null)
    {
        throw new UserFriendlyException("System default models are read-only.");
    }

    // The search covers every branch, so a model id must be unique across the whole catalog and
    // not just within one agent CLI. With no match, the default tuple has a null Value.
    var currentEntry = currentEntries
        .SelectMany(pair => (pair.Value ?? []).Select(value => (OwnerId: pair.Key, Value: value)))
        .FirstOrDefault(pair => string.Equals(pair.Value.Id, normalizedModelId, StringComparison.OrdinalIgnoreCase));

    if (isCreate)
    {
        if (currentEntry.Value is not null)
        {
            throw new UserFriendlyException($"Model id '{normalizedModelId}' already exists.");
        }

        return;
    }

    if (currentEntry.Value is null)
    {
        throw new UserFriendlyException($"Unknown model id '{normalizedModelId}'.");
    }

    // An update is only accepted from the branch that currently owns the entry, compared
    // case-insensitively.
    if (!string.Equals(currentEntry.OwnerId, normalizedAgentCliId, StringComparison.OrdinalIgnoreCase))
    {
        throw new UserFriendlyException("Model mutations must stay inside the same primary branch.");
    }
}

    /// <summary>
    /// Signed-in users are keyed by their Guid in hyphenated "D" form. Anonymous callers share the
    /// default catalog user id.
    /// </summary>
    private string ResolveModelCatalogUserId()
{
    return CurrentUser.Id?.ToString("D") ?? DefaultSecondaryCatalogUserId;
}

    /// <summary>
    /// For example, template "gpt-5" in branch "codex" gives "gpt-5__codex".
    /// </summary>
    private static string BuildBranchScopedModelId(string sourceTemplateId, string agentCliId)
{
    return $"{sourceTemplateId}__{agentCliId}";
}

    /// <summary>
    /// Every non-letter, non-digit character becomes '-', and one Replace pass shortens doubled
    /// dashes. "GPT 4.1 Mini" for agent "Codex" becomes "custom-codex-gpt-4-1-mini".
    /// </summary>
    private static string GenerateCustomModelId(string agentCliId, string name)
{
    var slug = new string(name.Trim()
            .ToLowerInvariant()
            .Select(character => char.IsLetterOrDigit(character) ? character : '-')
            .ToArray())
        .Replace("--", "-", StringComparison.Ordinal);

    slug = slug.Trim('-');
    // Names with no letters or digits, such as "!!!", trim down to an empty slug, so the first 8
    // hex characters of a new Guid are used instead. Ids for such names are not reproducible.
    if (string.IsNullOrWhiteSpace(slug))
    {
        slug = Guid.NewGuid().ToString("N")[..8];
    }

    return $"custom-{agentCliId.Trim().ToLowerInvariant()}-{slug}";
}

    /// <summary>
    /// Mutates the built-in model DTOs in place. Each gets its zero-based position in the ranker's
    /// order for its agent CLI. Only models from the default source are ranked.
    /// </summary>
    private static void ApplyPreferenceRanks(
        IReadOnlyList<HeroAgentCliSettingDto> agentClis,
        IReadOnlyList<HeroModelSettingDto> builtInModels)
{
    foreach (var primary in agentClis)
    {
        var familyModels = builtInModels
                .Where(item => string.Equals(item.AgentCliId, primary.Id, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item.Source, DefaultModelSource, StringComparison.OrdinalIgnoreCase))
                .ToList();
        if (familyModels.Count == 0)
        {
            continue;
        }

        var orderedModels = AgentModelPreferenceRanker.Order(
            NormalizeFamily(primary.Family) ?? string.Empty,
            familyModels.Select(item => new AgentModelPreferenceCandidate(item.Id, item.Name, item.SortOrder, item.PreferenceGroup)));
        var ranks = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < orderedModels.Count; index++)
        {
            // TryAdd keeps the first position if the ranker returns an id twice. Models the ranker
            // leaves out get a null rank below.
            ranks.TryAdd(orderedModels[index].Id, index);
        }
        foreach (var builtInModel in familyModels)
        {
            builtInModel.PreferenceRank = ranks.TryGetValue(builtInModel.Id, out var rank) ? rank : null;
        }
    }
}

    /// <summary>
    /// Maps each primary family to the sorted, distinct model families that can run under it. Every
    /// agent CLI family appears as a key, even one with no compatible models.
    /// </summary>
    private static Dictionary<string, List<string>> BuildCompatibilityMatrix(HeroSystemSettingsDto response)
{
    var matrix = response.AgentClis
            .Select(primary => NormalizeFamily(primary.Family))
            .Where(family => !string.IsNullOrWhiteSpace(family))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                family => family!,
                _ => new List<string>(),
                StringComparer.OrdinalIgnoreCase);

    foreach (var model in response.Models)
    {
        // A model with no family contributes nothing, even if it lists compatible primary
        // families.
        var agentId = NormalizeFamily(model.Family);
        if (string.IsNullOrWhiteSpace(agentId))
        {
            continue;
        }

        var compatiblePrimaryFamilies = model.CompatiblePrimaryFamilies
                .Select(NormalizeFamily)
                .Where(family => !string.IsNullOrWhiteSpace(family))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

        foreach (var primaryFamily in compatiblePrimaryFamilies)
        {
            // Primary families named only by models, with no matching agent CLI, are added as new
            // keys.
            if (!matrix.TryGetValue(primaryFamily!, out var list))
            {
                list = new List<string>();
                matrix[primaryFamily!] = list;
            }

            if (!list.Contains(agentId!, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(agentId!);
            }
        }
    }

    // The "deepagents" family always includes "anthropic" when that key exists, matching the
    // fallback in ResolveModelFamily.
    if (matrix.ContainsKey("deepagents"))
    {
        var claudeRuntimeModels = matrix["deepagents"];
        if (!claudeRuntimeModels.Contains("anthropic", StringComparer.OrdinalIgnoreCase))
        {
            claudeRuntimeModels.Add("anthropic");
        }
    }

    // Keys are copied first because the loop reassigns dictionary values. Each list is
    // de-duplicated and sorted case-insensitively, so "OpenAI" and "openai" collapse to one entry.
    foreach (var primaryFamily in matrix.Keys.ToList())
    {
        matrix[primaryFamily] = matrix[primaryFamily]
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
                .ToList();
    }

    return matrix;
}
}
