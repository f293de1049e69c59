/*
 * Holds the bound settings for AI providers, validates per-provider timeout overrides, and
 * converts provider names between strings and AIProviderType. The validator walks every entry in
 * AIProviderOptions.Providers, looks up eight fixed keys in that provider's free-form Settings
 * dictionary, and gathers all problems into one result instead of stopping at the first. Ceilings
 * come from an OrleansTimeoutPolicy read once in the constructor: second-based keys are compared
 * with LongRunningExecutionSeconds and millisecond keys with GetLongRunningExecutionCeilingMs. The
 * converter delegates parsing to AIProviderTypeExtensions and rejects unknown names with an
 * exception.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Options;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// AI provider configuration.
/// </summary>
public class ProviderConfiguration
{
    /// <summary>
    /// Gets or sets the provider type.
    /// </summary>
    public AIProviderType Type { get; set; }

    /// <summary>
    /// Gets or sets the model name.
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Gets or sets the working directory.
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Gets or sets the permission mode.
    /// </summary>
    public string? PermissionMode { get; set; }

    /// <summary>
    /// Gets or sets the allowed tools.
    /// </summary>
    public string[]? AllowedTools { get; set; }

    /// <summary>
    /// Gets or sets the disallowed tools.
    /// </summary>
    public string[]? DisallowedTools { get; set; }

    /// <summary>
    /// Gets or sets the executable path.
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// Gets or sets the API key.
    /// </summary>
    public string? ApiKey { get; set; }

    /// <summary>
    /// Gets or sets the API endpoint.
    /// </summary>
    public string? ApiEndpoint { get; set; }

    /// <summary>
    /// Gets or sets the model mapping.
    /// </summary>
    public Dictionary<string, string>? ModelMapping { get; set; }

    /// <summary>
    /// Gets or sets the settings.
    /// </summary>
    public Dictionary<string, string> Settings { get; set; } = new();
}

/// <summary>
/// AI provider options.
/// </summary>
public class AIProviderOptions
{
    /// <summary>
    /// The configuration section name for AI providers.
    /// </summary>
    public const string SectionName = "AI:Providers";

    /// <summary>
    /// Gets or sets the default AI provider.
    /// </summary>
    public AIProviderType DefaultProvider { get; set; }

    /// <summary>
    /// Gets or sets the providers configuration.
    /// </summary>
    public Dictionary<AIProviderType, ProviderConfiguration> Providers { get; set; } = new();
}

public class AIProviderOptionsValidator : IValidateOptions<AIProviderOptions>
{
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    public AIProviderOptionsValidator(IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    {
        // When the constructor receives null, the ceilings come from a default-constructed
        // OrleansTimeoutPolicy, so validation still runs.
        _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();
    }

    public ValidateOptionsResult Validate(string? name, AIProviderOptions options)
    {
        // A null options object fails at once, before any provider is inspected.
        if (options == null)
        {
            return ValidateOptionsResult.Fail("AI provider options are required.");
        }

        var failures = new List<string>();
        // Failures accumulate across all providers and keys, so one run reports every bad value.
        foreach (var (providerType, provider) in options.Providers)
        {
            // The spellings are checked separately, and lookup falls back to a case-insensitive
            // match, so a single entry such as timeoutseconds=abc is found by both the
            // TimeoutSeconds and timeoutSeconds checks and reported once under each key.
            ValidateRequestTimeoutOverride(providerType, provider, failures, "TimeoutSeconds");
            ValidateRequestTimeoutOverride(providerType, provider, failures, "timeoutSeconds");
            ValidateRequestTimeoutOverride(providerType, provider, failures, "requestTimeoutSeconds");
            ValidateRequestTimeoutOverride(providerType, provider, failures, "timeout");
            ValidateStartupTimeoutSeconds(providerType, provider, failures, "startupTimeout");
            ValidateStartupTimeoutSeconds(providerType, provider, failures, "startupTimeoutSeconds");
            // Millisecond keys are compared with the policy's millisecond ceiling, not with
            // LongRunningExecutionSeconds.
            ValidateStartupTimeoutMilliseconds(providerType, provider, failures, "startupTimeoutMs");
            ValidateStartupTimeoutMilliseconds(providerType, provider, failures, "StartupTimeoutMs");
        }

        return failures.Count == 0
            ? ValidateOptionsResult.Success
            : ValidateOptionsResult.Fail(failures);
    }

    /// <summary>
    /// A missing or blank value means no override; a present value must parse as a positive integer
    /// no greater than the policy's long-running ceiling in seconds.
    /// </summary>
    private void ValidateRequestTimeoutOverride(
        AIProviderType providerType,
        ProviderConfiguration provider,
        ICollection<string> failures,
        string key)
    {
        var maxTimeoutSeconds = _timeoutPolicy.LongRunningExecutionSeconds;
        var rawValue = GetSetting(provider, key);
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return;
        }

        // NumberStyles.Integer with invariant culture allows surrounding whitespace and a sign but
        // no decimals or exponents, so " 30 " passes while "1.5", "1e3", "0", "-5" and values
        // beyond int range all get the positive-integer message and skip the ceiling check.
        if (!int.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) || parsedValue <= 0)
        {
            failures.Add($"AI:Providers:Providers:{providerType}:Settings:{key} must be a positive integer.");
            return;
        }

        // The ceiling is inclusive: a value equal to LongRunningExecutionSeconds passes and one
        // more fails.
        if (parsedValue > maxTimeoutSeconds)
        {
            failures.Add(
                $"AI:Providers:Providers:{providerType}:Settings:{key} must not exceed {maxTimeoutSeconds} seconds.");
        }
    }

    private void ValidateStartupTimeoutSeconds(
        AIProviderType providerType,
        ProviderConfiguration provider,
        ICollection<string> failures,
        string key)
    {
        var maxTimeoutSeconds = _timeoutPolicy.LongRunningExecutionSeconds;
        var rawValue = GetSetting(provider, key);
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return;
        }

        if (!int.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) || parsedValue <= 0)
        {
            failures.Add($"AI:Providers:Providers:{providerType}:Settings:{key} must be a positive integer.");
            return;
        }

        if (parsedValue > maxTimeoutSeconds)
        {
            failures.Add(
                $"AI:Providers:Providers:{providerType}:Settings:{key} must not exceed {maxTimeoutSeconds} seconds.");
        }
    }

    private void ValidateStartupTimeoutMilliseconds(
        AIProviderType providerType,
        ProviderConfiguration provider,
        ICollection<string> failures,
        string key)
    {
        // The message here reports milliseconds; a value equal to this ceiling passes.
        var maxTimeoutMs = _timeoutPolicy.GetLongRunningExecutionCeilingMs();
        var rawValue = GetSetting(provider, key);
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return;
        }

        if (!int.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) || parsedValue <= 0)
        {
            failures.Add($"AI:Providers:Providers:{providerType}:Settings:{key} must be a positive integer.");
            return;
        }

        if (parsedValue > maxTimeoutMs)
        {
            failures.Add(
                $"AI:Providers:Providers:{providerType}:Settings:{key} must not exceed {maxTimeoutMs} milliseconds.");
        }
    }

    /// <summary>
    /// Prefers an exact lookup with the dictionary's own comparer, then falls back to the first
    /// entry whose key matches ignoring case; blank values are skipped in both steps.
    /// </summary>
    private static string? GetSetting(ProviderConfiguration provider, string key)
    {
        if (provider.Settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        // With no match, FirstOrDefault yields a default KeyValuePair whose Value is null, which
        // the callers treat as unset.
        return provider.Settings
            .FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(item.Value))
            .Value;
    }
}

/// <summary>
/// TypeConverter for AIProviderType that handles both PascalCase and kebab-case formats.
/// Ensures consistency between configuration binding and Enum.Parse behavior.
/// </summary>
public class AIProviderTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    /// <summary>
    /// String input is parsed by TryParseAIProviderType and an unrecognized name raises
    /// FormatException instead of returning null; non-string input is left to the base converter.
    /// </summary>
    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string stringValue)
        {
            if (!AIProviderTypeExtensions.TryParseAIProviderType(stringValue, out var providerType))
            {
                throw new FormatException($"'{stringValue}' is not a known AI provider.");
            }
            return providerType;
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is AIProviderType providerType)
        {
            // Only an AIProviderType going to string uses ToStringValue; any other value or target
            // type falls through to the base conversion.
            return providerType.ToStringValue();
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
