/*
 * Cleans up prompt metadata in place. Every optional text is trimmed, and a blank or
 * whitespace-only text is set to null. Image style tags get the same trimming, then lose blanks
 * and case-insensitive duplicates.
 */
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Trims the optional texts of loaded prompt metadata in place; a blank text becomes null.
/// </summary>
internal static class PromptMetadataNormalizationExtensions
{
    /// <summary>
    /// Examples: "  ink " becomes "ink", "   " becomes null, and null stays null.
    /// </summary>
    public static string? NormalizeOptionalString(this string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>Blank style tags are dropped and duplicates removed ignoring case.</summary>
    public static void NormalizeImageDefinition(this PromptImageDefinition image)
    {
        // Applied to each optional text field, so later fallbacks such as "first non-blank" see
        // null instead of whitespace.
        image.Prompt = image.Prompt.NormalizeOptionalString();
        image.Alt = image.Alt.NormalizeOptionalString();
        image.AspectRatio = image.AspectRatio.NormalizeOptionalString();
        image.StageStyleKey = image.StageStyleKey.NormalizeOptionalString();
        image.StageStyleLabel = image.StageStyleLabel.NormalizeOptionalString();
        image.ArtStyle = image.ArtStyle.NormalizeOptionalString();
        image.DisplayMode = image.DisplayMode.NormalizeOptionalString();
        image.PromptDirection = image.PromptDirection.NormalizeOptionalString();
        // A null tag list becomes empty. Distinct keeps the first spelling, so [" Ink", "ink", ""]
        // becomes ["Ink"].
        image.StyleTags = (image.StyleTags ?? [])
            .Where(tag => !string.IsNullOrWhiteSpace(tag))
            .Select(tag => tag.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Only these six keys and texts are normalized; other fields of the configuration are left
    /// untouched.
    /// </summary>
    public static void NormalizeScenarioConfiguration(this PromptScenarioConfiguration configuration)
    {
        configuration.ScriptKey = configuration.ScriptKey.NormalizeOptionalString();
        configuration.GroupKey = configuration.GroupKey.NormalizeOptionalString();
        configuration.DisplayNameKey = configuration.DisplayNameKey.NormalizeOptionalString();
        configuration.DisplayName = configuration.DisplayName.NormalizeOptionalString();
        configuration.DescriptionKey = configuration.DescriptionKey.NormalizeOptionalString();
        configuration.Description = configuration.Description.NormalizeOptionalString();
    }
}
