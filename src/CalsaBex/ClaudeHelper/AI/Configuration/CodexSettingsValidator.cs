/*
 * Validates Codex settings by collecting every failed rule into one list, so a single failure
 * result reports all problems at once rather than only the first. The timeout ceiling comes from
 * the injected timeout policy, or from a default-constructed policy when none is registered.
 * Enum-like strings are checked by a shared normalizer, and each non-null message it returns is
 * appended.
 */
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

public class CodexSettingsValidator : IValidateOptions<CodexSettings>
{
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    public CodexSettingsValidator(IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    {
        _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();
    }

    public ValidateOptionsResult Validate(string? name, CodexSettings options)
    {
        if (options == null)
        {
            return ValidateOptionsResult.Fail("Codex settings are required.");
        }

        var failures = new List<string>();

        if (string.IsNullOrWhiteSpace(options.ExecutablePath))
        {
            failures.Add("AI:Codex:ExecutablePath must not be empty.");
        }

        if (options.RequestTimeoutSeconds <= 0)
        {
            failures.Add("AI:Codex:RequestTimeoutSeconds must be greater than 0.");
        }

        // This runs even after the check above fails, so a value can collect more than one
        // message. For example, with a 3600-second policy limit, a value of 4000 fails only here,
        // while 0 fails only the check above.
        if (options.RequestTimeoutSeconds > _timeoutPolicy.LongRunningExecutionSeconds)
        {
            failures.Add($"AI:Codex:RequestTimeoutSeconds must not exceed {_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        // WebSearchEnabled counts as set only when it has a value, and a whitespace mode counts as
        // unset, so either one alone passes.
        if (!string.IsNullOrWhiteSpace(options.WebSearchMode) && options.WebSearchEnabled.HasValue)
        {
            failures.Add("AI:Codex:WebSearchMode and AI:Codex:WebSearchEnabled should not be set together.");
        }

        // A null list is treated as empty, so leaving AdditionalDirectories out passes validation.
        if ((options.AdditionalDirectories ?? Array.Empty<string>()).Any(string.IsNullOrWhiteSpace))
        {
            failures.Add("AI:Codex:AdditionalDirectories cannot contain empty entries.");
        }

        AddValidationError(failures, CodexConfigValueNormalizer.ValidateEnumValue(
            "AI:Codex:WebSearchMode",
            options.WebSearchMode,
            CodexConfigValueNormalizer.AllowedWebSearchModes));
        AddValidationError(failures, CodexConfigValueNormalizer.ValidateEnumValue(
            "AI:Codex:ApprovalPolicy",
            options.ApprovalPolicy,
            CodexConfigValueNormalizer.AllowedApprovalPolicies));

        return failures.Count == 0 ? ValidateOptionsResult.Success : ValidateOptionsResult.Fail(failures);
    }

    /// <summary>
    /// A null error means that rule passed, so nothing is added.
    /// </summary>
    private static void AddValidationError(ICollection<string> failures, string? error)
    {
        if (error != null)
        {
            failures.Add(error);
        }
    }
}
