/*
 * Runs after options binding and replaces an empty connection string, or the literal
 * "./data/debug.db" one, with a path to debug.db under the DataDir setting. It creates that
 * directory if it is missing. Any other configured string is left unchanged and only logged.
 */
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DebugData.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configures DebugDatabaseOptions to auto-generate the connection string
/// based on the DataDir configuration setting.
/// </summary>
public class DebugDatabaseOptionsPostConfigurer : IPostConfigureOptions<DebugDatabaseOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<DebugDatabaseOptionsPostConfigurer> _logger;

    public DebugDatabaseOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<DebugDatabaseOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// The options name is ignored, so every named instance gets the same treatment.
    /// </summary>
    public void PostConfigure(string? name, DebugDatabaseOptions options)
    {
        // Only auto-generate if ConnectionString is empty (default value)
        if (string.IsNullOrEmpty(options.ConnectionString)
            || options.ConnectionString == "Data Source=./data/debug.db")
        {
            // Falls back to "./data", which rebuilds the default string. For example, DataDir
            // "/srv/app" gives "Data Source=/srv/app/debug.db".
            var dataDir = _configuration["DataDir"] ?? "./data";
            var dbPath = Path.Combine(dataDir, "debug.db");

            // Ensure directory exists
            var dbDir = Path.GetDirectoryName(dbPath);
            // A relative directory is resolved against the process's current directory.
            // GetDirectoryName returns an empty result when there is no directory part, and then
            // nothing is created.
            if (!string.IsNullOrEmpty(dbDir) && !Directory.Exists(dbDir))
            {
                _logger.LogInformation(
                    "Creating debug database directory: {Dir}",
                    dbDir);

                // Creating the directory here touches the disk while the options are being
                // resolved, before anything opens the database.
                Directory.CreateDirectory(dbDir);
            }

            options.ConnectionString = $"Data Source={dbPath}";

            _logger.LogInformation(
                "Auto-generated debug database connection string for: {DbPath}",
                dbPath);
        }
        else
        {
            _logger.LogInformation(
                "Using configured debug database connection string");
        }
    }
}
