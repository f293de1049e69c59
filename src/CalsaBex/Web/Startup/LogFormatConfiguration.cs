using System;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Configuration helper for log format settings based on appsettings.json values
/// </summary>
public static class LogFormatConfiguration
{
    /// <summary>
    /// Determines whether JSON format should be used based on the LogFormat configuration value
    /// </summary>
    /// <param name="logFormatValue">The value of the LogFormat configuration, typically from appsettings.json</param>
    /// <returns>True if JSON format is configured, false for console (default)</returns>
    public static bool ShouldUseJsonFormat(string? logFormatValue)
    {
        // Null gives false. Only "json" in any letter case matches, so "JSON" is true but " json"
        // with spaces is false.
        return logFormatValue?.Equals("json", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Determines whether warning logging should be enabled for invalid log format values
    /// </summary>
    /// <param name="logFormatValue">The value of the LogFormat configuration</param>
    /// <returns>True if warning should be logged, false otherwise</returns>
    public static bool HasInvalidLogFormatValue(string? logFormatValue)
    {
        // Null or empty means the console default and is not invalid. Any other value, including
        // "console" or whitespace, is reported.
        return !string.IsNullOrEmpty(logFormatValue) && 
               logFormatValue.Equals("json", StringComparison.OrdinalIgnoreCase) == false;
    }
}
