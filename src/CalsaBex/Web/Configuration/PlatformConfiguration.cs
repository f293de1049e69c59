using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// 平台特定的 ACP 配置
/// </summary>
public class PlatformConfiguration
{
    /// <summary>
    /// 传输类型："stdio" 或 "websocket"
    /// </summary>
    public string? TransportType { get; set; }

    /// <summary>
    /// 可执行文件路径（支持环境变量）
    /// </summary>
    public string? ExecutablePath { get; set; }

    /// <summary>
    /// 命令行参数（任意字符串，会被直接拼接到启动命令后面）
    /// </summary>
    public string? Arguments { get; set; }

    /// <summary>
    /// 端口模式："auto" 或数字
    /// </summary>
    public string? PortMode { get; set; }

    /// <summary>
    /// 端口范围最小值（auto 模式）
    /// </summary>
    public int? MinPort { get; set; }

    /// <summary>
    /// 端口范围最大值（auto 模式）
    /// </summary>
    public int? MaxPort { get; set; }

    /// <summary>
    /// external_process 模式：固定端口号
    /// </summary>
    public int? ExternalPort { get; set; }

    /// <summary>
    /// external_process 模式：完整端点 URL（优先于 ExternalPort）
    /// </summary>
    public string? ExternalEndpoint { get; set; }

    /// <summary>
    /// 启动超时时间（毫秒）
    /// </summary>
    public int? StartupTimeoutMs { get; set; }

    /// <summary>
    /// 启动超时时间（秒）- 用于向后兼容
    /// </summary>
    public int? StartupTimeoutSec { get; set; }

    /// <summary>
    /// 模型名称
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// 是否允许所有工具
    /// </summary>
    public bool? AllowAllTools { get; set; }

    /// <summary>
    /// 是否允许所有路径
    /// </summary>
    public bool? AllowAllPaths { get; set; }

    /// <summary>
    /// 是否允许所有 URL
    /// </summary>
    public bool? AllowAllUrls { get; set; }

    /// <summary>
    /// 附加的命令行参数（数组形式）
    /// </summary>
    public List<string>? AdditionalArgs { get; set; }
}
