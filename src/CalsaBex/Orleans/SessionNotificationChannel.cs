using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// Reads a session's notification sources and pushes each notification to the session's clients,
/// skipping a kind whose payload has not changed since it was last pushed.
/// </summary>
internal sealed class SessionNotificationChannel(SessionId sessionId, IMessageService messageService, ILogger logger)
{
    private readonly Dictionary<string, string> _lastPublishedPayloads = new(StringComparer.Ordinal);

    /// <summary>
    /// Reads every source once. A source that has nothing to report (null payload) or fails is
    /// skipped, so one broken source does not hide the others.
    /// </summary>
    internal static async Task<List<SessionNotificationDto>> ReadAllAsync(
        SessionId sessionId,
        IReadOnlyList<ISessionNotificationSource> sources,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        var notifications = new List<SessionNotificationDto>(sources.Count);
        foreach (var source in sources)
        {
            try
            {
                var payloadJson = await source.ReadPayloadJsonAsync(cancellationToken);
                if (payloadJson is null)
                {
                    continue;
                }

                notifications.Add(new SessionNotificationDto
                {
                    Kind = source.Kind,
                    ObservedAt = DateTime.UtcNow,
                    PayloadJson = payloadJson
                });
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogWarning(
                    ex,
                    "Failed to read notification {Kind} for session {SessionId}",
                    source.Kind,
                    sessionId.Value);
            }
        }

        return notifications;
    }

    /// <summary>
    /// Reads the sources and pushes the notifications whose payload differs from the last one
    /// pushed for the same kind. Returns how many were pushed.
    /// </summary>
    internal async Task<int> PublishChangesAsync(
        IReadOnlyList<ISessionNotificationSource> sources,
        CancellationToken cancellationToken)
    {
        var published = 0;
        foreach (var notification in await ReadAllAsync(sessionId, sources, logger, cancellationToken))
        {
            if (_lastPublishedPayloads.TryGetValue(notification.Kind, out var lastPayload)
                && string.Equals(lastPayload, notification.PayloadJson, StringComparison.Ordinal))
            {
                continue;
            }

            await messageService.SendSessionNotificationUpdatedAsync(sessionId, notification);
            _lastPublishedPayloads[notification.Kind] = notification.PayloadJson;
            published++;
        }

        return published;
    }
}
