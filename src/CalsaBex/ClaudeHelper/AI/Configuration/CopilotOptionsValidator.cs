/*
 * Checks bound CopilotOptions when the options system validates them, and returns one failure
 * listing every problem it finds. A fusion tier outside its enum fails at once, even if the
 * provider is disabled. Otherwise a disabled provider passes with no further checks. For an
 * enabled provider, each rule adds a message to one list, so a single run reports all broken
 * settings together. The timeout ceiling comes from an injected Orleans timeout policy, or from
 * that policy's defaults when none is registered.
 */
using TallaTia.Libs.Providers.Copilot;
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

public class CopilotOptionsValidator : IValidateOptions<CopilotOptions>
{
    /// <summary>
    /// Inclusive upper bound, in seconds, used by both the Timeout and IdleTimeout range checks.
    /// </summary>
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    public CopilotOptionsValidator(
        IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    {
        // The parameter is optional, so the validator can be built without a registered policy; a
        // new OrleansTimeoutPolicy then supplies default limits.
        _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();
    }

    public ValidateOptionsResult Validate(string? name, CopilotOptions options)
    {
        if (options == null)
        {
            return ValidateOptionsResult.Fail("CopilotOptions cannot be null.");
        }

        // Only a set tier is checked, so null passes. This runs before the Enabled check, so a
        // disabled provider with a bad tier still fails.
        if (options.FusionTier is { } tier && !Enum.IsDefined(tier))
        {
            return ValidateOptionsResult.Fail(
                "AI:Providers:Providers:GitHubCopilot:FusionTier must be one of standard, high, or max.");
        }

        if (!options.Enabled)
        {
            return ValidateOptionsResult.Success;
        }

        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(options.ExecutablePath))
        {
            errors.Add("AI:Providers:Providers:GitHubCopilot:ExecutablePath is required when GitHubCopilot provider is enabled.");
        }

        // Both ends are inclusive: with a limit of 600, a value of 600 passes while 0 or 601
        // fails.
        if (options.Timeout <= 0 || options.Timeout > _timeoutPolicy.LongRunningExecutionSeconds)
        {
            errors.Add($"AI:Providers:Providers:GitHubCopilot:Timeout must be in range 1-{_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        if (options.IdleTimeout <= 0 || options.IdleTimeout > _timeoutPolicy.LongRunningExecutionSeconds)
        {
            errors.Add($"AI:Providers:Providers:GitHubCopilot:IdleTimeout must be in range 1-{_timeoutPolicy.LongRunningExecutionSeconds} seconds.");
        }

        // Both values must be positive first, so a non-positive value gets only its range error
        // and not this one as well.
        if (options.IdleTimeout > 0 && options.Timeout > 0 && options.IdleTimeout > options.Timeout)
        {
            errors.Add("AI:Providers:Providers:GitHubCopilot:IdleTimeout must not exceed Timeout.");
        }

        // Null means no startup limit is set and is accepted; the 300-second ceiling does not
        // depend on the policy.
        if (options.StartupTimeout.HasValue)
        {
            if (options.StartupTimeout.Value <= 0 || options.StartupTimeout.Value > 300)
            {
                errors.Add("AI:Providers:Providers:GitHubCopilot:StartupTimeout must be in range 1-300 seconds.");
            }
        }

        if (!options.UseLoggedInUser && string.IsNullOrWhiteSpace(options.GitHubToken))
        {
            errors.Add("AI:Providers:Providers:GitHubCopilot:GitHubToken is required when UseLoggedInUser is false.");
        }

        // Blank values are skipped; otherwise a null from the normalizer marks an unknown value.
        if (!string.IsNullOrWhiteSpace(options.ReasoningEffort) &&
            CopilotOptions.NormalizeReasoningEffort(options.ReasoningEffort) is null)
        {
            errors.Add("AI:Providers:Providers:GitHubCopilot:ReasoningEffort must be one of low, medium, high, or xhigh.");
        }

        if (!string.IsNullOrWhiteSpace(options.ReasoningSummary) &&
            CopilotOptions.NormalizeReasoningSummary(options.ReasoningSummary) is null)
        {
            errors.Add("AI:Providers:Providers:GitHubCopilot:ReasoningSummary must be one of none, concise, or detailed.");
        }

        if (options.Permissions is { } permissions)
        {
            // Blank entries are dropped and names are trimmed and compared case-insensitively. So
            // " Bash" allowed and "bash" denied is a conflict, and the message lists "Bash" as
            // spelled on the allowed side.
            var allowedTools = permissions.AllowedTools
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var deniedTools = permissions.DeniedTools
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var conflicts = allowedTools.Intersect(deniedTools, StringComparer.OrdinalIgnoreCase).ToArray();
            if (conflicts.Length > 0)
            {
                errors.Add($"AI:Providers:Providers:GitHubCopilot:Permissions contains conflicting tool rules: {string.Join(", ", conflicts)}");
            }
        }

        // The list overload of Fail puts every collected message into one result.
        return errors.Count > 0 ? ValidateOptionsResult.Fail(errors) : ValidateOptionsResult.Success;
    }
}
