namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Tool names map to per-tool mode overrides.
/// </summary>
public class ToolPermissionOptions
{
    public const string SectionName = "AI:ToolPermissions";

    /// <summary>
    /// 默认权限模式：default, auto, bypass
    /// </summary>
    public string DefaultMode { get; set; } = "default";

    /// <summary>
    /// 各工具的权限模式覆盖
    /// </summary>
    public Dictionary<string, string> ToolPermissions { get; set; } = new();
}
