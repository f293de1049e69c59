namespace CalsaBex.Orleans;

/// <summary>
/// Shared grain method response timeout settings for long-running AI operations.
/// </summary>
public static class GrainTimeouts
{
    /// <summary>
    /// Response timeout for long-running AI operations (2 hours).
    /// </summary>
    public const string LongRunningResponseTimeout = "02:00:00";

    /// <summary>
    /// Response timeout for standalone health-check requests.
    /// </summary>
    public const string HealthCheckResponseTimeout = "00:01:00";

    /// <summary>
    /// These TimeSpans must match the string constants above: 7200 s is "02:00:00" and 60 s is
    /// "00:01:00". Edit each pair together.
    /// </summary>
    public static readonly TimeSpan LongRunningResponseTimeoutWindow = TimeSpan.FromSeconds(7200);
    public static readonly TimeSpan HealthCheckResponseTimeoutWindow = TimeSpan.FromSeconds(60);
    public static readonly TimeSpan DefaultSiloResponseTimeoutWindow = TimeSpan.FromSeconds(30);
}
