/*
 * Makes the memory store's RootPath absolute after binding. A configured relative value is
 * resolved against the current working directory. Without one, the path defaults to a
 * "proposal-description-memory" folder under DataDir, or under "./data" if DataDir is unset, which
 * is also made absolute.
 */
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Post-configures ProposalDescriptionMemoryOptions to auto-generate
/// the RootPath based on the DataDir configuration setting.
/// </summary>
public class ProposalDescriptionMemoryOptionsPostConfigurer : IPostConfigureOptions<ProposalDescriptionMemoryOptions>
{
    private readonly IConfiguration _configuration;

    public ProposalDescriptionMemoryOptionsPostConfigurer(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void PostConfigure(string? name, ProposalDescriptionMemoryOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.RootPath))
        {
            // A rooted path is kept as it is. For example, "mem" with working directory /app
            // becomes /app/mem.
            options.RootPath = Path.IsPathRooted(options.RootPath)
                ? options.RootPath
                : Path.GetFullPath(options.RootPath, Directory.GetCurrentDirectory());
            return;
        }

        var dataDir = _configuration["DataDir"] ?? "./data";
        var resolvedDataDir = Path.IsPathRooted(dataDir)
            ? dataDir
            : Path.GetFullPath(dataDir, Directory.GetCurrentDirectory());

        // With DataDir unset and working directory /app, this gives
        // /app/data/proposal-description-memory. No directory is created here.
        options.RootPath = Path.Combine(resolvedDataDir, "proposal-description-memory");
    }
}
