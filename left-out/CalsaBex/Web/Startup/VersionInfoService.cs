/*
 * Assembles version information from StartupBanner's version string, the assembly file's creation
 * time and the environment service's deployment info. The assembled DTO is cached in a field, so
 * the file lookup and the awaited dependency call happen only until a result is stored.
 */
using System;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Singleton service for version information.
/// Caches results since version is static (from assembly attributes).
/// </summary>
public class VersionInfoService : IVersionInfoAppService, ISingletonDependency
{
    private readonly IEnvironmentInfoAppService _environmentInfoService;
    private VersionInfoDto? _cached;

    public VersionInfoService(IEnvironmentInfoAppService environmentInfoService)
    {
        _environmentInfoService = environmentInfoService;
    }

    public async Task<VersionInfoDto> GetVersionInfoAsync()
    {
        // Once set, the cached DTO is returned directly.
        if (_cached != null)
            return _cached;

        var version = StartupBanner.GetApplicationVersion();

        _cached = new VersionInfoDto
        {
            ProductVersion = version,
            BuildDate = GetBuildDate(),
            DeploymentInfo = await _environmentInfoService.GetDeploymentInfoAsync()
        };

        return _cached;
    }

    private static DateTime? GetBuildDate()
    {
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Uses the creation time of the running assembly's file on disk as the build date.
            return System.IO.File.GetCreationTime(assembly.Location);
        }
        catch
        {
            // Any failure reading the file time yields a null build date.
            return null;
        }
    }
}
