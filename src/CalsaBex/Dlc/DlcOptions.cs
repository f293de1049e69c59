namespace CalsaBex.Dlc;

/// <summary>
/// Bound from the "Dlc" configuration section.
/// </summary>
public sealed class DlcOptions
{
    /// <summary>
    /// A relative path is taken from the application's base directory.
    /// </summary>
    public string RootDirectory { get; set; } = "dlc";

    /// <summary>
    /// Blank means the runtime identifier of the running process.
    /// </summary>
    public string? RuntimeKey { get; set; }

    /// <summary>
    /// Blank means the version of the host assembly.
    /// </summary>
    public string? HostVersion { get; set; }

    public string ResolveRootDirectory()
    {
        var root = string.IsNullOrWhiteSpace(RootDirectory) ? "dlc" : RootDirectory.Trim();
        return Path.GetFullPath(Path.IsPathRooted(root) ? root : Path.Combine(AppContext.BaseDirectory, root));
    }
}
