/*
 * Two lowercase, hyphenated transport names for session history.
 */
namespace CalsaBex.Models;

public static class SessionHistoryTransport
{
    public const string SignalRReplay = "signalr-replay";
    public const string HttpBootstrap = "http-bootstrap";
}
