/*
 * Runs after DebugDatabaseOptions has been bound and rewrites its connection string when it is
 * empty or still equals the stock relative value. The rewrite places debug.db under the DataDir
 * configuration setting, which falls back to ./data. The parent directory is created before the
 * new string is stored. Any other connection string is kept unchanged, and only a debug log
 * records that.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DebugData.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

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

    public void PostConfigure(string? name, DebugDatabaseOptions options)
    {
        // Only an empty string or this exact default text is replaced, so any other value counts
        // as configured. Example: DataDir=/srv/app yields Data Source=/srv/app/debug.db.
        if (string.IsNullOrEmpty(options.ConnectionString) || options.ConnectionString == "Data Source=./data/debug.db")
        {
            var dataDir = _configuration["DataDir"] ?? "./data";
            var dbPath = Path.Combine(dataDir, "debug.db");

            var directory = Path.GetDirectoryName(dbPath);
            // If DataDir is set to an empty string, dbPath becomes just debug.db and
            // GetDirectoryName returns empty, so no directory is created.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                _logger.LogInformation("Creating debug database directory: {Dir}", directory);
                Directory.CreateDirectory(directory);
            }

            options.ConnectionString = $"Data Source={dbPath}";
            _logger.LogInformation("Auto-generated debug database connection string for: {DbPath}", dbPath);
        }
        else
        {
            _logger.LogDebug("Using configured debug database connection string");
        }
    }
}
