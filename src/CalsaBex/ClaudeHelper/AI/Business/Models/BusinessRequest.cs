using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Business.Models;

/// <summary>
/// Business-level AI request
/// </summary>
/// <param name="Scenario">Business scenario for this request</param>
/// <param name="Prompt">The prompt or user message</param>
/// <param name="Parameters">Scenario-specific parameters (optional)</param>
/// <param name="LanguagePreference">Language preference (zh-CN, en-US, etc.)</param>
/// <param name="Context">Additional context for the request</param>
public record BusinessRequest(
    BusinessScenario Scenario,
    string? Prompt = null,
    Dictionary<string, object>? Parameters = null,
    string? LanguagePreference = null,
    RequestContext? Context = null)
{
    /// <summary>
    /// Gets a parameter value by key, returns null if not found
    /// </summary>
    public T? GetParameter<T>(string key) where T : class
    {
        // A missing key, a null dictionary or a value of another type all give null. A Guid or
        // other value type can never be read through this.
        return Parameters?.GetValueOrDefault(key) as T;
    }

    /// <summary>
    /// Gets a required parameter value by key, throws if not found
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when the parameter is not found</exception>
    public T GetRequiredParameter<T>(string key) where T : class
    {
        // A present value of the wrong type is reported as not found.
        return GetParameter<T>(key) ?? throw new InvalidOperationException($"Required parameter '{key}' not found in request");
    }
}
