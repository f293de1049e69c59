/*
 * Constant Orleans timeout defaults, each name carrying its unit: seconds, minutes or
 * milliseconds.
 */
namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Default desktop Orleans timeout policy values.
/// </summary>
public static class OrleansTimeoutPolicyDefaults
{
    /// <summary>
    /// 7,200 seconds is two hours.
    /// </summary>
    public const int LongRunningExecutionSeconds = 7_200;

    public const int HealthCheckSeconds = 60;

    public const int DefaultSiloResponseSeconds = 30;

    public const int GrainCollectionMinutes = 30;

    public const int StorageBusyTimeoutMs = 5_000;

    /// <summary>
    /// 120,000 ms is two minutes.
    /// </summary>
    public const int DefaultProviderStartupTimeoutMs = 120_000;
}
