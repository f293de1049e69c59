namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 容器设置数据传输对象
/// </summary>
public class ContainerSettingsDto
{
    /// <summary>
    /// 是否开启容器首次运行检测
    /// </summary>
    public bool FirstRunCheckEnabled { get; set; }

    /// <summary>
    /// 宿主机数据目录
    /// </summary>
    public string DataDir { get; set; } = string.Empty;

    /// <summary>
    /// 容器挂载路径
    /// </summary>
    public string MountPath { get; set; } = string.Empty;
}
