/*
 * Resolves the message storage directory after option binding. A blank path or the stock relative
 * default is moved under the DataDir setting, which falls back to ./data. The directory is created
 * if it does not exist yet.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.MessageStorage.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class MessageStorageOptionsPostConfigurer : IPostConfigureOptions<MessageStorageOptions>
{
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
        // The comparison is exact, so an equivalent spelling such as ./data/messages/ is treated
        // as a custom path and kept.
        if (string.IsNullOrWhiteSpace(options.DirectoryPath)
            || options.DirectoryPath == "./data/messages")
        {
            var dataDir = _configuration["DataDir"] ?? "./data";
            options.DirectoryPath = Path.Combine(dataDir, "messages");
        }

        // This also runs for custom paths, so a configured directory that is missing gets created
        // here rather than failing later.
        if (!Directory.Exists(options.DirectoryPath))
        {
            Directory.CreateDirectory(options.DirectoryPath);
            _logger.LogInformation("Created message storage directory: {Directory}", options.DirectoryPath);
        }
    }
}
