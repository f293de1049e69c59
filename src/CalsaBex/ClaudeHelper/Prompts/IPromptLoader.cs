using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Loads prompt templates (metadata plus template) and hands them out by scenario and locale.
/// </summary>
public interface IPromptLoader
{
    PromptTemplate? GetPrompt(string scenario, string locale);

    PromptTemplate? GetPrompt(PromptScenario scenario, string locale);

    IEnumerable<KeyValuePair<string, PromptTemplate>> GetAllPrompts();

    bool IsValidScenario(string scenario);

    PromptLoaderStatistics GetStatistics();

    ScenarioValidationReport ValidateAllScenarios();

    void Reload();
}
