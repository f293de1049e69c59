using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Data.EntityFrameworkCore;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configurer for DatabaseOptions to auto-generate database connection strings
/// This runs after option binding, ensuring reliable configuration timing
/// </summary>
public class DatabaseConnectionStringPostConfigurer : IPostConfigureOptions<DatabaseOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<DatabaseConnectionStringPostConfigurer> _logger;

    public DatabaseConnectionStringPostConfigurer(
        IConfiguration configuration,
        ILogger<DatabaseConnectionStringPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Other providers are left untouched, so they must supply their own connection string.
    /// </summary>
    public void PostConfigure(string? name, DatabaseOptions options)
    {
        // Only auto-generate for SQLite provider (default)
        if (options.Provider == DatabaseProvider.Sqlite)
        {
            // The check reads IConfiguration, not the bound options, so an explicit
            // ConnectionStrings:Default always wins.
            var connectionString = _configuration.GetConnectionString("Default");
            // Only null or empty triggers generation; a whitespace-only string is kept as
            // configured.
            if (string.IsNullOrEmpty(connectionString))
            {
                // Generate SQLite connection string based on DataDir
                var dataDir = _configuration["DataDir"] ?? "./data";
                // With DataDir "/var/app" the result is "Data Source=/var/app/tallatia.db".
                var dbPath = Path.Combine(dataDir, "tallatia.db");

                // Ensure directory exists
                var dir = Path.GetDirectoryName(dbPath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    _logger.LogInformation("Creating SQLite database directory: {Dir}", dir);
                    Directory.CreateDirectory(dir);
                }

                // The generated value is written back to IConfiguration under
                // ConnectionStrings:Default rather than to the options, so services reading that
                // key later see it; running again finds it set and does nothing.
                connectionString = $"Data Source={dbPath}";

                // Update configuration so it's available for other services
                _configuration["ConnectionStrings:Default"] = connectionString;

                _logger.LogInformation(
                    "Auto-generated SQLite connection string for: {DbPath}", dbPath);
            }
        }
    }
}
