/*
 * Fills in the OpenCode session binding database connection string after binding. A non-blank
 * value that differs from the default is kept, and only a debug log records that. Otherwise the
 * string is rebuilt to point at opencode.db under the DataDir setting, which falls back to ./data.
 * The parent directory is created before the new string is assigned.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class OpenCodeSettingsPostConfigurer : IPostConfigureOptions<OpenCodeSettings>
{
    /// <summary>
    /// The exact text treated as unset, together with null, empty or whitespace values.
    /// </summary>
    private const string DefaultConnectionString = "Data Source=./data/opencode.db";

    private readonly IConfiguration _configuration;
    private readonly ILogger<OpenCodeSettingsPostConfigurer> _logger;

    public OpenCodeSettingsPostConfigurer(
        IConfiguration configuration,
        ILogger<OpenCodeSettingsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, OpenCodeSettings options)
    {
        // The ordinal comparison is case-sensitive, so a value that differs only in letter case
        // counts as configured and is kept.
        if (!string.IsNullOrWhiteSpace(options.SessionThreadBindingDatabaseConnectionString)
            && !string.Equals(
                options.SessionThreadBindingDatabaseConnectionString,
                DefaultConnectionString,
                StringComparison.Ordinal))
        {
            _logger.LogDebug("Using configured OpenCode session binding database connection string");
            return;
        }

        var dataDir = _configuration["DataDir"] ?? "./data";
        var dbPath = Path.Combine(dataDir, "opencode.db");

        // An empty DataDir gives dbPath opencode.db with no directory part, so the creation step
        // is skipped.
        var directory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
        {
            _logger.LogInformation("Creating OpenCode session binding database directory: {Dir}", directory);
            Directory.CreateDirectory(directory);
        }

        // Example: DataDir=/srv/app produces Data Source=/srv/app/opencode.db.
        options.SessionThreadBindingDatabaseConnectionString = $"Data Source={dbPath}";
        _logger.LogInformation(
            "Auto-generated OpenCode session binding database connection string for: {DbPath}",
            dbPath);
    }
}
