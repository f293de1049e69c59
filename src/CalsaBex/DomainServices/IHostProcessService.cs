namespace CalsaBex.DomainServices;

/// <summary>
/// Types of host paths that can be opened.
/// </summary>
public enum HostPathKind
{
    /// <summary>
    /// Directory/folder path.
    /// </summary>
    Folder,

    /// <summary>
    /// File path.
    /// </summary>
    File
}

/// <summary>
/// Modes for launching host paths.
/// </summary>
public enum HostPathLaunchMode {
    /// <summary>
    /// Open path with the system file explorer.
    /// </summary>
    Explorer,

    /// <summary>
    /// Open path in VSCode.
    /// </summary>
    VsCode
}
