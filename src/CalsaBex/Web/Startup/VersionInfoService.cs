/*
 * Builds version info on the first call and returns that same object afterwards. The product
 * version comes from the banner's version helper, the build date from the creation time of the
 * assembly file, and deployment details from the environment info service.
 */
using System.Reflection;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Startup;

/// <summary>
/// 版本信息服务
/// </summary>
public class VersionInfoService : IVersionInfoAppService, ISingletonDependency
{
    private readonly IEnvironmentInfoAppService _environmentInfoService;
    /// <summary>
    /// Assigned only after the deployment info has been awaited, so a failed lookup leaves it null
    /// and the next call tries again.
    /// </summary>
    private VersionInfoDto? _cached;

    /// <summary>
    /// 构造函数
    /// </summary>
    public VersionInfoService(IEnvironmentInfoAppService environmentInfoService)
    {
        _environmentInfoService = environmentInfoService;
    }

    /// <summary>
    /// 获取版本信息
    /// </summary>
    public async Task<VersionInfoDto> GetVersionInfoAsync()
    {
        if (_cached != null)
        {
            return _cached;
        }

        var productVersion = StartupBanner.GetApplicationVersion();

        VersionInfoDto versionInfo = new()
        {
            ProductVersion = productVersion,
            BuildDate = GetBuildDate()
        };

        // 添加部署信息
        versionInfo.DeploymentInfo = await _environmentInfoService.GetDeploymentInfoAsync();

        _cached = versionInfo;

        return _cached;
    }

    /// <summary>
    /// 获取构建日期
    /// </summary>
    private static DateTime? GetBuildDate()
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The assembly file's creation time in local time; any exception yields a null build
            // date instead.
            return File.GetCreationTime(assembly.Location);
        }
        catch
        {
            return null;
        }
    }
}
