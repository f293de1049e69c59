/*
 * Chooses the SQLite connection string for OpenCode session bindings. If configuration already
 * holds one, nothing changes. Otherwise a fixed database file name is placed under the resolved
 * data root and its folder is created.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.AI.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class OpenCodeSettingsPostConfigurer : IPostConfigureOptions<OpenCodeSettings>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<OpenCodeSettingsPostConfigurer> _logger;

    public OpenCodeSettingsPostConfigurer(IConfiguration configuration, ILogger<OpenCodeSettingsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, OpenCodeSettings options)
    {
        // The check reads the raw configuration key, not the options property. Only a value
        // present in configuration prevents the generated string from being assigned.
        if (!string.IsNullOrWhiteSpace(_configuration["AI:OpenCode:SessionThreadBindingDatabaseConnectionString"]))
        {
            _logger.LogDebug("Using configured OpenCode session binding database connection string");
            return;
        }

        var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
        var dataRoot = RuntimePathResolver.ResolveDataRoot(configuredHome, _configuration["DataDir"]);
        // With a data root of /srv/app/data, the result is "Data
        // Source=/srv/app/data/opencode-session-bindings-v2.db".
        var dbPath = Path.Combine(dataRoot, "opencode-session-bindings-v2.db");

        var dbDirectory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(dbDirectory) && !Directory.Exists(dbDirectory))
        {
            _logger.LogInformation("Creating OpenCode session binding database directory: {Dir}", dbDirectory);
            Directory.CreateDirectory(dbDirectory);
        }

        options.SessionThreadBindingDatabaseConnectionString = $"Data Source={dbPath}";
        _logger.LogDebug("Auto-generated OpenCode session binding database connection string for: {DbPath}", dbPath);
    }
}
