/*
 * Validates the document subject theme options whenever the options system validates them, and
 * reports the first problem it finds as a failure message. Checks run in a fixed order: the
 * section exists, the default theme id is the agents baseline, and the theme list is not empty.
 * Each theme then needs a unique id, display and description keys, and distinct preview slot keys.
 * Last, the enabled theme ids are collected in one pass to confirm that the baseline theme is
 * enabled.
 */
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// Validates the controlled document subject theme configuration at startup.
/// Fail fast on malformed DI-facing settings so backend-driven theme rendering
/// never starts in an undefined state.
/// </summary>
public class DocumentSubjectThemesConfigurationValidator : IValidateOptions<DocumentSubjectThemesConfiguration>
{
    /// <summary>
    /// The default theme id must equal this value, ignoring case and surrounding spaces, and an
    /// enabled theme with this id must appear in Themes.
    /// </summary>
    public const string AgentsThemeId = "agents";

    /// <summary>
    /// Validates the document subject theme configuration.
    /// </summary>
    /// <param name="name">The name of the configuration section being validated.</param>
    /// <param name="options">The configuration options to validate.</param>
    /// <returns>Validation result containing success or failure details.</returns>
    public ValidateOptionsResult Validate(string? name, DocumentSubjectThemesConfiguration? options)
    {
        // A missing section fails at once, so every later check can read options without a null
        // check.
        if (options == null)
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes configuration is required.");
        }

        if (string.IsNullOrWhiteSpace(options.DefaultThemeId))
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:DefaultThemeId must not be empty.");
        }

        // The id is trimmed and compared ignoring case, so " Agents " passes and "agent" fails.
        if (!string.Equals(options.DefaultThemeId.Trim(), AgentsThemeId, StringComparison.OrdinalIgnoreCase))
        {
            return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:DefaultThemeId must be set to '{AgentsThemeId}'.");
        }

        // An empty list fails even when DefaultThemeId is valid, because the baseline theme cannot
        // be found without items.
        if (options.Themes.Count == 0)
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:Themes must contain at least one item.");
        }

        // Both sets ignore case and hold trimmed ids, so "Agents" and "agents" count as one id.
        var themeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var enabledThemeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var theme in options.Themes)
        {
            if (string.IsNullOrWhiteSpace(theme.Id))
            {
                return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:Themes contains an item with an empty id.");
            }

            var normalizedThemeId = theme.Id.Trim();
            // Add returns false for an id already seen, so "agents" followed by " AGENTS " fails
            // as a duplicate.
            if (!themeIds.Add(normalizedThemeId))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes contains duplicate id '{normalizedThemeId}'.");
            }

            if (string.IsNullOrWhiteSpace(theme.DisplayNameKey))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedThemeId}:DisplayNameKey must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(theme.DescriptionKey))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedThemeId}:DescriptionKey must not be empty.");
            }

            if (theme.PreviewSlotKeys.Count == 0)
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedThemeId}:PreviewSlotKeys must contain at least one value.");
            }

            // Slot keys only need to be unique within a single theme; two themes may share a key.
            var previewSlotKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var previewSlotKey in theme.PreviewSlotKeys)
            {
                if (string.IsNullOrWhiteSpace(previewSlotKey))
                {
                    return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedThemeId}:PreviewSlotKeys cannot contain empty values.");
                }

                if (!previewSlotKeys.Add(previewSlotKey.Trim()))
                {
                    return ValidateOptionsResult.Fail(
                        $"App:DocumentSubjectThemes:Themes:{normalizedThemeId}:PreviewSlotKeys contains duplicate value '{previewSlotKey}'.");
                }
            }

            // Disabled themes are still fully validated and still count for duplicate ids, but
            // they do not satisfy the baseline requirement below.
            if (theme.Enabled)
            {
                enabledThemeIds.Add(normalizedThemeId);
            }
        }

        // Because this set ignores case, an enabled theme with id "Agents" meets this rule.
        if (!enabledThemeIds.Contains(AgentsThemeId))
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes must include the enabled 'agents' baseline theme.");
        }

        return ValidateOptionsResult.Success;
    }
}
