namespace CalsaBex.Web.Startup;

/// <summary>
/// Environment capabilities information
/// </summary>
public class EnvironmentCapabilities
{
    /// <summary>Platform (linux/windows/macos)</summary>
    public string Platform { get; set; } = string.Empty;

    /// <summary>Container mount path (only for container environment)</summary>
    public string? ContainerMountPath { get; set; }

    /// <summary>First run feature enabled (only for container environment)</summary>
    public bool? ContainerFirstRunEnabled { get; set; }

    /// <summary>Write access to project root directory</summary>
    public bool? HasWriteAccessToProjectRoot { get; set; }

    /// <summary>Git 工具是否已安装（仅获取本地开发环境）</summary>
    public bool? HasGitInstalled { get; set; }

    /// <summary>VSCode 是否已安装（仅获取本地开发环境）</summary>
    public bool? HasVsCodeInstalled { get; set; }
}
