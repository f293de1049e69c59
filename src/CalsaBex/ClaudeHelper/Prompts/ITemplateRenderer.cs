namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Renders a prompt template with its parameters and checks template syntax.
/// </summary>
public interface ITemplateRenderer
{
    string Render(string template, IDictionary<string, object?> parameters);

    HandlebarsTemplateValidationResult ValidateSyntax(string template, string? templatePath = null);
}
