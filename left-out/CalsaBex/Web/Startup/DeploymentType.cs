namespace CalsaBex.Web.Startup;

/// <summary>
/// 表示部署环境类型
/// </summary>
public enum DeploymentType
{
    /// <summary>
    /// Docker 容器环境
    /// </summary>
    Docker,

    /// <summary>
    /// 本地开发环境
    /// </summary>
    LocalDevelopment,

    /// <summary>
    /// 直接部署
    /// </summary>
    DirectDeployment,

    /// <summary>
    /// 未知类型
    /// </summary>
    Unknown
}
