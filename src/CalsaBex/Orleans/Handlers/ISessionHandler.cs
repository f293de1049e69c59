using CalsaBex.DomainServices;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans.Handlers;

/// <summary>
/// Processes the response stream of a pending message and the session status changes around it.
/// </summary>
internal interface ISessionHandler
{
    /// <summary>
    /// Each mapped session message is passed to the supplied callback. The returned int is the
    /// chunk count that OnMessageCompletedAsync later receives as totalChunks.
    /// </summary>
    Task<int> ProcessMessageAsync(
        PendingMessage message,
        IAsyncEnumerable<SessionMessage> responseStream,
        Func<SessionMessage, Task> processSessionMessageAsync,
        CancellationToken token);

    Task<bool> HandleStatusTransitionAsync(
        Session session,
        PendingMessage message);

    Task<bool> OnMessageCompletedAsync(
        Session session,
        PendingMessage message,
        int totalChunks);
}
