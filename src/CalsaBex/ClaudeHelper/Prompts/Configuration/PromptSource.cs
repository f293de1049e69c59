namespace CalsaBex.ClaudeHelper.Prompts.Configuration;

/// <summary>
/// Specifies the source of a resolved prompt configuration.
/// </summary>
public enum PromptSource
{
    /// <summary>
    /// The prompt was sourced from built-in defaults.
    /// </summary>
    Default,

    /// <summary>
    /// The prompt was sourced from user-provided overrides.
    /// </summary>
    Override
}
