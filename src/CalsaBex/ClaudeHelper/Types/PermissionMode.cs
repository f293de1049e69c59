namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Permission modes of the agent CLIs. Code names them in PascalCase; the lower-case members
/// are Claude Code's own "--permission-mode" spellings, so their ToString() is the CLI value.
/// </summary>
public enum PermissionMode
{
    Default,
    AcceptEdits,
    Plan,
    BypassPermissions,

    /// <summary>
    /// Tools that run without asking at all (CodeBuddy).
    /// </summary>
    FullAccess,

    @default,
    acceptEdits,
    plan,
    bypassPermissions,
}
