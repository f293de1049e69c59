using System.Text.Json;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Describes whether Pi can receive image input for an explicitly selected model.
/// Accepts means the model is known to accept images, TextOnly means it is a known
/// text-only model, and Unknown means the file is absent or has no decisive
/// modality metadata for that model.
/// </summary>
public sealed record PiImageInputDecision(PiImageInputSupport Support, string? ReasonCode)
{
    /// <summary>
    /// Only Accepts counts as image-capable; Unknown and TextOnly both read false, so callers
    /// wanting to tell them apart must check Support.
    /// </summary>
    public bool AcceptsImages => Support == PiImageInputSupport.Accepts;

    /// <summary>The model was found and its modality list does not include image.</summary>
    public const string TextOnlyReason = "model_text_only";

    /// <summary>The catalog is absent or carries no decisive modality metadata.</summary>
    public const string UnknownReason = "model_unknown";

    /// <summary>
    /// Shared singleton decisions; the record is immutable, so reusing one instance per outcome is
    /// harmless and keeps equality checks simple.
    /// </summary>
    public static PiImageInputDecision Accepts { get; } =
        new(PiImageInputSupport.Accepts, ReasonCode: null);

    public static PiImageInputDecision TextOnly { get; } =
        new(PiImageInputSupport.TextOnly, TextOnlyReason);

    public static PiImageInputDecision Unknown { get; } =
        new(PiImageInputSupport.Unknown, UnknownReason);
}

/// <summary>A read-only view of a single catalog entry with its modality decision.</summary>
public sealed record PiModelImageEntry(string Provider, string ModelId, PiImageInputDecision Decision);

/// <summary>
/// Reads Pi's <c>models.json</c> catalog and classifies, for an explicitly
/// selected model, whether it accepts image input. Selection is narrow: only the
/// provider/model that Pi is actually asked to use is decided. An absent file, or
/// a model with no decisive <c>input</c> modality, is <see
/// cref="PiImageInputSupport.Unknown"/>, never a guess of <see cref="PiImageInputSupport.TextOnly"/>.
/// <para>This type owns only catalog discovery and classification. It does not
/// select a model, run a command, or inspect messages; runtime behavior is driven
/// by <see cref="PiImageInputDecision"/> through the caller that owns selection.</para>
/// </summary>
public static class PiImageInputResolver
{
    private const string AgentDirectoryEnvironmentVariable = "PI_CODING_AGENT_DIR";
    private const string ImageKind = "image";

    /// <summary>The Pi catalog file name.</summary>
    public const string ModelsFileName = "models.json";

    /// <summary>
    /// Resolves the Pi agent directory: the PI_CODING_AGENT_DIR variable, otherwise the
    /// user profile's ".pi\agent" directory. This does not search for or choose a
    /// catalog file; it names the directory from which the catalog is read.
    /// </summary>
    public static string ResolveAgentDirectory()
    {
        // A whitespace-only value is treated as unset, falling back to the profile directory
        // rather than resolving a blank path.
        var configured = Environment.GetEnvironmentVariable(AgentDirectoryEnvironmentVariable);
        return !string.IsNullOrWhiteSpace(configured)
            ? configured
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".pi",
                "agent");
    }

    /// <summary>
    /// Classifies image support for the model Pi is explicitly selected to use.
    /// An explicit provider pins the lookup to that provider (a matching prefix on
    /// the model is stripped); without one, a model prefixed with a provider name is
    /// matched by its remaining id in that provider, and the full model id is matched
    /// against every provider's model list. Never produces a TextOnly
    /// from the absence of information — only a decisive non-image modality does.
    /// </summary>
    public static PiImageInputDecision Decide(string? provider, string? model, string? agentDirectory = null)
    {
        // A blank or missing model cannot be looked up, so it is Unknown before the catalog is
        // touched.
        var selected = Normalize(model);
        if (selected is null)
        {
            return PiImageInputDecision.Unknown;
        }

        // The document is disposed at method end, so no JsonElement taken from it may escape;
        // ClassifyInput returns only shared decision values.
        using var document = TryLoad(agentDirectory ?? ResolveAgentDirectory());
        if (document is null
            || !document.RootElement.TryGetProperty("providers", out var providers)
            || providers.ValueKind != JsonValueKind.Object)
        {
            return PiImageInputDecision.Unknown;
        }

        var explicitProvider = Normalize(provider);

        // Providers are walked in catalog order and the first matching id wins, so with no
        // explicit provider an id present in two providers is decided by whichever appears first.
        foreach (var (providerName, providerElement) in providers.EnumerateObject().Select(p => (p.Name, p.Value)))
        {
            // Without an explicit provider every provider matches, so "openai/gpt-x" is looked up
            // as "gpt-x" under a provider named openai and as the whole string elsewhere.
            if (!MatchesProvider(providerName, explicitProvider, selected, out var modelId))
            {
                continue;
            }

            // A provider without a models array is skipped rather than ending the search, so a
            // later provider can still decide.
            if (!providerElement.TryGetProperty("models", out var modelsElement)
                || modelsElement.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var modelEntry in modelsElement.EnumerateArray())
            {
                // Id comparison is ordinal and case-sensitive, unlike the provider-name match;
                // entries with no string id never match.
                if (ReadString(modelEntry, "id") != modelId)
                {
                    continue;
                }

                return ClassifyInput(modelEntry);
            }
        }

        // Reaching here means the model is absent from every matching provider, which is Unknown,
        // not TextOnly.
        return PiImageInputDecision.Unknown;
    }

    /// <summary>
    /// Enumerates every <c>(provider, modelId, decision)</c> triple discoverable
    /// from the catalog at the resolved agent path, with the same decisive
    /// modality classification <see cref="Decide"/> applies. Returns <c>null</c>
    /// when the catalog is absent, unreadable, or has no <c>providers</c> object.
    /// Pure discovery only: it does not load providers, expand aliases,
    /// apply inline thinking suffixes, or make any model-selection decision.
    /// </summary>
    public static IReadOnlyList<PiModelImageEntry>? ListModels(string? agentDirectory = null)
    {
        using var document = TryLoad(agentDirectory ?? ResolveAgentDirectory());
        if (document is null
            || !document.RootElement.TryGetProperty("providers", out var providers)
            || providers.ValueKind != JsonValueKind.Object)
        {
            // Null, unlike an empty list, tells callers the catalog itself could not be used.
            return null;
        }

        var result = new List<PiModelImageEntry>();
        foreach (var provider in providers.EnumerateObject())
        {
            var providerElement = provider.Value;
            if (!providerElement.TryGetProperty("models", out var modelsElement)
                || modelsElement.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var modelEntry in modelsElement.EnumerateArray())
            {
                var id = ReadString(modelEntry, "id");
                // Entries without a string id are dropped since they could never be selected by
                // Decide.
                if (id is null)
                {
                    continue;
                }

                result.Add(new PiModelImageEntry(
                    Provider: provider.Name,
                    ModelId: id,
                    Decision: ClassifyInput(modelEntry)));
            }
        }

        return result;
    }

    private static bool MatchesProvider(
        string providerName,
        string? explicitProvider,
        string selected,
        out string modelId)
    {
        if (explicitProvider is not null)
        {
            // The prefix is stripped only when it names the same provider, e.g. provider "openai"
            // with "openai/gpt-x" looks up "gpt-x"; "other/gpt-x" stays whole.
            modelId = StripPrefix(selected, explicitProvider);
            return string.Equals(providerName, explicitProvider, StringComparison.OrdinalIgnoreCase);
        }

        // The slash is required so provider "open" does not strip a prefix from "openai/gpt-x".
        if (selected.StartsWith(providerName + "/", StringComparison.OrdinalIgnoreCase))
        {
            modelId = selected[(providerName.Length + 1)..];
            return true;
        }

        modelId = selected;
        return true;
    }

    private static string StripPrefix(string selected, string provider)
    {
        return selected.StartsWith(provider + "/", StringComparison.OrdinalIgnoreCase)
            ? selected[(provider.Length + 1)..]
            : selected;
    }

    /// <summary>
    /// Decides image support from a concrete catalog model entry. Only an <c>input</c>
    /// array that includes <c>image</c> declares Accepts; an <c>input</c> array
    /// without <c>image</c> is TextOnly; an entry with no <c>input</c> array
    /// remains Unknown.
    /// </summary>
    private static PiImageInputDecision ClassifyInput(JsonElement entry)
    {
        // A missing or non-array input yields Unknown; an empty array yields TextOnly, since it is
        // still a decisive list.
        if (!entry.TryGetProperty("input", out var input) || input.ValueKind != JsonValueKind.Array)
        {
            return PiImageInputDecision.Unknown;
        }

        foreach (var modality in input.EnumerateArray())
        {
            // Matching is ordinal, so "Image" or a non-string element does not count as image
            // support.
            if (modality.ValueKind == JsonValueKind.String
                && string.Equals(modality.GetString(), ImageKind, StringComparison.Ordinal))
            {
                return PiImageInputDecision.Accepts;
            }
        }

        return PiImageInputDecision.TextOnly;
    }

    private static JsonDocument? TryLoad(string agentDirectory)
    {
        // Every expected read or parse failure collapses to null so a broken catalog degrades to
        // Unknown instead of throwing; other exceptions still propagate.
        try
        {
            return JsonDocument.Parse(File.ReadAllBytes(Path.Combine(agentDirectory, ModelsFileName)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    private static string? ReadString(JsonElement element, string property)
    {
        return element.ValueKind == JsonValueKind.Object
               && element.TryGetProperty(property, out var value)
               && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    private static string? Normalize(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
