/*
 * Lets the PCODE_WORKSPACE_ROOT configuration key override the bound WorkspaceRoot after binding.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices.Options;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class WorkspaceOptionsPostConfigurer : IPostConfigureOptions<WorkspaceOptions>
{
    private readonly IConfiguration _configuration;

    public WorkspaceOptionsPostConfigurer(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void PostConfigure(string? name, WorkspaceOptions options)
    {
        var workspaceRootOverride = _configuration["PCODE_WORKSPACE_ROOT"];
        // A missing or empty key leaves the bound value untouched, so the override cannot clear
        // it.
        if (!string.IsNullOrEmpty(workspaceRootOverride))
        {
            options.WorkspaceRoot = workspaceRootOverride;
        }
    }
}
