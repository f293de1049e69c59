namespace CalsaBex.ClaudeHelper.Prompts.Configuration;

/// <summary>
/// How parameter validation failures are treated: Strict fails, Lenient logs a warning.
/// </summary>
public enum PromptValidationMode
{
    Strict,
    Lenient,
}

/// <summary>
/// How template syntax failures are treated at load: Strict fails, Lenient logs a warning.
/// </summary>
public enum TemplateValidationMode
{
    Strict,
    Lenient,
}
