/*
 * Resolves the hero execution statistics directory after option binding. A blank path or the stock
 * relative default is rebuilt under the DataDir setting, which falls back to ./data. The final
 * directory is then created if missing, and a log line is written only when it is actually
 * created.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroExecutionStatistics.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class HeroExecutionStatisticsOptionsPostConfigurer : IPostConfigureOptions<HeroExecutionStatisticsOptions>
{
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
        // Whitespace-only counts as unset here. A custom path is kept as given but is still
        // created below.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || options.DirectoryPath == "./data/hero-execution-statistics")
        {
            var dataDir = _configuration["DataDir"] ?? "./data";
            options.DirectoryPath = Path.Combine(dataDir, "hero-execution-statistics");
        }

        // CreateDirectory would also succeed on an existing folder; returning early limits the log
        // line to real creations.
        if (Directory.Exists(options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(options.DirectoryPath);
        _logger.LogInformation("Created hero execution statistics directory: {Directory}", options.DirectoryPath);
    }
}
