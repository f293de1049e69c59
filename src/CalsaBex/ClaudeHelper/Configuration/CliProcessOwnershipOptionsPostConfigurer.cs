/*
 * Completes CliProcessOwnershipOptions after configuration binding. When persistence is enabled,
 * it makes a configured state file path absolute, or derives a default path from the data root
 * when none is set. When persistence is disabled, it leaves StateFilePath as bound and only logs.
 */
using CalsaBex.Application.Contracts.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.Configuration;

/// <summary>
/// Fills in the owned-process state file path after binding: the configured path made absolute,
/// or the default under the data root.
/// </summary>
public sealed class CliProcessOwnershipOptionsPostConfigurer : IPostConfigureOptions<CliProcessOwnershipOptions>
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<CliProcessOwnershipOptionsPostConfigurer> _logger;

    public CliProcessOwnershipOptionsPostConfigurer(
        IConfiguration configuration,
        ILogger<CliProcessOwnershipOptionsPostConfigurer> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void PostConfigure(string? name, CliProcessOwnershipOptions options)
    {
        // The tracker and the startup initializer check PersistenceEnabled before they use the
        // path, so an unresolved path is harmless here.
        if (!options.PersistenceEnabled)
        {
            _logger.LogInformation("CLI owned-process persistence is disabled.");
            return;
        }

        if (!string.IsNullOrWhiteSpace(options.StateFilePath))
        {
            options.StateFilePath = RuntimePathResolver.ResolvePathFromCurrentDirectory(options.StateFilePath);
            _logger.LogInformation("Using configured CLI owned-process state file at {StateFilePath}.", options.StateFilePath);
            return;
        }

        // The data root comes from the configured home and the "DataDir" key. For example, a data
        // root of /data gives /data/cli-processes/owned-processes.json on a Unix path.
        var dataRoot = RuntimePathResolver.ResolveDataRoot(
            RuntimePathsOptions.ResolveConfiguredHome(_configuration),
            _configuration["DataDir"]);
        options.StateFilePath = Path.Combine(dataRoot, "cli-processes", "owned-processes.json");
        _logger.LogInformation("Configured CLI owned-process state file at {StateFilePath}.", options.StateFilePath);
    }
}
