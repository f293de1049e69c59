using System;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Utility class for configuring log format based on appsettings.yml configuration.
/// </summary>
public static class LogFormatConfiguration
{
    /// <summary>
    /// Determines if JSON log format should be used based on configuration value.
    /// </summary>
    /// <param name="logFormatValue">The Log:Format value from appsettings.yml</param>
    /// <returns>True if JSON format should be used, false for Text format</returns>
    public static bool ShouldUseJsonFormat(string logFormatValue)
    {
        // Only "json" in any case selects JSON; null, empty or any other value gives text.
        return string.Equals(logFormatValue, "json", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks if the log format configuration value is invalid (not "json").
    /// </summary>
    /// <param name="logFormatValue">The Log:Format value from appsettings.yml</param>
    /// <returns>True if the value is invalid and should trigger a warning</returns>
    public static bool HasInvalidLogFormatValue(string? logFormatValue)
    {
        // An empty or missing value is the accepted default, so it raises no warning; only a
        // non-empty non-"json" value does.
        return !string.IsNullOrEmpty(logFormatValue) && 
               !string.Equals(logFormatValue, "json", StringComparison.OrdinalIgnoreCase);
    }
}
