using System.Collections.Concurrent;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Snapshot describing which next-session-code source was selected during initialization.
/// </summary>
internal sealed record SessionManagerInitializationSnapshot(
    SessionCode EffectiveNextSessionCode,
    string AllocationSource,
    long InitializationElapsedMs);

/// <summary>
/// Aggregate result returned after session-code allocation finishes.
/// </summary>
internal sealed record SessionManagerAllocationResult(
    SessionCode AllocatedCode,
    string AllocationSource,
    long InitializationElapsedMs);

/// <summary>
/// Persistence wrapper that preserves retry metadata alongside the operation result.
/// </summary>
internal sealed record SessionManagerPersistenceResult<TResult>(
    TResult Value,
    int RetryCount,
    long PersistenceElapsedMs);

/// <summary>
/// Resolved effective concurrency-control settings.
/// </summary>
internal sealed record SessionManagerResolvedConcurrencyPolicy(
    int RetryBudget,
    int BaseDelayMilliseconds,
    double BackoffMultiplier,
    bool EnableDetailedDiagnostics);

/// <summary>
/// Decision returned from persistence-conflict classification.
/// </summary>
internal sealed record SessionManagerPersistenceConflictDecision(
    bool IsRecognized,
    bool ShouldRetry,
    int RetryCount,
    int BackoffDelayMilliseconds)
{
    /// <summary>
    /// Unrecognized conflict: no retry, no delay.
    /// </summary>
    public static SessionManagerPersistenceConflictDecision None { get; } = new(false, false, 0, 0);
}

internal static class SessionRouteCache
{
    /// <summary>
    /// Static, so every grain activation in this process shares one unpersisted map. Ordinal keys
    /// keep ids that differ only in case apart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SessionType> Routes =
        new(StringComparer.Ordinal);

    internal static void Remember(SessionId sessionId, SessionType sessionType)
    {
        // Overwrites on a duplicate id, so the latest session type wins instead of throwing.
        Routes[sessionId.Value] = sessionType;
    }

    internal static bool TryResolve(SessionId sessionId, out SessionType sessionType)
        => Routes.TryGetValue(sessionId.Value, out sessionType);

    /// <summary>
    /// Returns false if the id was never remembered or is already gone.
    /// </summary>
    internal static bool Forget(SessionId sessionId)
        => Routes.TryRemove(sessionId.Value, out _);

    /// <summary>
    /// Copies into a new dictionary, so later Remember or Forget calls don't change the returned
    /// view.
    /// </summary>
    internal static IReadOnlyDictionary<string, SessionType> Snapshot()
        => new Dictionary<string, SessionType>(Routes);

    internal static void Clear()
    {
        Routes.Clear();
    }
}

/// <summary>
/// Resolved chat-hero result.
/// </summary>
internal sealed record ResolvedSessionManagerChatHero(
    string HeroId,
    AIProviderType ExecutorType,
    ChatHeroSummaryDto Summary);
