namespace CalsaBex.DomainServices;

/// <summary>
/// Stable launch target kind strings used by open and status contracts.
/// </summary>
public static class CodeServerLaunchTargetKinds
{
    /// <summary>
    /// Folder target kind.
    /// </summary>
    public const string Folder = "folder";

    /// <summary>
    /// File target kind.
    /// </summary>
    public const string File = "file";

    /// <summary>
    /// Workspace file target kind.
    /// </summary>
    public const string Workspace = "workspace";
}
