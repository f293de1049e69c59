/*
 * Describes a session-type-specific runtime component: it reports its session type, accepts chat
 * messages, resolves and prepares an execution route for a pending message, handles pending
 * messages, and adds data to a session response DTO. Notification sources are optional.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal interface ISessionRuntimeComponent
{
    SessionType SessionType { get; }

    /// <summary>
    /// Implementations that have no notification sources can rely on this default empty list.
    /// </summary>
    IReadOnlyList<ISessionNotificationSource> NotificationSources => [];

    Task SendChatMessageAsync(
        string content,
        MessageMode mode,
        Dictionary<string, string>? metadata = null,
        bool interactiveUserInput = false);

    Task<SessionExecutionRoute> ResolveExecutionRouteAsync(
        DomainServices.Session session,
        Models.PendingMessage pendingMessage,
        CancellationToken token);

    Task PrepareExecutionAsync(
        DomainServices.Session session,
        Models.PendingMessage pendingMessage,
        SessionExecutionRoute route,
        CancellationToken token);

    Task HandlePendingMessageAsync(
        DomainServices.Session session,
        Models.PendingMessage pendingMessage,
        Models.PendingMessage? currentPendingMessage,
        CancellationToken token);

    Task EnrichSessionResponseAsync(
        DomainServices.Session session,
        DomainServices.Project? project,
        SessionResponseDto responseDto);
}
