/*
 * Sends an error to a client with the request id, a code, a message and optional Details, which
 * stay null when there is nothing extra to report.
 */
namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Error notification)
/// </summary>
[MessagePack.MessagePackObject]
public class ErrorResponse : SignalRDtoBase
{
    [MessagePack.Key("requestId")]
    public string RequestId { get; set; } = string.Empty;

    [MessagePack.Key("code")]
    public string Code { get; set; } = string.Empty;

    [MessagePack.Key("message")]
    public string Message { get; set; } = string.Empty;

    [MessagePack.Key("details")]
    public Dictionary<string, object>? Details { get; set; }

    public ErrorResponse()
    {
        Type = "error.v1";
    }
}
