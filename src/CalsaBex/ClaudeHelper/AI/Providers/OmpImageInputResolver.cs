using System.IO;
using System.Linq;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Whether OMP accepts image input for a given model.
/// </summary>
public enum OmpImageInputSupport
{
    /// <summary>OMP's <c>models.yml</c> lists image input for every matching entry.</summary>
    Accepts,

    /// <summary>Every matching <c>models.yml</c> entry exists but none accepts image input.</summary>
    TextOnly,

    /// <summary><c>models.yml</c> is missing, unparseable, has no provider, or none match.</summary>
    Unknown
}

/// <summary>
/// OMP's image-input determination for one model, with the reason code for the non-accepting cases.
/// </summary>
public sealed record OmpImageInputDecision(OmpImageInputSupport Support, string? ReasonCode)
{
    public const string TextOnlyReason = "model_text_only";
    public const string UnknownReason = "model_unknown";

    public static OmpImageInputDecision Accepts { get; } = new(OmpImageInputSupport.Accepts, ReasonCode: null);
    public static OmpImageInputDecision TextOnly { get; } = new(OmpImageInputSupport.TextOnly, TextOnlyReason);
    public static OmpImageInputDecision Unknown { get; } = new(OmpImageInputSupport.Unknown, UnknownReason);

    public bool AcceptsImages => Support == OmpImageInputSupport.Accepts;
}

/// <summary>
/// A provider/model pair from OMP's <c>models.yml</c> together with its image-input determination.
/// </summary>
public sealed record OmpModelImageEntry(string Provider, string ModelId, OmpImageInputDecision Decision);

/// <summary>
/// Resolves whether OMP accepts image input for a model from the OMP custom-model configuration
/// (<c>&lt;home&gt;/.omp/agent/models.yml</c>). Unreadable or unparseable files are the Unknown
/// case, never an exception.
/// </summary>
public static class OmpImageInputResolver
{
    /// <summary>
    /// OMP's custom-model configuration file name.
    /// </summary>
    public const string ModelsFileName = "models.yml";

    private const string ImageKind = "image";

    /// <summary>
    /// Returns OMP's agent directory (<c>&lt;home&gt;/.omp/agent</c>) for the given home directory.
    /// </summary>
    public static string ResolveAgentDirectory(string homeDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(homeDirectory);
        return Path.Combine(homeDirectory, ".omp", "agent");
    }

    /// <summary>
    /// Determines whether OMP accepts image input for the selected model. A configured id matches
    /// the selection bare, or an entry whose composed <c>provider/id</c> ref matches it (the
    /// provider prefix case-insensitively). When an explicit provider is supplied, only that
    /// provider's configured ids match, compared to the selection with that provider's prefix
    /// stripped. Matches that disagree resolve to Unknown.
    /// </summary>
    public static OmpImageInputDecision Decide(string? homeDirectory, string? provider, string model)
    {
        var selected = Normalize(model);
        if (selected is null || string.IsNullOrWhiteSpace(homeDirectory))
        {
            return OmpImageInputDecision.Unknown;
        }

        var file = TryLoad(homeDirectory);
        if (file?.Providers is null)
        {
            return OmpImageInputDecision.Unknown;
        }

        var explicitProvider = Normalize(provider);
        var matches = new List<OmpImageInputDecision>();
        foreach (var (providerName, config) in file.Providers)
        {
            foreach (var entry in config?.Models ?? [])
            {
                // Entries without an id are skipped rather than failing the whole decision; the
                // entry's own input list decides its classification.
                if (entry?.Id is not null && MatchesEntry(providerName, entry.Id, explicitProvider, selected))
                {
                    matches.Add(ClassifyInput(entry));
                }
            }
        }

        if (matches.Count == 0)
        {
            return OmpImageInputDecision.Unknown;
        }

        // One accepting and one text-only match fall through both checks to Unknown, so a model
        // configured differently under two providers never counts as accepting.
        if (matches.All(decision => decision.Support == OmpImageInputSupport.Accepts))
        {
            return OmpImageInputDecision.Accepts;
        }

        if (matches.All(decision => decision.Support == OmpImageInputSupport.TextOnly))
        {
            return OmpImageInputDecision.TextOnly;
        }

        return OmpImageInputDecision.Unknown;
    }

    /// <summary>
    /// Enumerates every configured model in <c>models.yml</c> with its image-input determination.
    /// Null when the file is missing or unparseable, so callers keep the current list instead of
    /// blanking it.
    /// </summary>
    public static IReadOnlyList<OmpModelImageEntry>? ListModels(string? homeDirectory)
    {
        if (string.IsNullOrWhiteSpace(homeDirectory))
        {
            return null;
        }

        var file = TryLoad(homeDirectory);
        // Returns null rather than an empty list, so a broken file is distinguishable from a file
        // with no models.
        if (file?.Providers is null)
        {
            return null;
        }

        var entries = new List<OmpModelImageEntry>();
        foreach (var (providerName, config) in file.Providers)
        {
            foreach (var entry in config?.Models ?? [])
            {
                if (entry?.Id is not null)
                {
                    entries.Add(new OmpModelImageEntry(providerName, entry.Id, ClassifyInput(entry)));
                }
            }
        }

        return entries;
    }

    private static bool MatchesEntry(string providerName, string configuredId, string? explicitProvider, string selected)
    {
        if (explicitProvider is not null)
        {
            // With an explicit provider, entries under other providers never match, even if their
            // id equals the selection.
            return string.Equals(providerName, explicitProvider, StringComparison.OrdinalIgnoreCase)
                && string.Equals(configuredId, StripPrefix(selected, explicitProvider), StringComparison.Ordinal);
        }

        // Without an explicit provider, a selection like "acme/gpt-x" matches id "gpt-x" under
        // provider "acme" (prefix compared case-insensitively, id compared exactly).
        if (selected.StartsWith(providerName + "/", StringComparison.OrdinalIgnoreCase)
            && string.Equals(configuredId, selected[(providerName.Length + 1)..], StringComparison.Ordinal))
        {
            return true;
        }

        // The bare fallback also lets an id that itself contains a slash match the full selection
        // as written.
        return string.Equals(configuredId, selected, StringComparison.Ordinal);
    }

    private static string StripPrefix(string selected, string provider)
    {
        // The prefix is removed only when followed by "/"; a selection without it is compared
        // unchanged.
        return selected.StartsWith(provider + "/", StringComparison.OrdinalIgnoreCase)
            ? selected[(provider.Length + 1)..]
            : selected;
    }

    private static OmpImageInputDecision ClassifyInput(OmpModelEntry entry)
    {
        // A missing input list is Unknown, not TextOnly, so only an explicit list without "image"
        // marks a model text-only.
        if (entry.Input is null)
        {
            return OmpImageInputDecision.Unknown;
        }

        // The kind must be exactly "image"; "Image" or "IMAGE" counts as text-only.
        return entry.Input.Any(kind => string.Equals(kind, ImageKind, StringComparison.Ordinal))
            ? OmpImageInputDecision.Accepts
            : OmpImageInputDecision.TextOnly;
    }

    private static OmpModelsFile? TryLoad(string homeDirectory)
    {
        try
        {
            var path = Path.Combine(ResolveAgentDirectory(homeDirectory), ModelsFileName);
            var yaml = File.ReadAllText(path);
            // Camel-case naming maps YAML keys such as "providers", "models", "id" and "input";
            // unmatched keys are ignored so extra settings do not make the file unparseable.
            return new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .IgnoreUnmatchedProperties()
                .Build()
                .Deserialize<OmpModelsFile>(yaml);
        }
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException
            or YamlDotNet.Core.YamlException
            or ArgumentException
            or NotSupportedException
            or InvalidOperationException)
        {
            // Read and parse failures collapse to null, which both callers treat as Unknown or "no
            // list" instead of throwing.
            return null;
        }
    }

    private static string? Normalize(string? value)
    {
        // Trimming means " sonnet " and "sonnet" select the same entry; whitespace-only input
        // becomes null.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private sealed class OmpModelsFile
    {
        public Dictionary<string, OmpProviderConfig>? Providers { get; set; }
    }

    private sealed class OmpProviderConfig
    {
        public List<OmpModelEntry>? Models { get; set; }
    }

    private sealed class OmpModelEntry
    {
        public string? Id { get; set; }
        public List<string>? Input { get; set; }
    }
}
