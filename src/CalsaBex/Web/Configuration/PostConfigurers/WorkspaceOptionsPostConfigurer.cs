using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Applies to every named WorkspaceOptions instance, since the name argument is ignored.
/// </summary>
public class WorkspaceOptionsPostConfigurer : IPostConfigureOptions<WorkspaceOptions>
{
    private readonly IConfiguration _configuration;

    public WorkspaceOptionsPostConfigurer(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// This is a post-configuration step that runs after all other configuration
    /// </summary>
    public void PostConfigure(string name, WorkspaceOptions options)
    {
        // Apply environment variable override for WorkspaceRoot
        var envWorkspaceRoot = _configuration["PCODE_WORKSPACE_ROOT"];
        // An unset or empty variable leaves the configured WorkspaceRoot untouched; any non-empty
        // value wins over every other source because post-configure runs last.
        if (!string.IsNullOrEmpty(envWorkspaceRoot))
        {
            options.WorkspaceRoot = envWorkspaceRoot;
        }
    }
}
