/*
 * Checks the bound document subject theme settings when the options are built and returns the
 * first rule broken as a failure whose message names the config path, or Success when none is.
 * Theme ids are trimmed and compared ignoring case. The default id must be agents, and some
 * enabled theme must also be agents. Every theme needs display and description keys and at least
 * one distinct, non-blank preview slot key.
 */
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// Validates the persisted document subject theme rule set at startup.
/// </summary>
public class DocumentSubjectThemesConfigurationValidator : IValidateOptions<DocumentSubjectThemesConfiguration>
{
    /// <summary>
    /// Baseline theme id, matched ignoring case against both DefaultThemeId and the set of enabled
    /// theme ids.
    /// </summary>
    public const string AgentsThemeId = "agents";

    public ValidateOptionsResult Validate(string? name, DocumentSubjectThemesConfiguration? options)
    {
        if (options is null)
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes configuration is required.");
        }

        if (string.IsNullOrWhiteSpace(options.DefaultThemeId))
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:DefaultThemeId must not be empty.");
        }

        // Trimmed before the comparison, so a default of " AGENTS " is accepted.
        var trimmedDefaultThemeId = options.DefaultThemeId.Trim();
        if (!string.Equals(trimmedDefaultThemeId, AgentsThemeId, StringComparison.OrdinalIgnoreCase))
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:DefaultThemeId must be set to 'agents'.");
        }

        if (options.Themes.Count == 0)
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:Themes must contain at least one item.");
        }

        // seenIds catches repeats across all themes, enabled or not; enabledIds holds only enabled
        // ones and feeds the final baseline check.
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var enabledIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var theme in options.Themes)
        {
            if (string.IsNullOrWhiteSpace(theme.Id))
            {
                return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:Themes contains an item with an empty id.");
            }

            var normalizedId = theme.Id.Trim();
            // HashSet.Add returns false on a repeat, so "Docs" followed by " docs" counts as the
            // same id and the second one fails.
            if (!seenIds.Add(normalizedId))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes contains duplicate id '{normalizedId}'.");
            }

            if (string.IsNullOrWhiteSpace(theme.DisplayNameKey))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedId}:DisplayNameKey must not be empty.");
            }

            if (string.IsNullOrWhiteSpace(theme.DescriptionKey))
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedId}:DescriptionKey must not be empty.");
            }

            // Only the agents theme is barred from naming a DLC; other themes may leave
            // RequiredDlcId set or empty.
            if (string.Equals(normalizedId, AgentsThemeId, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(theme.RequiredDlcId))
            {
                return ValidateOptionsResult.Fail("App:DocumentSubjectThemes:Themes:agents:RequiredDlcId must be empty because the baseline theme is always available.");
            }

            if (theme.PreviewSlotKeys.Count == 0)
            {
                return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedId}:PreviewSlotKeys must contain at least one value.");
            }

            // A new set for each theme, so two themes may share slot keys and only repeats inside
            // one theme fail. Keys are trimmed and compared ignoring case, but the failure message
            // shows the value as written.
            var seenPreviewSlotKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var previewSlotKey in theme.PreviewSlotKeys)
            {
                if (string.IsNullOrWhiteSpace(previewSlotKey))
                {
                    return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedId}:PreviewSlotKeys cannot contain empty values.");
                }

                if (!seenPreviewSlotKeys.Add(previewSlotKey.Trim()))
                {
                    return ValidateOptionsResult.Fail($"App:DocumentSubjectThemes:Themes:{normalizedId}:PreviewSlotKeys contains duplicate value '{previewSlotKey}'.");
                }
            }

            // A disabled theme still had to pass every check above before reaching here.
            if (theme.Enabled)
            {
                enabledIds.Add(normalizedId);
            }
        }

        // A present but disabled agents theme fails here, since only enabled ids were collected.
        if (!enabledIds.Contains(AgentsThemeId))
        {
            return ValidateOptionsResult.Fail("App:DocumentSubjectThemes must include the enabled 'agents' baseline theme.");
        }

        return ValidateOptionsResult.Success;
    }
}
