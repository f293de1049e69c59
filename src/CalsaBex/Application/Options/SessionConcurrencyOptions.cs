using System.Reflection;

namespace CalsaBex.Application.Options;

/// <summary>
/// Internal constants for session concurrency limits.
/// </summary>
internal static class ProductionConstants
{
    internal const int ProductionFreeTierMaxSessions = 3;
    internal const int DevelopmentFreeTierMaxSessions = 20;

    /// <summary>
    /// Gets the free-tier session ceiling.
    /// </summary>
    /// <param name="options">Legacy session options argument.</param>
    /// <returns>The free-tier session ceiling.</returns>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public static int GetFreeTierMaxSessions(Microsoft.Extensions.Options.IOptions<SessionConcurrencyOptions> options)
    {
        // The ceiling is fixed at ProductionFreeTierMaxSessions (3), and the options argument does
        // not change it.
        return ProductionFreeTierMaxSessions;
    }
}

/// <summary>
/// Configuration for session concurrency limits based on license tiers.
/// </summary>
public class SessionConcurrencyOptions
{
    public const string SectionName = "SessionConcurrency";

    /// <summary>
    /// Default maximum concurrent sessions allowed.
    /// </summary>
    public int DefaultMaxConcurrentSessions { get; set; } = 20;

    /// <summary>
    /// Bounded retry settings for concurrent SessionManager work.
    /// </summary>
    public SessionManagerConcurrencyPolicyOptions SessionManager { get; set; } = new();

    /// <summary>
    /// Applies the production session ceiling.
    /// </summary>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public void ApplyProductionOverrides()
    {
        // Overwrites whatever was bound, which is 20 unless configured, with 3. If binding runs
        // again after this call, the configured value comes back.
        DefaultMaxConcurrentSessions = ProductionConstants.ProductionFreeTierMaxSessions;
    }

    /// <summary>
    /// Resolves the baseline session ceiling, never less than one.
    /// </summary>
    [Obfuscation(Feature = "ultra", Exclude = false)]
    public int ResolveBaselineMaxConcurrentSessions()
    {
        // A zero or negative configured value resolves to 1, so at least one session is always
        // allowed.
        return Math.Max(1, DefaultMaxConcurrentSessions);
    }
}

/// <summary>
/// Retry policy for SessionManager persistence conflicts. The Resolve methods clamp raw
/// configuration values into usable ranges.
/// </summary>
public class SessionManagerConcurrencyPolicyOptions
{
    /// <summary>
    /// Maximum retry attempts when SessionManager detects a conflicting update.
    /// </summary>
    public int MaxPersistenceConflictRetries { get; set; } = 2;

    /// <summary>
    /// Base delay in milliseconds between retryable persistence conflicts.
    /// </summary>
    public int BaseDelayMilliseconds { get; set; } = 25;

    /// <summary>
    /// Multiplier applied between retryable persistence conflicts.
    /// </summary>
    public double BackoffMultiplier { get; set; } = 1.0;

    /// <summary>
    /// Enables detailed diagnostics for conflict and shutdown failures.
    /// </summary>
    public bool EnableDetailedDiagnostics { get; set; } = true;

    public int ResolveRetryBudget()
    {
        // A negative count clamps to 0, which means a conflict is not retried.
        return Math.Max(0, MaxPersistenceConflictRetries);
    }

    public int ResolveBaseDelayMilliseconds()
    {
        // A negative delay clamps to 0, which means retries run without waiting.
        return Math.Max(0, BaseDelayMilliseconds);
    }

    public double ResolveBackoffMultiplier()
    {
        // Multipliers below 1.0 are raised to 1.0 so delays never shrink between attempts. With
        // the defaults, each retry waits 25 ms (25 × 1.0).
        return BackoffMultiplier < 1.0 ? 1.0 : BackoffMultiplier;
    }
}
