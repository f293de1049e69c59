/*
 * Points the input-storage database at the save layout when no custom path is set, then makes sure
 * its folder exists. The legacy save migration runs on every call, because its result supplies the
 * layout, even when the path is custom.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.Application.SaveMigration;
using CalsaBex.CalreroInputStorage.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public sealed class CalreroInputStorageOptionsPostConfigurer : IPostConfigureOptions<CalreroInputStorageOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<CalreroInputStorageOptionsPostConfigurer> _logger;

    public CalreroInputStorageOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<CalreroInputStorageOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, CalreroInputStorageOptions options)
    {
        var layout = LegacySaveMigrationStartupTask.Run(_configuration, _logger).Layout;

        // A blank path and the old save0 default (matched case-insensitively) both count as unset
        // and are replaced with the layout's config location.
        if (string.IsNullOrWhiteSpace(options.DatabasePath) ||
            string.Equals(options.DatabasePath, "./saves/save0/config/haginput-input/haginput-input.db", StringComparison.OrdinalIgnoreCase))
        {
            options.DatabasePath = layout.ResolveConfigPath("haginput-input", "haginput-input.db");
        }

        var directory = Path.GetDirectoryName(options.DatabasePath);
        // GetDirectoryName yields an empty string for a bare file name such as "input.db", so
        // nothing is created in that case. CreateDirectory does nothing when the folder already
        // exists.
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
