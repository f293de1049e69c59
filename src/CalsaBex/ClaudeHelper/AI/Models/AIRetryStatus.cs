using System.Diagnostics.CodeAnalysis;
using TallaTia.Libs.Core;

namespace CalsaBex.ClaudeHelper.AI.Models;

/// <summary>
/// Represents provider-facing retry status exposed to the UI.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed record AIRetryStatus
{
    /// <summary>
    /// Gets the stable provider-facing retry state.
    /// </summary>
    public AIRetryState State { get; init; }

    /// <summary>
    /// Gets a short, user-safe retry summary.
    /// </summary>
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the 1-based retry attempt number, when known.
    /// </summary>
    public int Attempt { get; init; }

    /// <summary>
    /// Gets the maximum retry attempts, when known.
    /// </summary>
    public int MaxAttempts { get; init; }

    /// <summary>
    /// Gets the computed retry delay in milliseconds, when known.
    /// </summary>
    public int? DelayMilliseconds { get; init; }

    /// <summary>
    /// Gets the safe retry reason.
    /// </summary>
    public string? Reason { get; init; }

    /// <summary>
    /// Gets the diagnostic text for optional UX details.
    /// </summary>
    public string? Diagnostic { get; init; }
}
