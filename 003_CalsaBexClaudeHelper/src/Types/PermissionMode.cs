namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Claude Code's permission modes ("--permission-mode").
/// </summary>
public enum PermissionMode
{
    Default,
    AcceptEdits,
    Plan,
    BypassPermissions,
}
