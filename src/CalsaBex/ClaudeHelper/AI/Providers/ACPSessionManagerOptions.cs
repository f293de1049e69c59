namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// ACP 会话管理器配置
/// </summary>
public sealed class ACPSessionManagerOptions
{
    /// <summary>
    /// Most sessions open at once; 0 means no limit.
    /// </summary>
    public int MaxSessions { get; set; } = 50;

    /// <summary>
    /// Working directory for sessions created without one.
    /// </summary>
    public string? DefaultWorkingDirectory { get; set; }
}
