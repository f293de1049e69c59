/*
 * Holds the Orleans timeout values bound from configuration, exposes them as TimeSpans, and
 * validates them. The long-running execution value is the ceiling: the validator rejects a health
 * check, silo response or provider startup timeout above it. The OpenCode and platform validators
 * reuse GetLongRunningExecutionCeilingMs for the same bound.
 */
using Microsoft.Extensions.Options;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Coupled Orleans timeout policy shared by request timeout, grain lifecycle, and provider startup timeout.
/// </summary>
public class OrleansTimeoutPolicy
{
    public const string SectionName = "Orleans:TimeoutPolicy";

    public int LongRunningExecutionSeconds { get; set; } = 7200;

    public int HealthCheckSeconds { get; set; } = 60;

    public int DefaultSiloResponseSeconds { get; set; } = 30;

    public int GrainCollectionMinutes { get; set; } = 30;

    public int StorageBusyTimeoutMs { get; set; } = 5000;

    /// <summary>
    /// This value is in milliseconds, unlike the second-based fields. The default of 120000 equals
    /// 120 seconds.
    /// </summary>
    public int DefaultProviderStartupTimeoutMs { get; set; } = 120000;

    public TimeSpan GetLongRunningExecutionTimeout()
        => TimeSpan.FromSeconds(LongRunningExecutionSeconds);

    public TimeSpan GetHealthCheckTimeout()
        => TimeSpan.FromSeconds(HealthCheckSeconds);

    public TimeSpan GetDefaultSiloResponseTimeout()
        => TimeSpan.FromSeconds(DefaultSiloResponseSeconds);

    public TimeSpan GetGrainCollectionAge()
        => TimeSpan.FromMinutes(GrainCollectionMinutes);

    public TimeSpan GetDefaultProviderStartupTimeout()
        => TimeSpan.FromMilliseconds(DefaultProviderStartupTimeoutMs);

    /// <summary>
    /// checked makes overflow throw instead of wrapping. Any value above 2147483 seconds raises
    /// OverflowException, including inside the validators that call this.
    /// </summary>
    public int GetLongRunningExecutionCeilingMs()
        => checked(LongRunningExecutionSeconds * 1000);
}

public class OrleansTimeoutPolicyValidator : IValidateOptions<OrleansTimeoutPolicy>
{
    public ValidateOptionsResult Validate(string? name, OrleansTimeoutPolicy options)
    {
        if (options is null)
        {
            return ValidateOptionsResult.Fail("Orleans timeout policy is required.");
        }

        // Failures are collected rather than returned at the first one, so a single result reports
        // every bad value.
        var failures = new List<string>();
        ValidatePositive(options.LongRunningExecutionSeconds, "Orleans:TimeoutPolicy:LongRunningExecutionSeconds", failures);
        ValidatePositive(options.HealthCheckSeconds, "Orleans:TimeoutPolicy:HealthCheckSeconds", failures);
        ValidatePositive(options.DefaultSiloResponseSeconds, "Orleans:TimeoutPolicy:DefaultSiloResponseSeconds", failures);
        ValidatePositive(options.GrainCollectionMinutes, "Orleans:TimeoutPolicy:GrainCollectionMinutes", failures);
        ValidatePositive(options.StorageBusyTimeoutMs, "Orleans:TimeoutPolicy:StorageBusyTimeoutMs", failures);
        ValidatePositive(options.DefaultProviderStartupTimeoutMs, "Orleans:TimeoutPolicy:DefaultProviderStartupTimeoutMs", failures);

        // These comparisons run even when a value is non-positive. For example,
        // LongRunningExecutionSeconds of 0 with HealthCheckSeconds of 60 yields two messages.
        if (options.HealthCheckSeconds > options.LongRunningExecutionSeconds)
        {
            failures.Add("Orleans:TimeoutPolicy:HealthCheckSeconds must not exceed Orleans:TimeoutPolicy:LongRunningExecutionSeconds.");
        }

        if (options.DefaultSiloResponseSeconds > options.LongRunningExecutionSeconds)
        {
            failures.Add("Orleans:TimeoutPolicy:DefaultSiloResponseSeconds must not exceed Orleans:TimeoutPolicy:LongRunningExecutionSeconds.");
        }

        // The comparison is in milliseconds. With the default 7200 seconds the limit is 7200000
        // ms, so the default 120000 ms passes.
        if (options.DefaultProviderStartupTimeoutMs > options.GetLongRunningExecutionCeilingMs())
        {
            failures.Add("Orleans:TimeoutPolicy:DefaultProviderStartupTimeoutMs must not exceed the long-running Orleans grain timeout ceiling.");
        }

        return failures.Count == 0
            ? ValidateOptionsResult.Success
            : ValidateOptionsResult.Fail(failures);
    }

    private static void ValidatePositive(int value, string key, ICollection<string> failures)
    {
        if (value <= 0)
        {
            failures.Add($"{key} must be greater than 0.");
        }
    }
}
