namespace CalsaBex.DomainServices;

/// <summary>
/// Owns managed code-server instances.
/// </summary>
public interface ICodeServerInstanceProcessHost
{
    /// <summary>
    /// Starts a code-server instance and returns its process identifier.
    /// </summary>
    Task<int> StartAsync(CodeServerStartRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns true when the instance has no live process known to this host.
    /// </summary>
    bool HasExited(string instanceId);

    /// <summary>
    /// Reads the latest VS Code heartbeat timestamp for a managed instance when available.
    /// </summary>
    Task<DateTimeOffset?> ReadLastHeartbeatAsync(string instanceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops the managed instance process tree.
    /// </summary>
    Task StopAsync(string instanceId, CancellationToken cancellationToken = default);
}
