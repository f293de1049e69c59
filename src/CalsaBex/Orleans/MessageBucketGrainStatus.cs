/*
 * Reports a message bucket grain's state. It covers whether the grain is hydrated and how many
 * messages and pending events it holds against its flush threshold. It also gives the timing,
 * failure count and last error of hydration and flush attempts.
 */
namespace CalsaBex.Orleans;

using global::Orleans;

[GenerateSerializer]
public sealed record MessageBucketGrainStatus
{
    /// <summary>
    /// Every property except LastFlushError is required, so an object initializer must set each
    /// one, giving null explicitly where a time is unknown.
    /// </summary>
    [Id(0)] public required bool IsHydrated { get; init; }
    [Id(1)] public required int MessageCount { get; init; }
    [Id(2)] public required int PendingEventCount { get; init; }
    [Id(3)] public required int FlushThreshold { get; init; }
    [Id(4)] public required bool HasFlushFailure { get; init; }
    [Id(5)] public required int ConsecutiveFlushFailures { get; init; }
    [Id(6)] public required DateTime? LastHydratedAtUtc { get; init; }
    [Id(7)] public required DateTime? LastFlushAttemptedAtUtc { get; init; }
    [Id(8)] public required DateTime? LastFlushSucceededAtUtc { get; init; }
    [Id(9)] public string? LastFlushError { get; init; }
}
