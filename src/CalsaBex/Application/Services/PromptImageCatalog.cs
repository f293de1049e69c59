using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// The artwork plan of a prompt scenario: its stage style, art style, display mode and the
/// direction text the cover is drawn from, and the locales it is planned for.
/// </summary>
public sealed record PromptImageCatalogEntry(
    string StageStyleKey,
    string StageStyleLabel,
    string ArtStyle,
    string DisplayMode,
    string PromptDirection,
    IReadOnlyList<string> Locales);

/// <summary>
/// The fixed prompt image catalog. A catalogued scenario keeps its own plan; any other prompt
/// gets the plan its metadata's image block describes.
/// </summary>
public static class PromptImageCatalog
{
    private const string DefaultDisplayMode = "cover";

    /// <summary>
    /// Catalogued scenarios, matched without case. The source holds no catalogued entries, so
    /// every prompt is planned from its own metadata.
    /// </summary>
    private static readonly Dictionary<string, PromptImageCatalogEntry> Entries = new(StringComparer.OrdinalIgnoreCase);

    public static bool TryGetEntry(string? scenario, out PromptImageCatalogEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(scenario) && Entries.TryGetValue(scenario.Trim(), out var found))
        {
            entry = found;
            return true;
        }

        entry = null!;
        return false;
    }

    /// <summary>
    /// Returns the catalogued plan of the scenario, or builds one from the effective image
    /// definition: the stage style key falls back to the scenario, the label to the key, and the
    /// direction to the image prompt or the description.
    /// </summary>
    public static PromptImageCatalogEntry Resolve(PromptMetadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);
        if (TryGetEntry(metadata.Scenario, out var entry))
        {
            return entry;
        }

        var image = metadata.GetEffectiveImage();
        var stageStyleKey = FirstNonBlank(image?.StageStyleKey, metadata.Scenario);
        return new PromptImageCatalogEntry(
            stageStyleKey,
            FirstNonBlank(image?.StageStyleLabel, stageStyleKey),
            FirstNonBlank(image?.ArtStyle, string.Join('、', (image?.StyleTags ?? []).Where(tag => !string.IsNullOrWhiteSpace(tag)).Select(tag => tag.Trim()))),
            FirstNonBlank(image?.DisplayMode, DefaultDisplayMode),
            FirstNonBlank(image?.PromptDirection, image?.Prompt, metadata.Description),
            string.IsNullOrWhiteSpace(metadata.Locale) ? [] : [metadata.Locale.Trim()]);
    }

    private static string FirstNonBlank(params string?[] values)
    {
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim() ?? string.Empty;
    }
}
