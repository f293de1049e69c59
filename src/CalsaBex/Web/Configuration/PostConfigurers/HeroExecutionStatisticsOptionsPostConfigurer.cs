/*
 * Puts hero execution statistics under the save layout's data area when the directory is unset or
 * still an old default, then creates that directory if it is missing. Any other configured path,
 * relative or not, is kept as given.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.HeroExecutionStatistics.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class HeroExecutionStatisticsOptionsPostConfigurer : IPostConfigureOptions<HeroExecutionStatisticsOptions>
{
    /// <summary>
    /// Matching this pre-save-layout default is treated the same as leaving the path unset.
    /// </summary>
    private const string LegacyDefaultDirectoryPath = "./data/hero-execution-statistics";

    private readonly IConfiguration _configuration;
    private readonly ILogger<HeroExecutionStatisticsOptionsPostConfigurer> _logger;

    public HeroExecutionStatisticsOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<HeroExecutionStatisticsOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, HeroExecutionStatisticsOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
        // Three inputs are replaced: a blank path, the legacy path, and the save0 path. The
        // comparison ignores case, so "./Data/Hero-Execution-Statistics" is replaced too.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || string.Equals(options.DirectoryPath, LegacyDefaultDirectoryPath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(options.DirectoryPath, "./saves/save0/data/hero-execution-statistics", StringComparison.OrdinalIgnoreCase))
        {
            options.DirectoryPath = layout.ResolveDataPath("hero-execution-statistics");
        }

        // The early return means the log line below is written only when the folder is actually
        // created.
        if (Directory.Exists(options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(options.DirectoryPath);
        _logger.LogInformation("Created hero execution statistics directory: {Directory}", options.DirectoryPath);
    }
}
