namespace CalsaBex.DomainServices;

/// <summary>
/// Starts one host-local process and returns once the launch handoff is complete.
/// </summary>
public interface IHostProcessStarter
{
    /// <summary>
    /// Starts the requested host command.
    /// </summary>
    void Start(HostLaunchCommand command);
}
