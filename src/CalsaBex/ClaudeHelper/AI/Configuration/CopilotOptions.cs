/*
 * Holds the GitHub Copilot provider settings, with SectionName giving the colon-separated
 * configuration path for this section. Reasoning effort and summary strings are free text, so both
 * public normalizers go through one helper. It trims and lower-cases the input before an ordinal
 * lookup in a fixed allow-list, and returns null for blank or unknown values, so callers cannot
 * tell "unset" from "unsupported". Permission flags and lists live in a nested object that is
 * allocated by default.
 */
using TallaTia.Libs.Providers.Copilot;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

public class CopilotOptions
{
    public const string SectionName = "AI:Providers:Providers:GitHubCopilot";
    public const int DefaultTimeoutSeconds = 1800;
    public const int MaxTimeoutSeconds = 7200;
    public const int DefaultStartupTimeoutSeconds = 120;
    public const int DefaultIdleTimeoutSeconds = 300;
    /// <summary>
    /// The ordinal comparison works only because input is lower-cased before lookup, so every entry
    /// here must be written in lowercase or it can never match.
    /// </summary>
    private static readonly IReadOnlySet<string> SupportedReasoningEffortSet = new HashSet<string>(StringComparer.Ordinal)
    {
        "low",
        "medium",
        "high",
        "xhigh",
    };
    private static readonly IReadOnlySet<string> SupportedReasoningSummarySet = new HashSet<string>(StringComparer.Ordinal)
    {
        "none",
        "concise",
        "detailed",
    };

    public bool Enabled { get; set; } = false;
    public string ExecutablePath { get; set; } = "copilot";
    public string? Model { get; set; }
    public int Timeout { get; set; } = DefaultTimeoutSeconds;
    public int IdleTimeout { get; set; } = DefaultIdleTimeoutSeconds;
    public int? StartupTimeout { get; set; } = DefaultStartupTimeoutSeconds;
    public string? PermissionMode { get; set; }
    public CopilotFusionTier? FusionTier { get; set; }
    public bool UseLoggedInUser { get; set; } = true;
    /// <summary>
    /// Allocated up front so reading a permission flag does not need a null check when the section
    /// has no Permissions block.
    /// </summary>
    public CopilotPermissionOptions Permissions { get; set; } = new();
    public string? WorkingDirectory { get; set; }
    public string? GitHubToken { get; set; }
    public string[] AdditionalArgs { get; set; } = Array.Empty<string>();
    public string? CliUrl { get; set; }
    public string? ReasoningEffort { get; set; }
    public string? ReasoningSummary { get; set; }
    public bool NoAskUser { get; set; } = true;

    public static string? NormalizeReasoningEffort(string? value)
    {
        return NormalizeSupportedValue(value, SupportedReasoningEffortSet);
    }

    public static string? NormalizeReasoningSummary(string? value)
    {
        return NormalizeSupportedValue(value, SupportedReasoningSummarySet);
    }

    private static string? NormalizeSupportedValue(string? value, IReadOnlySet<string> allowedValues)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // For example, " High " becomes "high" and is returned, while "extreme" is not in the set
        // and yields null.
        var normalized = value.Trim().ToLowerInvariant();
        return allowedValues.Contains(normalized) ? normalized : null;
    }
}

/// <summary>
/// Every flag starts false and every list starts empty.
/// </summary>
public class CopilotPermissionOptions
{
    public bool AllowAllTools { get; set; } = false;
    public bool AllowAllPaths { get; set; } = false;
    public bool AllowAllUrls { get; set; } = false;
    public string[] AllowedTools { get; set; } = Array.Empty<string>();
    public string[] AllowedPaths { get; set; } = Array.Empty<string>();
    public string[] DeniedTools { get; set; } = Array.Empty<string>();
    public string[] DeniedUrls { get; set; } = Array.Empty<string>();
}
