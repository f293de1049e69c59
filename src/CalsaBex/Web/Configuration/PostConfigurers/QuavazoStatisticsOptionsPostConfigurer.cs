/*
 * Places the statistics database in the save layout's config area when its path is blank or an old
 * default. It then creates the database's parent folder when that folder is missing. Custom paths
 * are kept, and the migration runs on every call to obtain the layout.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.SaveMigration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class QuavazoStatisticsOptionsPostConfigurer : IPostConfigureOptions<QuavazoStatisticsOptions>
{
    /// <summary>
    /// Matching this pre-layout default counts the same as no path being set.
    /// </summary>
    private const string LegacyDefaultDatabasePath = "./data/quavazo-statistics/quavazo-statistics.db";

    private readonly IConfiguration _configuration;
    private readonly ILogger<QuavazoStatisticsOptionsPostConfigurer> _logger;

    public QuavazoStatisticsOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<QuavazoStatisticsOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, QuavazoStatisticsOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
        // Blank, legacy, and save0 paths are all replaced; the comparisons ignore case.
        if (string.IsNullOrWhiteSpace(options.DatabasePath)
            || string.Equals(options.DatabasePath, LegacyDefaultDatabasePath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(options.DatabasePath, "./saves/save0/config/quavazo-statistics/quavazo-statistics.db", StringComparison.OrdinalIgnoreCase))
        {
            options.DatabasePath = layout.ResolveConfigPath("quavazo-statistics", "quavazo-statistics.db");
        }

        var directory = Path.GetDirectoryName(options.DatabasePath);
        // A bare file name has no directory part, and an existing folder needs nothing. Both cases
        // return before the creation log.
        if (string.IsNullOrWhiteSpace(directory) || Directory.Exists(directory))
        {
            return;
        }

        Directory.CreateDirectory(directory);
        _logger.LogInformation("Created QuavaZo statistics directory: {Directory}", directory);
    }
}
