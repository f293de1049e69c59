using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Shared parsing and validation for Codex string settings. Blank input means "unset" throughout.
/// </summary>
internal static class CodexConfigValueNormalizer
{
    /// <summary>
    /// Allowed values are compared case-insensitively, and values that pass are stored in lower
    /// case.
    /// </summary>
    internal static readonly HashSet<string> AllowedApprovalPolicies = new(StringComparer.OrdinalIgnoreCase)
    {
        "never",
        "on-request",
        "on-failure",
        "untrusted"
    };

    internal static readonly HashSet<string> AllowedModelReasoningEfforts = new(StringComparer.OrdinalIgnoreCase)
    {
        "minimal",
        "low",
        "medium",
        "high",
        "xhigh"
    };

    internal static readonly HashSet<string> AllowedWebSearchModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "disabled",
        "cached",
        "live"
    };

    internal static string? NormalizeOptionalValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Blank input passes validation, then returns the value trimmed and lower-cased, for example "
    /// High " becomes "high".
    /// </summary>
    internal static string NormalizeEnumValueOrThrow(string fieldPath, string value, IReadOnlySet<string> allowedValues)
    {
        var validationError = ValidateEnumValue(fieldPath, value, allowedValues);
        if (validationError != null)
        {
            throw new InvalidOperationException(validationError);
        }

        return value.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Returns an error message, or null when the value is valid or blank.
    /// </summary>
    internal static string? ValidateEnumValue(string fieldPath, string value, IReadOnlySet<string> allowedValues)
    {
        var normalized = NormalizeOptionalValue(value);
        if (normalized is null)
        {
            return null;
        }

        var singleLineError = ValidateSingleLineValue(fieldPath, normalized);
        if (singleLineError != null)
        {
            return singleLineError;
        }

        if (!allowedValues.Contains(normalized))
        {
            // Allowed values are listed in ordinal order, so the error text stays the same from
            // run to run.
            return fieldPath + " must be one of: " + string.Join(", ", allowedValues.OrderBy(static entry => entry, StringComparer.Ordinal)) + ".";
        }

        return null;
    }

    internal static string? ValidateSingleLineValue(string fieldPath, string value)
    {
        var normalized = NormalizeOptionalValue(value);
        if (normalized is null)
        {
            return null;
        }

        // A BOM or any control character, newlines included, is rejected so the value cannot break
        // a single-line config entry.
        return normalized.Contains('\uFEFF') || normalized.Any(char.IsControl)
            ? fieldPath + " must be a single-line value without BOM or control characters."
            : null;
    }

    /// <summary>
    /// Returns null when the value is unset. bool.TryParse accepts "true" or "false" in any case;
    /// any other value throws.
    /// </summary>
    internal static bool? ParseOptionalBooleanOrThrow(string fieldPath, string? rawValue)
    {
        var normalized = NormalizeOptionalValue(rawValue);
        if (normalized is null)
        {
            return null;
        }

        var singleLineError = ValidateSingleLineValue(fieldPath, normalized);
        if (singleLineError != null)
        {
            throw new InvalidOperationException(singleLineError);
        }

        if (bool.TryParse(normalized, out var parsed))
        {
            return parsed;
        }

        throw new InvalidOperationException(fieldPath + " must be 'true' or 'false'.");
    }

    /// <summary>
    /// Splits on commas, trims and drops empty entries, and removes exact duplicates while keeping
    /// first-seen order. For example "a, b,,a" becomes ["a","b"].
    /// </summary>
    internal static string[]? ParseArray(string? rawValue)
    {
        var normalized = NormalizeOptionalValue(rawValue);
        if (normalized is null)
        {
            return null;
        }

        return normalized
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Where(static value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }
}

/// <summary>
/// Configuration settings for Codex AI provider.
/// </summary>
public class CodexSettings
{
    public const string SectionName = "AI:Codex";
    /// <summary>
    /// Kept equal to the default RequestTimeoutSeconds in this class; change both together.
    /// </summary>
    public const int DefaultRequestTimeoutSeconds = 7200;

    /// <summary>
    /// Gets or sets whether this AI provider is enabled.
    /// Default value is true.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Gets or sets the Codex executable path.
    /// Default value is "codex" (assumes it's in PATH).
    /// </summary>
    public string ExecutablePath { get; set; } = "codex";

    /// <summary>
    /// Gets or sets the default model to use.
    /// Optional - uses Codex CLI default if not specified.
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Gets or sets the working directory for code execution.
    /// Optional - uses sandbox directory if not specified.
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Gets or sets the sandbox mode for code execution.
    /// Options: "workspace-write", "read-only", or other Codex sandbox modes.
    /// Default value is "workspace-write".
    /// </summary>
    public string SandboxMode { get; set; } = "workspace-write";

    /// <summary>
    /// Gets or sets whether to skip Git repository checks.
    /// Default value is false (enforces Git checks for safety).
    /// </summary>
    public bool SkipGitRepoCheck { get; set; }

    /// <summary>
    /// Gets or sets the approval policy for tool execution.
    /// Options: "never", "on-request", "on-failure", or other Codex approval policies.
    /// Default value is "on-request".
    /// </summary>
    public string ApprovalPolicy { get; set; } = "on-request";

    /// <summary>
    /// Gets or sets whether network access is enabled for sandbox execution.
    /// Default value is null (uses Codex CLI default).
    /// </summary>
    public bool? NetworkAccessEnabled { get; set; }

    /// <summary>
    /// Gets or sets the web search mode.
    /// Options: "disabled", "cached", "live".
    /// Default value is null (uses Codex CLI default).
    /// </summary>
    public string? WebSearchMode { get; set; }

    /// <summary>
    /// Gets or sets whether web search is enabled.
    /// Default value is null (uses Codex CLI default).
    /// </summary>
    public bool? WebSearchEnabled { get; set; }

    /// <summary>
    /// Gets or sets the Codex config profile to apply.
    /// Profiles are defined in ~/.codex/config.toml.
    /// Default value is null (uses Codex CLI default).
    /// </summary>
    public string? Profile { get; set; }

    /// <summary>
    /// Gets or sets additional writable directories beyond the working directory.
    /// Default value is empty array.
    /// </summary>
    public string[] AdditionalDirectories { get; set; } = [];

    /// <summary>
    /// Gets or sets custom environment variables to pass to the Codex CLI process.
    /// Default value is null (uses Codex CLI default).
    /// </summary>
    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    /// <summary>
    /// Gets or sets the request timeout in seconds.
    /// Default value is 7200 seconds (120 minutes).
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = DefaultRequestTimeoutSeconds;

    /// <summary>
    /// Gets or sets the connection string for the session-thread binding database.
    /// The database stores mappings between Orleans session IDs and Codex external thread IDs.
    /// Required for production deployments on multi-silo clusters.
    /// If not configured, defaults to in-memory storage suitable for local development and testing.
    /// Example: "Data Source=/data/tallatia/codex/codex-thread-bindings.db"
    /// </summary>
    public string? SessionThreadBindingDatabaseConnectionString { get; set; }
}
