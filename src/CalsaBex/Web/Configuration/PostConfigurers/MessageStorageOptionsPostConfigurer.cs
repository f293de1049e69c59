/*
 * Resolves where message files are stored. An unset path, the legacy default, or the save0 default
 * is redirected into the save layout's messages folder. The folder is created if it does not exist
 * yet. The migration runs before any check because the layout comes from its result.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.MessageStorage.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configures MessageStorageOptions to ensure the message storage directory exists
/// </summary>
public class MessageStorageOptionsPostConfigurer : IPostConfigureOptions<MessageStorageOptions>
{
    /// <summary>
    /// Treated as "unset" so older configurations move into the layout.
    /// </summary>
    private const string LegacyDefaultDirectoryPath = "./data/messages";
    private readonly IConfiguration _configuration;
    private readonly ILogger<MessageStorageOptionsPostConfigurer> _logger;

    public MessageStorageOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<MessageStorageOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, MessageStorageOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;
        // Matching ignores case; any other path, including relative ones, is used as written.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath) ||
            string.Equals(options.DirectoryPath, LegacyDefaultDirectoryPath, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(options.DirectoryPath, "./saves/save0/data/messages", StringComparison.OrdinalIgnoreCase))
        {
            options.DirectoryPath = layout.ResolveDataPath("messages");
        }

        // Ensure directory exists
        if (!Directory.Exists(options.DirectoryPath))
        {
            Directory.CreateDirectory(options.DirectoryPath);
            _logger.LogInformation("Created message storage directory: {Directory}", options.DirectoryPath);
        }
    }
}
