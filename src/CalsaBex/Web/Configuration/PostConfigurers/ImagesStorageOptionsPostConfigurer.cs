/*
 * Settles the absolute image-storage directory and creates it when missing. Only a blank value or
 * the exact "./data/images" default switches to the save layout's images folder. Other relative
 * paths become absolute against the current working directory, and rooted paths are kept.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.DomainServices.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configures ImagesStorageOptions to ensure the image storage directory exists
/// </summary>
public class ImagesStorageOptionsPostConfigurer : IPostConfigureOptions<ImagesStorageOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<ImagesStorageOptionsPostConfigurer> _logger;

    public ImagesStorageOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<ImagesStorageOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, ImagesStorageOptions options)
    {
        // Calculate default image path: save/data/images
        if (string.IsNullOrWhiteSpace(options.DirectoryPath) ||
            options.DirectoryPath == "./data/images")
        {
            // The migration runs only in this branch. Its result is ignored, and the layout is
            // taken from SaveLayoutResolver instead.
            LegacySaveMigrationStartupTask.Run(_configuration, _logger);
            var layout = Application.Services.SaveLayoutResolver.EnsureInitialized(_configuration);
            options.DirectoryPath = layout.ResolveDataPath("images");
        }
        else if (!Path.IsPathRooted(options.DirectoryPath))
        {
            // Convert relative path to absolute (relative to current working directory)
            options.DirectoryPath = Path.GetFullPath(options.DirectoryPath, Directory.GetCurrentDirectory());
        }

        // Ensure directory exists
        if (!Directory.Exists(options.DirectoryPath))
        {
            Directory.CreateDirectory(options.DirectoryPath);
            _logger.LogInformation("Created image storage directory: {Directory}", options.DirectoryPath);
        }
    }
}
