/*
 * Places historical-timeline shards in the save layout's data area unless a custom directory is
 * configured, and creates the directory on first use. The legacy save migration runs first on
 * every call, since its result supplies the layout.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.HistoricalTimeline.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public sealed class HistoricalTimelineOptionsPostConfigurer : IPostConfigureOptions<HistoricalTimelineOptions>
{
    /// <summary>
    /// Kept so older configurations that still name this path are moved to the layout location.
    /// </summary>
    private const string LegacyDefaultDirectoryPath = "./data/historical-timeline";

    private readonly IConfiguration _configuration;
    private readonly ILogger<HistoricalTimelineOptionsPostConfigurer> _logger;

    public HistoricalTimelineOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<HistoricalTimelineOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, HistoricalTimelineOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
        // Blank, legacy, and save0 values are all replaced, ignoring case. A custom path such as
        // "/var/timeline" passes through untouched.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || string.Equals(options.DirectoryPath, LegacyDefaultDirectoryPath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(options.DirectoryPath, "./saves/save0/data/historical-timeline", StringComparison.OrdinalIgnoreCase))
        {
            options.DirectoryPath = layout.ResolveDataPath("historical-timeline");
        }

        // Returning here skips the log when nothing had to be created.
        if (Directory.Exists(options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(options.DirectoryPath);
        _logger.LogInformation("Created historical timeline shard directory: {Directory}", options.DirectoryPath);
    }
}
