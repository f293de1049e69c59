namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Port allocation mode for ACP sessions.
/// </summary>
public enum PortAllocationMode
{
    /// <summary>
    /// Managed mode: PCode allocates port from pool.
    /// </summary>
    Managed,

    /// <summary>
    /// External fixed port mode: Use a fixed port provided by an external system.
    /// PCode still manages process lifecycle but does not pool the process.
    /// </summary>
    ExternalFixedPort
}
