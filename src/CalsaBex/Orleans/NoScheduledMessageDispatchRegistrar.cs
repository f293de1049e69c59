using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Used only when the HTTP backend intentionally runs without the Orleans Runtime.
/// </summary>
internal sealed class NoScheduledMessageDispatchRegistrar : IScheduledMessageDispatchRegistrar
{
    internal static readonly NoScheduledMessageDispatchRegistrar Instance = new();

    /// <summary>
    /// No-op: registration succeeds but nothing is ever dispatched.
    /// </summary>
    public Task RegisterAsync(SessionId sessionId, DateTime dueAtUtc) => Task.CompletedTask;

    public Task UnregisterAsync(SessionId sessionId) => Task.CompletedTask;
}
