using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Registers and releases the scheduled-message dispatch of one session.
/// </summary>
internal interface IScheduledMessageDispatchRegistrar
{
    /// <summary>
    /// Due times are named as UTC.
    /// </summary>
    Task RegisterAsync(SessionId sessionId, DateTime dueAtUtc);
    Task UnregisterAsync(SessionId sessionId);
}
