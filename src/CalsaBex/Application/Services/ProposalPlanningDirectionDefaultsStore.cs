/*
 * Loads and saves per-Agent-CLI planning-direction defaults as a YAML file in the frontend config
 * directory that the vault service provides. LoadAsync returns a seeded configuration when the
 * file is missing; otherwise it deserializes the file and quietly drops entries it cannot resolve.
 * SaveAsync validates strictly and collects every problem before throwing. When validation passes,
 * it writes to a temporary file and moves that file over the target. Both paths finish in Build,
 * which emits one entry per supported Agent CLI in a fixed order and seeds any CLI that has no
 * entry. A single semaphore serializes loads and saves on this instance.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Persists Proposal planning-direction defaults in the user-level managed vault. The YAML
/// schema is the v1.1 frontend config contract and is intentionally not migrated from v1.0.
/// </summary>
public sealed class ProposalPlanningDirectionDefaultsStore
    : IProposalPlanningDirectionDefaultsStore, ISingletonDependency
{
    /// <summary>
    /// Files are written as UTF-8 without a byte-order mark.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// Unknown YAML keys are ignored, so extra fields in a stored file do not make LoadAsync fail.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Null properties are left out of the written YAML instead of being written as nulls.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    /// <summary>
    /// These ids are kept out of SeedDirectionIds, but CreateSeedDirectionIds adds
    /// enhanced-visualization back for some providers.
    /// </summary>
    private static readonly IReadOnlySet<string> SeedExcludedDirectionIds =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "explore",
            "sequence",
            "enhanced-visualization",
        };

    /// <summary>
    /// The order Enum.GetValues returns here becomes the order of SupportedAgentClis, and so the
    /// order of entries in every DTO Build produces.
    /// </summary>
    private static readonly IReadOnlyList<AIProviderType> ActivelySupportedProviderTypes =
        Enum.GetValues<AIProviderType>()
            .Where(providerType => providerType.IsActivelySupportedProviderType())
            .ToArray();

    /// <summary>
    /// Canonical agentCli identifiers rendered by the settings matrix. They intentionally
    /// remain backend-owned even though each entry may contain zero enabled directions.
    /// </summary>
    public static IReadOnlyList<string> SupportedAgentClis { get; } =
        ActivelySupportedProviderTypes
            .Select(providerType => providerType.ToString())
            .ToArray();

    /// <summary>
    /// First-load enabled defaults, ordered by the backend direction catalog, without the
    /// seed-excluded directions.
    /// </summary>
    public static IReadOnlyList<string> SeedDirectionIds { get; } = ProposalPlanningDirections
        .Definitions
        .Select(definition => definition.Id)
        .Where(id => !SeedExcludedDirectionIds.Contains(id))
        .ToArray();

    /// <summary>
    /// Static initializers run in textual order, and CreateSeedDirectionIds reads SeedDirectionIds.
    /// Moving this field above that property would seed from a null list. Keys use the exact
    /// enum-name casing, so lookups must pass canonical names.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IReadOnlyList<string>>
        SeedDirectionIdsByAgentCli = ActivelySupportedProviderTypes
            .ToDictionary(
                providerType => providerType.ToString(),
                providerType => CreateSeedDirectionIds(providerType),
                StringComparer.Ordinal);

    private readonly ISystemManagedVaultService systemManagedVaultService;
    private readonly ILogger<ProposalPlanningDirectionDefaultsStore> logger;
    /// <summary>
    /// A gate with one permit, shared by LoadAsync and SaveAsync, so a read never overlaps a write
    /// through this store.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ProposalPlanningDirectionDefaultsStore(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<ProposalPlanningDirectionDefaultsStore> logger)
    {
        this.systemManagedVaultService = systemManagedVaultService;
        this.logger = logger;
    }

    public const string FileName = "planning-direction-defaults.yaml";
    private const string CurrentSchemaVersion = "1.1";

    public async Task<ProposalPlanningDirectionDefaultsDto> LoadAsync(
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            // A missing file yields the seed configuration without writing it to disk.
            if (!File.Exists(filePath))
            {
                return CreateSeedConfiguration();
            }

            try
            {
                var yaml = await File.ReadAllTextAsync(filePath, Encoding.UTF8, cancellationToken);
                // An empty document can deserialize to null, which NormalizeStored treats as
                // having no entries.
                var stored = YamlDeserializer.Deserialize<ProposalPlanningDirectionDefaultsDto>(yaml);
                return NormalizeStored(stored);
            }
            catch (YamlException ex)
            {
                logger.LogWarning(
                    ex,
                    "Rejected malformed planning direction defaults YAML at '{Path}'.",
                    filePath);
                // Only YAML parse errors are translated here; I/O errors pass to the caller
                // unchanged.
                throw new ProposalPlanningDirectionDefaultsInvalidConfigurationException(ex);
            }
        }
        finally
        {
            // The gate is released on every exit path, including the exception paths.
            _gate.Release();
        }
    }

    public async Task<ProposalPlanningDirectionDefaultsDto> SaveAsync(
        ProposalPlanningDirectionDefaultsDto configuration,
        CancellationToken cancellationToken = default)
    {
        // Validation runs before the gate is taken, so invalid input throws without waiting for
        // the gate or touching the file.
        var normalized = NormalizeAndValidateInput(configuration);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

            // The temporary name is unique per save and sits in the same directory as the target
            // file.
            var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
            // Trailing whitespace is trimmed and exactly one newline is appended.
            var yaml = YamlSerializer.Serialize(normalized).TrimEnd() + Environment.NewLine;

            try
            {
                await File.WriteAllTextAsync(tempPath, yaml, Utf8NoBom, cancellationToken);
                // The target is replaced only after the full content has been written to the
                // temporary file.
                File.Move(tempPath, filePath, overwrite: true);
            }
            finally
            {
                // If the write or the move throws, the leftover temporary file is deleted. After a
                // successful move the file is gone, so nothing is deleted.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }

            // Returns the normalized form, with canonical casing, catalog order and every
            // supported CLI, not the caller's input.
            return normalized;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> GetConfigFilePathAsync(CancellationToken cancellationToken)
    {
        // The directory path comes from the vault service on each call; it is not cached.
        var vault = await systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        return Path.Combine(vault.DirectoryPath, FileName);
    }

    /// <summary>
    /// First-load output contains an entry for every currently supported provider. Only
    /// launchable providers receive built-in enhanced-visualization.
    /// </summary>
    private static ProposalPlanningDirectionDefaultsDto CreateSeedConfiguration()
    {
        return new ProposalPlanningDirectionDefaultsDto
        {
            SchemaVersion = CurrentSchemaVersion,
            AgentClis = SupportedAgentClis
                .Select(CreateSeedEntry)
                .ToList(),
        };
    }

    private static ProposalPlanningDirectionAgentCliDefaultsDto CreateSeedEntry(string agentCli)
    {
        return new ProposalPlanningDirectionAgentCliDefaultsDto
        {
            AgentCli = agentCli,
            EnabledDirections = SeedDirectionIdsByAgentCli[agentCli].ToList(),
        };
    }

    /// <summary>
    /// For providers where BuiltInSkillLaunchSupport.IsSupported is true, enhanced-visualization is
    /// appended. OrderByCatalog then moves it to its catalog position, or drops it if the catalog
    /// lacks it.
    /// </summary>
    private static IReadOnlyList<string> CreateSeedDirectionIds(AIProviderType providerType)
    {
        var directionIds = BuiltInSkillLaunchSupport.IsSupported(providerType)
            ? SeedDirectionIds.Append("enhanced-visualization")
            : SeedDirectionIds;

        return OrderByCatalog(directionIds);
    }

    private static ProposalPlanningDirectionDefaultsDto NormalizeStored(
        ProposalPlanningDirectionDefaultsDto? document)
    {
        // Keys are the canonical names that ResolveAgentCli returns, so ordinal comparison is
        // enough.
        var byAgentCli = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var entry in document?.AgentClis ?? new List<ProposalPlanningDirectionAgentCliDefaultsDto>())
        {
            // Null entries, unknown CLIs and later duplicates are skipped silently; the first
            // entry for a CLI wins.
            var agentCli = entry is null ? null : ResolveAgentCli(entry.AgentCli);
            if (agentCli is null || byAgentCli.ContainsKey(agentCli))
            {
                continue;
            }

            // Unknown or blank direction ids resolve to null, and OfType<string> removes them.
            var storedIds = (entry.EnabledDirections ?? new List<string>())
                .Select(ResolveDirectionId)
                .OfType<string>();
            // Example: if the catalog order is A, B and the file lists "b", "a", "a", the stored
            // result is [A, B]. Ids are case-folded, deduplicated and reordered.
            byAgentCli[agentCli] = OrderByCatalog(storedIds);
        }

        return Build(byAgentCli);
    }

    private static ProposalPlanningDirectionDefaultsDto NormalizeAndValidateInput(
        ProposalPlanningDirectionDefaultsDto input)
    {
        // Every problem in the input is gathered here and reported in one exception.
        var errors = new List<ProposalPlanningDirectionDefaultsValidationErrorDto>();
        var byAgentCli = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        // The index builds field paths such as agentClis[2].agentCli, which point at the offending
        // element.
        foreach (var (entry, index) in (input?.AgentClis ?? new List<ProposalPlanningDirectionAgentCliDefaultsDto>()).Select((entry, index) => (entry, index)))
        {
            var prefix = $"agentClis[{index}]";
            if (entry is null)
            {
                AddError(errors, prefix, "Value is required.");
                continue;
            }

            // A null agentCli becomes empty, so it gets the same "Value is required." error as a
            // blank one.
            var submittedAgentCli = entry.AgentCli?.Trim() ?? string.Empty;
            var agentCli = ResolveAgentCli(submittedAgentCli);
            if (submittedAgentCli.Length == 0)
            {
                AddError(errors, $"{prefix}.agentCli", "Value is required.");
            }
            else if (agentCli is null)
            {
                AddError(
                    errors,
                    $"{prefix}.agentCli",
                    $"Unknown Agent CLI '{submittedAgentCli}'.");
            }
            else if (byAgentCli.ContainsKey(agentCli))
            {
                AddError(errors, $"{prefix}.agentCli", $"Duplicate Agent CLI entry '{agentCli}'.");
                // Clearing agentCli still lets this duplicate's directions be validated and
                // reported, but keeps them from replacing the first entry.
                agentCli = null;
            }

            // Messages use the canonical CLI name when it resolved, and the submitted text
            // otherwise.
            var reportedAgentCli = agentCli ?? submittedAgentCli;

            if (entry.EnabledDirections is null)
            {
                AddError(
                    errors,
                    $"{prefix}.enabledDirections",
                    $"Enabled directions are required for Agent CLI '{reportedAgentCli}'.");
                // Without a list there is nothing more to check for this entry.
                continue;
            }

            var enabledIds = new List<string>();
            // Each id is checked on its own, so a single save can report several bad ids. Repeated
            // valid ids are not errors; OrderByCatalog collapses them.
            foreach (var (submittedId, directionIndex) in entry.EnabledDirections.Select((id, i) => (id, i)))
            {
                var directionId = ResolveDirectionId(submittedId);
                if (directionId is null)
                {
                    AddError(
                        errors,
                        $"{prefix}.enabledDirections[{directionIndex}]",
                        $"Unknown planning direction id '{submittedId?.Trim()}'" +
                        $" for Agent CLI '{reportedAgentCli}'.");
                    continue;
                }

                enabledIds.Add(directionId);
            }

            // Entries with a missing, unknown or duplicate CLI are never stored, even if all their
            // directions were valid.
            if (agentCli is not null)
            {
                byAgentCli[agentCli] = OrderByCatalog(enabledIds);
            }
        }

        // Any error stops the save before the gate is taken or any file is written.
        if (errors.Count > 0)
        {
            throw new ProposalPlanningDirectionDefaultsValidationException(errors);
        }

        // Supported CLIs missing from the input receive seed entries in Build.
        return Build(byAgentCli);
    }

    /// <summary>
    /// Emits every supported Agent CLI exactly once in the canonical order. Empty lists are
    /// explicit user-disabled state, not a signal to reseed.
    /// </summary>
    private static ProposalPlanningDirectionDefaultsDto Build(
        IReadOnlyDictionary<string, List<string>> byAgentCli)
    {
        // Example: with supported CLIs X, Y, Z and byAgentCli holding only Y with an empty list, X
        // and Z are seeded and Y stays empty.
        var entries = SupportedAgentClis
            .Select(agentCli => byAgentCli.TryGetValue(agentCli, out var directionIds)
                ? new ProposalPlanningDirectionAgentCliDefaultsDto
                {
                    AgentCli = agentCli,
                    EnabledDirections = directionIds.ToList(),
                }
                : CreateSeedEntry(agentCli))
            .ToList();

        return new ProposalPlanningDirectionDefaultsDto
        {
            SchemaVersion = CurrentSchemaVersion,
            AgentClis = entries,
        };
    }

    /// <summary>
    /// Matches ignore case and surrounding whitespace, and return the SupportedAgentClis spelling;
    /// blank or unknown values give null.
    /// </summary>
    private static string? ResolveAgentCli(string? value)
    {
        var trimmed = value?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        return SupportedAgentClis.FirstOrDefault(agentCli =>
            string.Equals(agentCli, trimmed, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the catalog's own spelling of the id, or null when the value is blank or not in
    /// ProposalPlanningDirections.Definitions.
    /// </summary>
    private static string? ResolveDirectionId(string? value)
    {
        var trimmed = value?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        return ProposalPlanningDirections.Definitions
            .FirstOrDefault(definition => string.Equals(definition.Id, trimmed, StringComparison.OrdinalIgnoreCase))
            ?.Id;
    }

    /// <summary>
    /// Keeps unlisted entries out of the allow-list and compares/stores canonical catalog
    /// ids case-sensitively.
    /// </summary>
    private static List<string> OrderByCatalog(IEnumerable<string> directionIds)
    {
        // The set compares ordinally, so inputs must already be canonical ids, as
        // ResolveDirectionId produces. Duplicates collapse here, and the result follows catalog
        // order.
        var enabledIds = directionIds.ToHashSet(StringComparer.Ordinal);
        return ProposalPlanningDirections.Definitions
            .Select(definition => definition.Id)
            .Where(enabledIds.Contains)
            .ToList();
    }

    private static void AddError(
        List<ProposalPlanningDirectionDefaultsValidationErrorDto> errors,
        string field,
        string message)
    {
        errors.Add(new ProposalPlanningDirectionDefaultsValidationErrorDto
        {
            Field = field,
            Message = message,
        });
    }
}
