/*
 * Resolves the hero-history shard folder. A blank path, the legacy one, or the save0 default is
 * replaced with the save layout's hero-history data folder. The folder is created when absent. The
 * migration runs on every call because its result supplies the layout.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.HeroHistoryStorage.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class HeroHistoryStorageOptionsPostConfigurer : IPostConfigureOptions<HeroHistoryStorageOptions>
{
    private const string LegacyDefaultDirectoryPath = "./data/hero-history";

    private readonly IConfiguration _configuration;
    private readonly ILogger<HeroHistoryStorageOptionsPostConfigurer> _logger;

    public HeroHistoryStorageOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<HeroHistoryStorageOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, HeroHistoryStorageOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
        // Matching is case-insensitive; any other path, including a relative one, is kept
        // unchanged.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || string.Equals(options.DirectoryPath, LegacyDefaultDirectoryPath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(options.DirectoryPath, "./saves/save0/data/hero-history", StringComparison.OrdinalIgnoreCase))
        {
            options.DirectoryPath = layout.ResolveDataPath("hero-history");
        }

        // An existing folder ends the method without logging; only a newly created one is
        // reported.
        if (Directory.Exists(options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(options.DirectoryPath);
        _logger.LogInformation("Created hero history shard directory: {Directory}", options.DirectoryPath);
    }
}
