/*
 * Supplies a default SQLite connection string when none is configured. For the SQLite provider
 * only, an empty Default connection string is replaced by one pointing at tallatia.db in the save
 * layout's config area. The database folder is created first. The string is written back into
 * IConfiguration rather than onto the options object, so it appears there only once this
 * post-configure has run.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Data.Relational;
using CalsaBex.Application.SaveMigration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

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

    public void PostConfigure(string? name, DatabaseOptions options)
    {
        // Only handle SQLite (auto-generated connection string)
        if (options.Provider != DatabaseProvider.Sqlite)
        {
            return;
        }

        // The connection string is read from configuration, not from DatabaseOptions, so a value
        // set only on the options object does not stop the default from being generated.
        var connectionString = _configuration.GetConnectionString("Default");

        // Auto-generate SQLite connection string if not provided
        if (string.IsNullOrEmpty(connectionString))
        {
            // The migration runs only when a default is needed; its layout decides where the file
            // goes.
            var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
            var dbPath = layout.ResolveConfigPath("tallatia.db");

            // Ensure directory exists
            var dbDir = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrEmpty(dbDir) && !Directory.Exists(dbDir))
            {
                _logger.LogInformation("Creating SQLite database directory: {Dir}", dbDir);
                Directory.CreateDirectory(dbDir);
            }

            // Set SQLite connection string in configuration
            var sqliteConnStr = $"Data Source={dbPath}";
            // Writing into configuration makes later GetConnectionString("Default") calls return
            // this value.
            _configuration["ConnectionStrings:Default"] = sqliteConnStr;

            _logger.LogDebug("Auto-generated SQLite connection string for: {DbPath}", dbPath);
        }
    }
}
