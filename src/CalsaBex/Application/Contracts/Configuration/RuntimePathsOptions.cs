using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application.Contracts.Configuration;

/// <summary>
/// Binds the top-level server base-path override used by logs and
/// the app-root <c>data</c> partition.
/// </summary>
public sealed class RuntimePathsOptions
{
    /// <summary>
    /// The current section name. The legacy section below is read only as a fallback.
    /// </summary>
    public const string SectionName = "ServerData";
    public const string LegacySectionName = "RuntimePaths";
    public const string HomeKeyName = "Home";
    public const string LegacyHomeKeyName = "BasePath";
    /// <summary>
    /// Evaluates to "ServerData:Home", the same key named in the validation error text of
    /// RuntimePathResolver.
    /// </summary>
    public const string HomeConfigurationKey = SectionName + ":" + HomeKeyName;
    /// <summary>
    /// Evaluates to "RuntimePaths:BasePath". It is consulted only when the current key is blank.
    /// </summary>
    public const string LegacyHomeConfigurationKey = LegacySectionName + ":" + LegacyHomeKeyName;

    /// <summary>
    /// Optional absolute base path used by log and data partition resolvers.
    /// </summary>
    public string? Home { get; set; }

    /// <summary>
    /// Reads both keys from configuration and applies the same precedence as the string overload. A
    /// null configuration throws ArgumentNullException.
    /// </summary>
    public static string? ResolveConfiguredHome(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return ResolveConfiguredHome(
            configuration[HomeConfigurationKey],
            configuration[LegacyHomeConfigurationKey]);
    }

    /// <summary>
    /// The current key wins whenever it has non-whitespace content, even if the legacy key is also
    /// set. Values are trimmed, and blank or whitespace-only values count as unset.
    /// </summary>
    public static string? ResolveConfiguredHome(string? configuredHome, string? legacyConfiguredHome = null)
    {
        if (!string.IsNullOrWhiteSpace(configuredHome))
        {
            return configuredHome.Trim();
        }

        if (!string.IsNullOrWhiteSpace(legacyConfiguredHome))
        {
            return legacyConfiguredHome.Trim();
        }

        // Neither key holds usable text, so callers fall back to their own default base paths.
        return null;
    }
}
