/*
 * Chooses the SQLite connection string for Codex session-thread bindings. A custom configured
 * string is kept. Otherwise a codex.db file is placed under the resolved data root, and its folder
 * is created if needed.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.AI.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class CodexSettingsPostConfigurer : IPostConfigureOptions<CodexSettings>
{
    /// <summary>
    /// Having this exact value counts as "not configured", so it gets replaced with a path under
    /// the real data root.
    /// </summary>
    private const string DefaultConnectionString = "Data Source=./data/codex.db";
    private readonly IConfiguration _configuration;
    private readonly ILogger<CodexSettingsPostConfigurer> _logger;

    public CodexSettingsPostConfigurer(IConfiguration configuration, ILogger<CodexSettingsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, CodexSettings options)
    {
        // The match is ordinal and case-sensitive. "data source=./data/codex.db" therefore counts
        // as a custom string and is kept.
        if (!string.IsNullOrWhiteSpace(options.SessionThreadBindingDatabaseConnectionString) &&
            !string.Equals(options.SessionThreadBindingDatabaseConnectionString, DefaultConnectionString, StringComparison.Ordinal))
        {
            _logger.LogDebug("Using configured Codex session thread binding database connection string");
            return;
        }

        var configuredHome = RuntimePathsOptions.ResolveConfiguredHome(_configuration);
        // The data root comes from the configured home plus the optional DataDir key. With a root
        // of /srv/app/data, the result is "Data Source=/srv/app/data/codex.db".
        var dataRoot = RuntimePathResolver.ResolveDataRoot(configuredHome, _configuration["DataDir"]);
        var dbPath = Path.Combine(dataRoot, "codex.db");

        var dbDirectory = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(dbDirectory) && !Directory.Exists(dbDirectory))
        {
            _logger.LogInformation("Creating Codex session thread binding database directory: {Dir}", dbDirectory);
            Directory.CreateDirectory(dbDirectory);
        }

        options.SessionThreadBindingDatabaseConnectionString = $"Data Source={dbPath}";
        _logger.LogDebug("Auto-generated Codex session thread binding database connection string for composite binding store: {DbPath}", dbPath);
    }
}
