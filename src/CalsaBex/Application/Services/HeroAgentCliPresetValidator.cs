/*
 * Turns raw YAML preset entries into HeroAgentCliSettingConfiguration items in two stages.
 * ValidateAndMap checks each entry's Id, ProviderType, SortOrder, Features and
 * BuiltInSkillsReasonCode, then trims and normalizes them and stops with an exception at the first
 * problem. The mapped list then goes through ValidateMapped, which requires at least one item and
 * non-blank Name, Family and SourceLabel, and rejects duplicate ids or families. ValidateMapped
 * reports the first failure as a ValidateOptionsResult; EnsureValidMapped turns that into an
 * exception. Every message is prefixed with the caller's source text, and per-entry messages add
 * the entry id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Validates raw (un-normalized) preset document entries intended for the HeroAgentCli section.
/// </summary>
public sealed class HeroAgentCliPresetValidator
{
    /// <summary>
    /// Its order is the canonical order that NormalizeFeatures sorts an entry's features into.
    /// </summary>
    public static readonly IReadOnlyList<string> RecognizedFeatures = AgentCliFeatureCatalog.Keys;

    /// <summary>
    /// Input is matched case-insensitively, and the stored value is the spelling used here; for
    /// example, " Plugin_Dir " becomes "plugin_dir".
    /// </summary>
    public static readonly IReadOnlyList<string> RecognizedBuiltInSkillsReasonCodes =
    [
        "plugin_dir",
        "env_skill_paths",
        "skill_flags_name_precedence",
        "no_startup_mechanism",
        "not_verified",
        "not_wired",
        "not_installable",
        "prepared_plugin_dir",
    ];

    /// <summary>
    /// Validates required raw fields, parses ProviderType, and maps a non-empty document list
    /// into the strongly-typed Contracts model. Throws InvalidOperationException on any failure.
    /// </summary>
    public IReadOnlyList<CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration> ValidateAndMap(
        string source,
        IReadOnlyList<HeroAgentCliPresetEntryDocument>? documents)
    {
        if (documents == null)
        {
            throw new InvalidOperationException($"{source} is required.");
        }

        // An empty document list passes this loop and is rejected afterwards by EnsureValidMapped.
        var mapped = new List<CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration>(documents.Count);
        foreach (var document in documents)
        {
            // Id is checked first because every later message names the entry by its Id.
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

            // Runs only after the blank check, so an unparseable but non-blank ProviderType gets
            // its own message that quotes the raw value.
            if (!AIProviderTypeExtensions.TryParseAIProviderType(document.ProviderType, out var providerType))
            {
                throw new InvalidOperationException(
                    $"{source}:{document.Id}:ProviderType '{document.ProviderType}' is invalid.");
            }

            // Name, Family and SourceLabel become empty strings when missing, and ValidateMapped
            // rejects them later. Icon, by contrast, is optional and becomes null when blank. An
            // exception from NormalizeFeatures or NormalizeBuiltInSkillsReasonCode stops the
            // mapping before the entry is added.
            mapped.Add(new CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration
            {
                Id = document.Id.Trim(),
                Name = document.Name?.Trim() ?? string.Empty,
                Family = document.Family?.Trim() ?? string.Empty,
                Icon = NormalizeOptionalValue(document.Icon),
                SourceLabel = document.SourceLabel?.Trim() ?? string.Empty,
                ProviderType = providerType,
                SortOrder = document.SortOrder.Value,
                DefaultEnabled = document.DefaultEnabled ?? true,
                IsBeta = document.IsBeta ?? false,
                DefaultParameters = NormalizeDefaultParameters(document.DefaultParameters),
                Features = NormalizeFeatures(source, document.Id.Trim(), document.Features),
                BuiltInSkillsReasonCode = NormalizeBuiltInSkillsReasonCode(
                    source,
                    document.Id.Trim(),
                    document.BuiltInSkillsReasonCode),
            });
        }

        // Uniqueness is checked only after all entries are mapped, so a duplicate id is reported
        // only if every entry passed its own checks.
        EnsureValidMapped(source, mapped);
        return new ReadOnlyCollection<CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration>(mapped);
    }

    /// <summary>
    /// Validates the already-mapped, normalized collection for required fields and uniqueness.
    /// </summary>
    public ValidateOptionsResult ValidateMapped(
        string source,
        IReadOnlyList<CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration>? agentClis)
    {
        if (agentClis == null)
        {
            return ValidateOptionsResult.Fail($"{source} configuration is required.");
        }

        if (agentClis.Count == 0)
        {
            return ValidateOptionsResult.Fail($"{source} must contain at least one item.");
        }

        // Case-insensitive sets, so "Alpha" and "alpha" count as the same id or family.
        var identifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var families = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var agentCli in agentClis)
        {
            // Trimmed here as well, since this method can also be called with lists that did not
            // come through ValidateAndMap.
            var id = agentCli.Id?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(id))
            {
                return ValidateOptionsResult.Fail($"{source} contains an item with an empty id.");
            }

            if (string.IsNullOrWhiteSpace(agentCli.Name))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:Name must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(agentCli.Family))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:Family must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(agentCli.SourceLabel))
            {
                return ValidateOptionsResult.Fail($"{source}:{id}:SourceLabel must not be empty.");
            }

            // Added only after the required-field checks, so an item that fails on Name, Family or
            // SourceLabel is reported for that rather than as a duplicate.
            if (!identifiers.Add(id))
            {
                return ValidateOptionsResult.Fail($"{source} contains duplicate id '{id}'.");
            }

            // Each family may belong to only one preset; two entries with the family " X" and "x"
            // fail as duplicates.
            var family = agentCli.Family.Trim();
            if (!families.Add(family))
            {
                return ValidateOptionsResult.Fail($"{source} contains duplicate family '{family}'.");
            }
        }

        return ValidateOptionsResult.Success;
    }

    public void EnsureValidMapped(
        string source,
        IReadOnlyList<CalsaBex.Application.Contracts.Configuration.HeroAgentCliSettingConfiguration>? agentClis)
    {
        var result = ValidateMapped(source, agentClis);
        if (result.Failed)
        {
            throw new InvalidOperationException(result.FailureMessage);
        }
    }

    /// <summary>
    /// Keys are copied into a case-insensitive dictionary; the Dictionary constructor throws
    /// ArgumentException when two source keys differ only by case, such as "Model" and "model".
    /// </summary>
    private static Dictionary<string, string> NormalizeDefaultParameters(
        IReadOnlyDictionary<string, string>? defaultParameters)
    {
        return defaultParameters == null
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string>(defaultParameters, StringComparer.OrdinalIgnoreCase);
    }

    private static string? NormalizeOptionalValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Trim();
    }

    private static string NormalizeBuiltInSkillsReasonCode(
        string source,
        string entryId,
        string? reasonCode)
    {
        // A whitespace-only value trims to empty and is reported as missing rather than as
        // unrecognized.
        var normalizedCode = reasonCode?.Trim();
        if (string.IsNullOrEmpty(normalizedCode))
        {
            throw new InvalidOperationException(
                $"{source}:{entryId}:BuiltInSkillsReasonCode is required.");
        }

        var canonical = RecognizedBuiltInSkillsReasonCodes
            .FirstOrDefault(recognized =>
                string.Equals(recognized, normalizedCode, StringComparison.OrdinalIgnoreCase));

        if (canonical == null)
        {
            // The message quotes the value as written in the file, before trimming.
            throw new InvalidOperationException(
                $"{source}:{entryId}:BuiltInSkillsReasonCode value '{reasonCode}' is not recognized. " +
                $"Allowed values: {string.Join(", ", RecognizedBuiltInSkillsReasonCodes)}.");
        }

        return canonical;
    }

    private static List<string> NormalizeFeatures(
        string source,
        string entryId,
        IReadOnlyList<string>? features)
    {
        // Leaving out Features is allowed and yields an empty list; only blank or unknown items
        // are errors.
        if (features == null)
        {
            return [];
        }

        // Case-insensitive set, so listing the same feature twice in different casing keeps one
        // copy.
        var normalizedOverrides = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var feature in features)
        {
            var normalizedFeature = feature?.Trim();
            if (string.IsNullOrEmpty(normalizedFeature))
            {
                throw new InvalidOperationException(
                    $"{source}:{entryId}:Features must not contain blank values.");
            }

            var canonical = RecognizedFeatures
                .FirstOrDefault(supported =>
                    string.Equals(supported, normalizedFeature, StringComparison.OrdinalIgnoreCase));

            if (canonical == null)
            {
                throw new InvalidOperationException(
                    $"{source}:{entryId}:Features value '{feature}' is not recognized. " +
                    $"Allowed values: {string.Join(", ", RecognizedFeatures)}.");
            }

            normalizedOverrides.Add(canonical);
        }

        // Normalize to a deterministic canonical order from the known-features list.
        return RecognizedFeatures
            .Where(normalizedOverrides.Contains)
            .ToList();
    }
}
