namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The numeric values are part of the contract; Checking marks a probe still in progress.
/// </summary>
public enum HealthStatus
{
    Healthy = 0,
    Unhealthy = 1,
    Checking = 2,

    /// <summary>
    /// Reachable but not fully working, or still being probed.
    /// </summary>
    Degraded = 3,

    /// <summary>
    /// Nothing to check, or not in use: a disabled integration.
    /// </summary>
    Idle = 4
}
