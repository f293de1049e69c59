/*
 * Resolves the hero history shard directory after option binding. A blank path or the stock
 * default is moved under DataDir, which falls back to ./data. The directory, whether default or
 * custom, is then created if absent.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.HeroHistoryStorage.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class HeroHistoryStorageOptionsPostConfigurer : IPostConfigureOptions<HeroHistoryStorageOptions>
{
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
        // Example: DataDir=/var/cb turns ./data/hero-history into /var/cb/hero-history. With
        // DataDir unset the value stays ./data/hero-history, relative to the process working
        // directory.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || options.DirectoryPath == "./data/hero-history")
        {
            var dataDir = _configuration["DataDir"] ?? "./data";
            options.DirectoryPath = Path.Combine(dataDir, "hero-history");
        }

        if (Directory.Exists(options.DirectoryPath))
        {
            return;
        }

        Directory.CreateDirectory(options.DirectoryPath);
        _logger.LogInformation("Created hero history shard directory: {Directory}", options.DirectoryPath);
    }
}
