/*
 * Turns deserialized preset entries into profession configuration records and checks the mapped
 * set as a whole. ValidateAndMap throws on the first entry that lacks an Id, ProviderType or
 * SortOrder, or that names an unknown provider type. It then trims and defaults the remaining
 * fields and runs EnsureValidMapped over the result. ValidateMapped reports a problem as a
 * ValidateOptionsResult instead of throwing, so the same rules can serve options validation.
 * EnsureValidMapped turns that failure into an InvalidOperationException.
 */
using System.Collections.ObjectModel;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.AI;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.Services;

public sealed class HeroPrimaryProfessionPresetValidator
{
    public IReadOnlyList<HeroPrimaryProfessionSettingConfiguration> ValidateAndMap(
        string source,
        IReadOnlyList<HeroPrimaryProfessionPresetEntryDocument>? documents)
    {
        // Null here means the YAML produced no list at all, which is distinct from an empty list.
        if (documents is null)
        {
            throw new InvalidOperationException($"{source} is required.");
        }

        var professions = new List<HeroPrimaryProfessionSettingConfiguration>(documents.Count);
        foreach (var document in documents)
        {
            if (string.IsNullOrWhiteSpace(document.Id))
            {
                throw new InvalidOperationException($"{source} contains an item with an empty Id.");
            }

            if (string.IsNullOrWhiteSpace(document.ProviderType))
            {
                throw new InvalidOperationException($"{source}:{document.Id}:ProviderType must not be empty.");
            }

            if (!document.SortOrder.HasValue)
            {
                throw new InvalidOperationException($"{source}:{document.Id}:SortOrder is required.");
            }

            // Parsing comes after the emptiness check, so a blank ProviderType gets its own
            // message rather than the "is invalid" one.
            if (!AIProviderTypeExtensions.TryParseAIProviderType(document.ProviderType, out var providerType))
            {
                throw new InvalidOperationException(
                    $"{source}:{document.Id}:ProviderType '{document.ProviderType}' is invalid.");
            }

            // A missing Name, Family or SourceLabel becomes an empty string here and is then
            // rejected by EnsureValidMapped. Summary and Icon are optional and become null when
            // blank. DefaultEnabled defaults to true and IsBeta to false.
            professions.Add(new HeroPrimaryProfessionSettingConfiguration
            {
                Id = document.Id.Trim(),
                Name = document.Name?.Trim() ?? string.Empty,
                Family = document.Family?.Trim() ?? string.Empty,
                Summary = NormalizeOptionalValue(document.Summary),
                Icon = NormalizeOptionalValue(document.Icon),
                SourceLabel = document.SourceLabel?.Trim() ?? string.Empty,
                ProviderType = providerType,
                SortOrder = document.SortOrder.Value,
                DefaultEnabled = document.DefaultEnabled ?? true,
                IsBeta = document.IsBeta ?? false,
                DefaultParameters = NormalizeDefaultParameters(document.DefaultParameters)
            });
        }

        // An empty document list passes the loop unchanged and fails here with "must contain at
        // least one item".
        EnsureValidMapped(source, professions);
        // The list is wrapped read-only, so callers cannot add or remove entries through the
        // returned interface.
        return new ReadOnlyCollection<HeroPrimaryProfessionSettingConfiguration>(professions);
    }

    public ValidateOptionsResult ValidateMapped(
        string source,
        IReadOnlyList<HeroPrimaryProfessionSettingConfiguration>? professions)
    {
        if (professions is null)
        {
            return ValidateOptionsResult.Fail($"{source} configuration is required.");
        }

        if (professions.Count == 0)
        {
            return ValidateOptionsResult.Fail($"{source} must contain at least one item.");
        }

        // Ids and families are compared trimmed and ignoring case, so "Mage" and " mage" count as
        // duplicates.
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var seenFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var profession in professions)
        {
            // Checks run in this order and return at the first failing item, so each call reports
            // one problem at most.
            var id = profession.Id?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(id))
            {
                return ValidateOptionsResult.Fail($"{source} contains an item with an empty id.");
            }

            if (string.IsNullOrWhiteSpace(profession.Name))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:Name must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(profession.Family))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:Family must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(profession.SourceLabel))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:SourceLabel must not be empty.");
            }

            if (!seenIds.Add(id))
            {
                return ValidateOptionsResult.Fail($"{source} contains duplicate id '{id}'.");
            }

            // Family is known to be non-blank here because of the earlier check, so Trim cannot
            // see null.
            var family = profession.Family.Trim();
            if (!seenFamilies.Add(family))
            {
                return ValidateOptionsResult.Fail($"{source} contains duplicate family '{family}'.");
            }
        }

        return ValidateOptionsResult.Success;
    }

    public void EnsureValidMapped(
        string source,
        IReadOnlyList<HeroPrimaryProfessionSettingConfiguration>? professions)
    {
        var result = ValidateMapped(source, professions);
        if (result.Failed)
        {
            throw new InvalidOperationException(result.FailureMessage);
        }
    }

    private static Dictionary<string, string> NormalizeDefaultParameters(
        IReadOnlyDictionary<string, string>? defaultParameters)
    {
        // Copies the parameters into a new case-insensitive dictionary so lookups ignore key case.
        // Input keys that differ only by case, such as "Model" and "model", make the copy throw
        // ArgumentException.
        return defaultParameters is null
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string>(defaultParameters, StringComparer.OrdinalIgnoreCase);
    }

    private static string? NormalizeOptionalValue(string? value)
    {
        // Blank or whitespace-only values map to null, so an absent value and an empty one look
        // the same downstream.
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value.Trim();
    }
}
