using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Extension methods for PromptScenario enum.
/// </summary>
public static class PromptScenarioExtensions
{
    private static readonly Regex ScenarioNameConverter = new(
        @"([a-z0-9])([A-Z])",
        RegexOptions.Compiled,
        TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Converts a PromptScenario enum to a kebab-case scenario string.
    /// </summary>
    public static string ToScenarioString(this PromptScenario scenario)
    {
        var enumName = scenario.ToString();
        // Inserts a hyphen before each capital that follows a lowercase letter or digit, then
        // lowercases; for example "CodeReview2Plan" becomes "code-review2-plan".
        return ScenarioNameConverter.Replace(enumName, "$1-$2").ToLower();
    }

    /// <summary>
    /// All prompt templates must resolve from file-backed prompt roots.
    /// </summary>
    public static bool RequiresFileBackedPrompt(this PromptScenario scenario)
    {
        // Every scenario requires a file-backed prompt; no scenario is exempt.
        return true;
    }
}
