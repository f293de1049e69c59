namespace CalsaBex.Orleans;

/// <summary>
/// Defines how ExecutorGrain handles an incoming Tool message while an Executor run is already active.
/// </summary>
public enum ExecutorToolRepeatedRunningPolicy
{
    /// <summary>
    /// Explicit values keep each policy's stored number fixed.
    /// </summary>
    Accept = 0,
    Drop = 1
}
