/*
 * Makes the proposal description memory root an absolute path after binding. A configured RootPath
 * is resolved against the current working directory. An unset RootPath becomes
 * proposal-description-memory under an absolute DataDir, which falls back to ./data. No directory
 * is created here.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers;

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
            // Example: RootPath=mem with working directory /app becomes /app/mem, while a rooted
            // path stays as written.
            options.RootPath = Path.IsPathRooted(options.RootPath)
                ? options.RootPath
                : Path.GetFullPath(options.RootPath, Directory.GetCurrentDirectory());
            return;
        }

        // DataDir is made absolute first, so the combined RootPath is absolute too, e.g. ./data
        // under /app gives /app/data/proposal-description-memory.
        var dataDir = _configuration["DataDir"] ?? "./data";
        var resolvedDataDir = Path.IsPathRooted(dataDir)
            ? dataDir
            : Path.GetFullPath(dataDir, Directory.GetCurrentDirectory());

        options.RootPath = Path.Combine(resolvedDataDir, "proposal-description-memory");
    }
}
