namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Represents the transport type for ACP communication.
/// </summary>
public enum AcpTransportType
{
    /// <summary>
    /// WebSocket transport (port >= 0).
    /// </summary>
    WebSocket = 0,

    /// <summary>
    /// Stdio transport with bidirectional JSON-RPC (port == -1).
    /// </summary>
    Stdio = 1
}
