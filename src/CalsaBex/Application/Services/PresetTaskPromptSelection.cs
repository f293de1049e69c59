using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.Models;
using Microsoft.Extensions.Logging.Abstractions;

namespace CalsaBex.Application.Services;

/// <summary>
/// The prompt a preset task renders for one request: the locale, the variant (null for a preset
/// with plain locale prompts), whether no variant matched and the fallback was taken, and the
/// agent family the choice was made for.
/// </summary>
public sealed record PresetTaskResolvedPromptSelection(
    string Locale,
    string Strategy,
    bool UsedFallback,
    string? VariantId,
    string? AgentFamily);

/// <summary>
/// An agent family is the provider name in lowercase letters and digits without a trailing "cli",
/// so "claude-code", "ClaudeCode" and ClaudeCodeCli all give "claudecode".
/// </summary>
public static class PresetTaskAgentFamilies
{
    public static string Resolve(AIProviderType providerType) => Normalize(providerType.ToString());

    public static string Normalize(string name)
    {
        var key = new string(name.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        return key.EndsWith("cli", StringComparison.Ordinal) ? key[..^3] : key;
    }
}

public sealed partial record PresetTaskRequirementDefinition
{
    public bool IsAgentRequirement => string.Equals(Type?.Trim(), PresetTaskRequirementTypes.Agent, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The named agents; a requirement without a list names its one agent in Name.
    /// </summary>
    public IReadOnlyList<string> AgentFamilies => (Names is { Count: > 0 } ? Names : [Name])
        .Where(name => !string.IsNullOrWhiteSpace(name))
        .Select(name => name.Trim())
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// An agent requirement naming "any" (or no agent at all) is met by every agent.
    /// </summary>
    public bool IsUniversalAgentRequirement => AgentFamilies.Count == 0
        || AgentFamilies.Contains(PresetTaskAgentRequirementModes.Any, StringComparer.OrdinalIgnoreCase);

    public bool Supports(AIProviderType providerType)
        => IsUniversalAgentRequirement
           || AgentFamilies.Any(name => PresetTaskAgentFamilies.Normalize(name) == PresetTaskAgentFamilies.Resolve(providerType));
}

public sealed partial record PresetTaskDefinition
{
    private const string PromptsFolderName = "prompts";
    private const string PromptFileExtension = ".md";

    /// <summary>
    /// The prompt locale for a requested one: the same locale, else one of its language ("zh" for
    /// "zh-CN"), else the prompt package's default locale, else the first supported one. A preset
    /// that names no locales keeps the requested one.
    /// </summary>
    public string ResolvePromptLocale(string requestedLocale)
    {
        var requested = requestedLocale?.Trim() ?? string.Empty;
        var supported = PromptPackage.SupportedLocales.Count > 0 ? PromptPackage.SupportedLocales : SupportedLocales;
        var language = requested.Split('-', 2)[0];
        return supported.FirstOrDefault(locale => string.Equals(locale, requested, StringComparison.OrdinalIgnoreCase))
            ?? supported.FirstOrDefault(locale => string.Equals(locale.Split('-', 2)[0], language, StringComparison.OrdinalIgnoreCase))
            ?? (string.IsNullOrWhiteSpace(PromptPackage.DefaultLocale) ? null : PromptPackage.DefaultLocale)
            ?? supported.FirstOrDefault()
            ?? requested;
    }

    /// <summary>
    /// Without variants the prompt is chosen by locale alone ("legacy-locales"). With variants the
    /// first one whose every selector matches wins: "agent" by agent family, "language" by locale
    /// or its language; an unknown selector never matches. When none matches, the fallback variant
    /// is taken (or none).
    /// </summary>
    public PresetTaskResolvedPromptSelection ResolvePromptSelection(string locale, string? agentFamily)
    {
        if (!PromptPackage.UsesVariants)
        {
            return new PresetTaskResolvedPromptSelection(locale, "legacy-locales", false, null, agentFamily);
        }

        var matched = PromptPackage.Variants.FirstOrDefault(variant => variant.Match.All(selector => selector.Key.Trim().ToLowerInvariant() switch
        {
            PresetTaskPromptSelectorNames.Agent => agentFamily is not null
                && selector.Value.Any(value => PresetTaskAgentFamilies.Normalize(value) == PresetTaskAgentFamilies.Normalize(agentFamily)),
            PresetTaskPromptSelectorNames.Language => selector.Value.Any(value =>
                string.Equals(value, locale, StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, locale.Split('-', 2)[0], StringComparison.OrdinalIgnoreCase)),
            _ => false
        }));
        var variantId = (matched ?? PromptPackage.FallbackVariant)?.Id;
        return new PresetTaskResolvedPromptSelection(locale, "variants", matched is null, variantId, agentFamily);
    }

    /// <summary>
    /// Renders the selected prompt file of the plugin folder with Handlebars: prompts/&lt;variant
    /// id&gt;.md for a variant, else prompts/&lt;locale&gt;.md. A missing file is a request error.
    /// </summary>
    public string RenderPrompt(PresetTaskResolvedPromptSelection selection, IDictionary<string, object?> variables)
    {
        var promptPath = Path.Combine(
            PluginRootPath ?? string.Empty,
            PromptsFolderName,
            (selection.VariantId ?? selection.Locale) + PromptFileExtension);
        if (!File.Exists(promptPath))
        {
            throw new SessionCreationRequestException($"Preset task '{Id}' has no prompt file '{promptPath}'.");
        }

        var renderer = new HandlebarsTemplateRenderer(NullLogger<HandlebarsTemplateRenderer>.Instance, new HandlebarsOptions());
        return renderer.Render(File.ReadAllText(promptPath), variables);
    }
}
