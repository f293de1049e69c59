/*
 * Loads and saves the standard phrase settings as a YAML file in a directory supplied by the vault
 * service. Both directions pass through NormalizeAndValidate, which trims text, checks required
 * values, ids and orders, and sorts every list. It gathers all problems before throwing a single
 * StandardPhraseValidationException, so callers see every bad field at once. A one-slot semaphore
 * makes loads and saves on the same instance run one at a time. A save writes to a temporary file
 * and then moves it over the real one, while a missing file loads as the built-in defaults.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Persists standard phrase settings in the frontend config directory.
/// </summary>
public sealed class StandardPhraseConfigurationStore : IStandardPhraseConfigurationStore, ITransientDependency
{
    /// <summary>
    /// Used only when the document has no non-blank schema version; any other value is trimmed and
    /// kept as given.
    /// </summary>
    private const string CurrentSchemaVersion = "1.0";
    private const string FileName = "standard-phrases.yaml";
    /// <summary>
    /// Saved files are written without a byte order mark; loading still accepts files that have
    /// one.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);
    /// <summary>
    /// Keys are read in camelCase, and unknown keys are ignored instead of failing the parse.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();
    /// <summary>
    /// Null properties are left out of the written YAML rather than written as explicit nulls.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(YamlDotNet.Serialization.NamingConventions.CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();
    /// <summary>
    /// The fixed set of path sources. Every normalized configuration contains exactly these
    /// entries, so the file can only relabel, reorder or toggle them, not add or remove them.
    /// </summary>
    private static readonly IReadOnlyList<StandardPhrasePathSourceDto> DefaultPathSources =
    [
        new() { Id = "project", Label = "Projects", Enabled = true, Order = 10 },
        new() { Id = "vault", Label = "Vaults", Enabled = true, Order = 20 },
        new() { Id = "proposal-session", Label = "Proposal Sessions", Enabled = true, Order = 30 },
        new() { Id = "recent-custom", Label = "Recent Items", Enabled = true, Order = 40 },
        new() { Id = "custom", Label = "New Custom Path", Enabled = true, Order = 50 },
    ];
    /// <summary>
    /// Derived from the defaults so the allowed ids cannot drift from them; matching ignores case,
    /// so "Vault" is accepted.
    /// </summary>
    private static readonly IReadOnlySet<string> ValidPathSourceIds = DefaultPathSources
        .Select(source => source.Id)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<StandardPhraseConfigurationStore> _logger;
    /// <summary>
    /// The same gate covers load and save so a read never sees a half-finished save on this
    /// instance.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public StandardPhraseConfigurationStore(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<StandardPhraseConfigurationStore> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    public async Task<StandardPhraseConfigurationDto> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Waiting happens outside the try, so a cancelled wait does not release a slot it never
        // took.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            // A missing file returns defaults without creating the file; it is only written on the
            // first save.
            if (!File.Exists(filePath))
            {
                return CreateDefaultConfiguration();
            }

            try
            {
                await using var stream = File.OpenRead(filePath);
                using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
                var yaml = await reader.ReadToEndAsync(cancellationToken);
                // An empty or comment-only file deserializes to null and is treated like a missing
                // one.
                var parsed = YamlDeserializer.Deserialize<StandardPhraseConfigurationDto>(yaml) ?? CreateDefaultConfiguration();
                return NormalizeAndValidate(parsed);
            }
            catch (YamlException ex)
            {
                // Only parse errors are converted here. Validation errors from
                // NormalizeAndValidate and file access errors pass through unchanged.
                _logger.LogWarning(ex, "Rejected malformed standard phrase YAML at '{Path}'.", filePath);
                throw new StandardPhraseValidationException(
                [
                    new StandardPhraseValidationErrorDto
                    {
                        Field = "document",
                        Message = "YAML could not be parsed.",
                    },
                ]);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<StandardPhraseConfigurationDto> SaveAsync(StandardPhraseConfigurationDto configuration, CancellationToken cancellationToken = default)
    {
        // Validation runs before the gate is taken, so invalid input fails without waiting or
        // touching the disk.
        var normalized = NormalizeAndValidate(configuration);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            // The config directory may not exist yet, and the temp file must be created beside the
            // target.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

            // A new GUID per call gives each save its own temp name, so leftover temp files never
            // collide with a new one.
            var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
            // Trailing whitespace from the serializer is trimmed so the file always ends with
            // exactly one platform newline.
            var yaml = YamlSerializer.Serialize(normalized).TrimEnd() + Environment.NewLine;
            await File.WriteAllTextAsync(tempPath, yaml, Utf8NoBom, cancellationToken);
            // Writing to a separate file first means the real file is replaced only once the
            // complete YAML is on disk.
            File.Move(tempPath, filePath, overwrite: true);

            // Returns the trimmed, sorted form so callers hold exactly what was stored.
            return normalized;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> GetConfigFilePathAsync(CancellationToken cancellationToken)
    {
        // The directory is requested on every load and save rather than cached.
        var directory = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        return Path.Combine(directory.DirectoryPath, FileName);
    }

    private static StandardPhraseConfigurationDto CreateDefaultConfiguration()
    {
        return new StandardPhraseConfigurationDto
        {
            SchemaVersion = CurrentSchemaVersion,
            Categories =
            [
                new StandardPhraseCategoryDto
                {
                    Id = "custom",
                    Label = "Custom Phrases",
                    Enabled = true,
                    Order = 10,
                },
            ],
            PathSources = DefaultPathSources.Select(ClonePathSource).ToList(),
            CustomGroups = [],
        };
    }

    private static StandardPhraseConfigurationDto NormalizeAndValidate(StandardPhraseConfigurationDto? input)
    {
        var errors = new List<StandardPhraseValidationErrorDto>();
        // A null input normalizes to the defaults, not to an error.
        var source = input ?? CreateDefaultConfiguration();

        var normalized = new StandardPhraseConfigurationDto
        {
            SchemaVersion = string.IsNullOrWhiteSpace(source.SchemaVersion) ? CurrentSchemaVersion : source.SchemaVersion.Trim(),
            Categories = NormalizeCategories(source.Categories, errors),
            PathSources = NormalizePathSources(source.PathSources, errors),
            CustomGroups = NormalizeCustomGroups(source.CustomGroups, errors),
        };

        // Each Normalize helper appends to the shared list, so errors from every section are
        // reported together.
        if (errors.Count > 0)
        {
            throw new StandardPhraseValidationException(errors);
        }

        return normalized;
    }

    private static List<StandardPhraseCategoryDto> NormalizeCategories(IReadOnlyList<StandardPhraseCategoryDto>? categories, List<StandardPhraseValidationErrorDto> errors)
    {
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var result = new List<StandardPhraseCategoryDto>();

        // The index is the input position, so field names in errors point at the original order,
        // not the sorted output.
        foreach (var (category, index) in (categories ?? []).Select((item, position) => (item, position)))
        {
            var id = NormalizeRequired(category.Id, $"categories[{index}].id", errors);
            var label = NormalizeRequired(category.Label, $"categories[{index}].label", errors);
            ValidateOrder(category.Order, $"categories[{index}].order", errors);

            // An empty id was already reported as required, so it is kept out of the duplicate
            // check to avoid a second error.
            if (id.Length > 0 && !ids.Add(id))
            {
                AddError(errors, $"categories[{index}].id", $"Duplicate category id '{id}'.");
            }

            // Invalid entries are still added, but any error makes NormalizeAndValidate throw, so
            // they are never returned.
            result.Add(new StandardPhraseCategoryDto
            {
                Id = id,
                Label = label,
                Enabled = category.Enabled,
                Order = category.Order,
            });
        }

        // An empty or missing list silently gets the default custom category, so the result always
        // has at least one category.
        if (result.Count == 0)
        {
            result.Add(new StandardPhraseCategoryDto
            {
                Id = "custom",
                Label = "Custom Phrases",
                Enabled = true,
                Order = 10,
            });
        }

        // Ties on order fall back to id, ignoring case: orders 10 and 10 with ids "b" and "A" come
        // out as "A" then "b".
        return result
            .OrderBy(category => category.Order)
            .ThenBy(category => category.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<StandardPhrasePathSourceDto> NormalizePathSources(IReadOnlyList<StandardPhrasePathSourceDto>? pathSources, List<StandardPhraseValidationErrorDto> errors)
    {
        // Starting from copies of the defaults means any source absent from the input keeps its
        // default label, state and order.
        var byId = DefaultPathSources.ToDictionary(
            source => source.Id,
            ClonePathSource,
            StringComparer.OrdinalIgnoreCase);
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (source, index) in (pathSources ?? []).Select((item, position) => (item, position)))
        {
            var id = NormalizeRequired(source.Id, $"pathSources[{index}].id", errors);
            ValidateOrder(source.Order, $"pathSources[{index}].order", errors);

            // A blank id is already reported as required; skipping avoids an extra unknown-id
            // error for the same entry.
            if (id.Length == 0)
            {
                continue;
            }

            if (!ValidPathSourceIds.Contains(id))
            {
                AddError(errors, $"pathSources[{index}].id", $"Unknown path source id '{id}'.");
                continue;
            }

            if (!seen.Add(id))
            {
                AddError(errors, $"pathSources[{index}].id", $"Duplicate path source id '{id}'.");
                continue;
            }

            // The right-hand side is built before the assignment, so a blank label falls back to
            // the current default. For example, id "Vault" with label " " becomes id "Vault",
            // label "Vaults", replacing the "vault" entry because the dictionary ignores case.
            byId[id] = new StandardPhrasePathSourceDto
            {
                Id = id,
                Label = string.IsNullOrWhiteSpace(source.Label) ? byId[id].Label : source.Label.Trim(),
                Enabled = source.Enabled,
                Order = source.Order,
            };
        }

        // Because every default is in the dictionary, this list always has five entries, sorted by
        // order then id.
        return byId.Values
            .OrderBy(source => source.Order)
            .ThenBy(source => source.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<StandardPhraseCustomGroupDto> NormalizeCustomGroups(IReadOnlyList<StandardPhraseCustomGroupDto>? groups, List<StandardPhraseValidationErrorDto> errors)
    {
        var groupIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var result = new List<StandardPhraseCustomGroupDto>();

        foreach (var (group, index) in (groups ?? []).Select((item, position) => (item, position)))
        {
            var id = NormalizeRequired(group.Id, $"customGroups[{index}].id", errors);
            var name = NormalizeRequired(group.Name, $"customGroups[{index}].name", errors);
            ValidateOrder(group.Order, $"customGroups[{index}].order", errors);

            if (id.Length > 0 && !groupIds.Add(id))
            {
                AddError(errors, $"customGroups[{index}].id", $"Duplicate custom group id '{id}'.");
            }

            // The group index is passed down so phrase errors name their group, as in
            // customGroups[2].phrases[0].id.
            result.Add(new StandardPhraseCustomGroupDto
            {
                Id = id,
                Name = name,
                Enabled = group.Enabled,
                Order = group.Order,
                Phrases = NormalizePhrases(group.Phrases, index, errors),
            });
        }

        return result
            .OrderBy(group => group.Order)
            .ThenBy(group => group.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<StandardPhraseEntryDto> NormalizePhrases(IReadOnlyList<StandardPhraseEntryDto>? phrases, int groupIndex, List<StandardPhraseValidationErrorDto> errors)
    {
        var phraseIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var result = new List<StandardPhraseEntryDto>();

        foreach (var (phrase, index) in (phrases ?? []).Select((item, position) => (item, position)))
        {
            // Every phrase error field begins with this path, so each error can be traced to its
            // group and phrase.
            var prefix = $"customGroups[{groupIndex}].phrases[{index}]";
            var id = NormalizeRequired(phrase.Id, $"{prefix}.id", errors);
            var displayText = NormalizeRequired(phrase.DisplayText, $"{prefix}.displayText", errors);
            var submittedText = NormalizeRequired(phrase.SubmittedText, $"{prefix}.submittedText", errors);
            ValidateOrder(phrase.Order, $"{prefix}.order", errors);

            // The id set is created per call, so phrase ids only need to be unique within one
            // group; two groups may reuse an id.
            if (id.Length > 0 && !phraseIds.Add(id))
            {
                AddError(errors, $"{prefix}.id", $"Duplicate phrase id '{id}' within group.");
            }

            result.Add(new StandardPhraseEntryDto
            {
                Id = id,
                DisplayText = displayText,
                SubmittedText = submittedText,
                Order = phrase.Order,
            });
        }

        return result
            .OrderBy(phrase => phrase.Order)
            .ThenBy(phrase => phrase.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Returns a new object so the shared static defaults are never handed out and changed through
    /// a returned configuration.
    /// </summary>
    private static StandardPhrasePathSourceDto ClonePathSource(StandardPhrasePathSourceDto source)
    {
        return new StandardPhrasePathSourceDto
        {
            Id = source.Id,
            Label = source.Label,
            Enabled = source.Enabled,
            Order = source.Order,
        };
    }

    private static string NormalizeRequired(string? value, string field, List<StandardPhraseValidationErrorDto> errors)
    {
        // Null and whitespace-only values both become an empty string and raise the same required
        // error.
        var normalized = value?.Trim() ?? string.Empty;
        if (normalized.Length == 0)
        {
            AddError(errors, field, "Value is required.");
        }

        return normalized;
    }

    private static void ValidateOrder(int order, string field, List<StandardPhraseValidationErrorDto> errors)
    {
        // Zero is allowed and there is no upper limit; duplicate orders are allowed and are
        // settled by the id tiebreak.
        if (order < 0)
        {
            AddError(errors, field, "Order must be zero or greater.");
        }
    }

    private static void AddError(List<StandardPhraseValidationErrorDto> errors, string field, string message)
    {
        errors.Add(new StandardPhraseValidationErrorDto
        {
            Field = field,
            Message = message,
        });
    }
}
