namespace CalsaBex.DomainServices;

/// <summary>
/// Abstracts host-local file action execution inside the container-side application host.
/// </summary>
public interface IHostPathLauncher
{
    /// <summary>
    /// Executes the requested file action against a host-visible path.
    /// </summary>
    void Open(HostPathLaunchMode mode, HostPathKind kind, string absolutePath);
}
