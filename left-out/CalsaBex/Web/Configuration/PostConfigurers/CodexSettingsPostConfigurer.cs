/*
 * Runs after CodexSettings is bound and makes sure the session thread binding database has a
 * SQLite connection string. A value that is non-blank and not the built-in default is kept
 * unchanged. Otherwise the string is rebuilt as codex.db under the DataDir setting, and that
 * directory is created if it is missing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configurer for <see cref="CodexSettings"/>.
/// This gives the session thread binding database a non-empty sqlite connection string.
/// </summary>
/// <remarks>
/// Mirrors <see cref="DatabaseConnectionStringPostConfigurer"/>. The session thread binding DB is stored
/// at <c>{DataDir}/codex.db</c>.
/// </remarks>
public class CodexSettingsPostConfigurer : IPostConfigureOptions<CodexSettings>
{
    /// <summary>
    /// A bound value equal to this string counts as unset and is replaced. The ordinal comparison
    /// means only an exact match is replaced.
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
        // Respect explicitly configured connection strings.
        if (!string.IsNullOrWhiteSpace(options.SessionThreadBindingDatabaseConnectionString)
            && !string.Equals(options.SessionThreadBindingDatabaseConnectionString, DefaultConnectionString, StringComparison.Ordinal))
        {
            _logger.LogInformation(
                "Using configured Codex session thread binding database connection string");
            return;
        }

        // Without a DataDir setting, "./data" is used. With DataDir "/var/app", the result is
        // "Data Source=/var/app/codex.db".
        var dataDir = _configuration["DataDir"] ?? "./data";
        var dbPath = Path.Combine(dataDir, "codex.db");

        // Ensure directory exists
        var dir = Path.GetDirectoryName(dbPath);
        if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
        {
            _logger.LogInformation("Creating Codex session thread binding database directory: {Dir}", dir);
            // The folder is created here so it exists before SQLite later opens the database file
            // under it.
            Directory.CreateDirectory(dir);
        }

        // Only the options object changes; IConfiguration is not updated with this value.
        options.SessionThreadBindingDatabaseConnectionString = $"Data Source={dbPath}";

        _logger.LogInformation(
            "Auto-generated Codex session thread binding database connection string for: {DbPath}", dbPath);
    }
}
