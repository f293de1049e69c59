using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Configuration settings for AI service behavior at the Grain layer.
/// </summary>
public class AIServiceSettings
{
    public const string SectionName = "AI:Service";
    /// <summary>
    /// Kept equal to the default RequestTimeoutSeconds below; change both together.
    /// </summary>
    public const int DefaultRequestTimeoutSeconds = 7200;

    /// <summary>
    /// Gets or sets the timeout in seconds for AI service requests.
    /// This timeout should be longer than the provider timeout to allow the provider to fail first with a more specific error.
    /// Default: 7200 seconds (120 minutes)
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = DefaultRequestTimeoutSeconds;

    /// <summary>
    /// Gets or sets whether to automatically inject language preference instructions into prompts.
    /// Default: true
    /// </summary>
    public bool AutoInjectLanguagePreference { get; set; } = true;

    /// <summary>
    /// Gets or sets the default language preference when none is specified.
    /// Default: "zh-CN" (Simplified Chinese)
    /// </summary>
    public string DefaultLanguagePreference { get; set; } = "zh-CN";
}

/// <summary>
/// Requires the grain-level request timeout to be positive and within the Orleans long-running
/// ceiling.
/// </summary>
public class AIServiceSettingsValidator : IValidateOptions<AIServiceSettings>
{
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    public AIServiceSettingsValidator(IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    {
        _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();
    }

    public ValidateOptionsResult Validate(string? name, AIServiceSettings options)
    {
        if (options == null)
        {
            return ValidateOptionsResult.Fail("AI service settings are required.");
        }

        if (options.RequestTimeoutSeconds <= 0)
        {
            return ValidateOptionsResult.Fail("AI:Service:RequestTimeoutSeconds must be greater than 0.");
        }

        // A value above the ceiling fails at startup, not at call time.
        if (options.RequestTimeoutSeconds > _timeoutPolicy.LongRunningExecutionSeconds)
        {
            return ValidateOptionsResult.Fail(
                $"AI:Service:RequestTimeoutSeconds must not exceed {_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        return ValidateOptionsResult.Success;
    }
}
