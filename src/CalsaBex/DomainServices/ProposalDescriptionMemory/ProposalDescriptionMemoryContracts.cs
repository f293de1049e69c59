/*
 * Derives a stable project key from a filesystem path and declares the data shapes for the memory
 * context used when optimizing proposal descriptions. Resolve normalizes the path, builds a
 * lowercase slug from its last segment and appends a short hash of the full normalized path, so
 * same-named folders in different locations get distinct keys. The context classes are mutable
 * DTOs with empty defaults. Their computed HasContent and HasGuidance flags are excluded from
 * JSON, and HasContent depends on HasGuidance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.IO;

namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

public static partial class ProposalDescriptionProjectKey
{
    /// <summary>
    /// Example: "/work/My App/" normalizes to "/work/My App", the leaf "My App" lowercases to "my
    /// app", and the space becomes "-", giving "my-app__" followed by 10 hex digits. A root path
    /// trims to an empty leaf, and a leaf with no ASCII letters or digits trims to nothing; both
    /// fall back to "project".
    /// </summary>
    public static string Resolve(string projectPath)
    {
        var normalizedPath = NormalizeProjectPath(projectPath);
        var leafName = Path.GetFileName(normalizedPath);
        if (string.IsNullOrWhiteSpace(leafName))
        {
            leafName = "project";
        }

        var sanitizedLeafName = InvalidProjectKeyCharsRegex()
            .Replace(leafName.ToLowerInvariant(), "-")
            .Trim('-');
        if (string.IsNullOrWhiteSpace(sanitizedLeafName))
        {
            sanitizedLeafName = "project";
        }

        // The hash covers the whole normalized path with its original casing, not the slug, so
        // only identical normalized paths share a digest.
        var digest = Convert
            .ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalizedPath)))
            .ToLowerInvariant()[..10];
        return $"{sanitizedLeafName}__{digest}";
    }

    public static string NormalizeProjectPath(string projectPath)
    {
        // Null, empty and whitespace paths are rejected before GetFullPath; a relative path
        // resolves against the current working directory.
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            throw new ArgumentException("Project path is required.", nameof(projectPath));
        }

        // Removing trailing separators makes "/a/b/" and "/a/b" normalize identically, so both
        // yield the same key.
        return Path.GetFullPath(projectPath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Each run of characters outside a-z and 0-9 collapses to one dash; the input is lowercased
    /// first, so uppercase letters survive.
    /// </summary>
    [GeneratedRegex("[^a-z0-9]+", RegexOptions.Compiled)]
    private static partial Regex InvalidProjectKeyCharsRegex();
}

public sealed class DescriptionOptimizationMemoryContext
{
    public string ProjectKey { get; set; } = string.Empty;

    public string ProjectName { get; set; } = string.Empty;

    public string? ProjectSummary { get; set; }

    public List<string> Conventions { get; set; } = [];

    public List<DescriptionOptimizationMemoryExampleContextItem> SimilarExamples { get; set; } = [];

    public List<DescriptionOptimizationMemoryNegativePatternContextItem> NegativePatterns { get; set; } = [];

    public DescriptionOptimizationKeywordNormalizationContext KeywordNormalization { get; set; } = new();

    public List<string> UsedMemoryIds { get; set; } = [];

    public List<DescriptionOptimizationMemoryUsedItem> UsedMemories { get; set; } = [];

    public DescriptionOptimizationMemoryRetrievalDiagnostics RetrievalSummary { get; set; } = new();

    public int TokenBudgetHint { get; set; } = 1400;

    /// <summary>
    /// Only the summary, conventions, examples, negative patterns and keyword guidance count.
    /// Identity fields, used-memory lists and diagnostics never make this true.
    /// </summary>
    [JsonIgnore]
    public bool HasContent =>
        !string.IsNullOrWhiteSpace(ProjectSummary)
        || Conventions.Count > 0
        || SimilarExamples.Count > 0
        || NegativePatterns.Count > 0
        || KeywordNormalization.HasGuidance;
}

public sealed class DescriptionOptimizationMemoryExampleContextItem
{
    public string MemoryId { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public string Locale { get; set; } = string.Empty;

    public ProposalDescriptionMemoryUsageSourceType SourceType { get; set; } = ProposalDescriptionMemoryUsageSourceType.AutomaticAcceptedExample;

    public string RepositorySummary { get; set; } = string.Empty;

    public string RelevanceSummary { get; set; } = string.Empty;
}

public sealed class DescriptionOptimizationMemoryNegativePatternContextItem
{
    public string PatternId { get; set; } = string.Empty;

    public string Summary { get; set; } = string.Empty;

    public string AvoidanceSummary { get; set; } = string.Empty;

    public ProposalDescriptionMemoryUsageSourceType SourceType { get; set; } = ProposalDescriptionMemoryUsageSourceType.AutomaticNegativePattern;

    public string RepositorySummary { get; set; } = string.Empty;
}

public sealed class DescriptionOptimizationKeywordNormalizationContext
{
    public List<DescriptionOptimizationCanonicalKeywordContextItem> CanonicalKeywords { get; set; } = [];

    public List<DescriptionOptimizationAliasMappingContextItem> AliasMappings { get; set; } = [];

    public List<DescriptionOptimizationTypoCorrectionContextItem> TypoCorrections { get; set; } = [];

    public List<string> ExpandedQueryKeywords { get; set; } = [];

    /// <summary>
    /// True when any of the four keyword lists is non-empty; it is excluded from JSON, like
    /// HasContent.
    /// </summary>
    [JsonIgnore]
    public bool HasGuidance =>
        CanonicalKeywords.Count > 0
        || AliasMappings.Count > 0
        || TypoCorrections.Count > 0
        || ExpandedQueryKeywords.Count > 0;
}

public sealed class DescriptionOptimizationCanonicalKeywordContextItem
{
    public string CanonicalKeyword { get; set; } = string.Empty;

    public List<string> Aliases { get; set; } = [];
}
