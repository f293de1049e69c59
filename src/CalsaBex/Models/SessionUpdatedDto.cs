using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// The new summary of one session, broadcast to every client so session lists refresh.
/// </summary>
[MessagePackObject]
public sealed class SessionUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Private so instances come from Create; Target stays null because the update goes to all
    /// clients, not to the session group.
    /// </summary>
    private SessionUpdatedDto()
    {
        Type = "session.updated.v1";
        Target = null;
    }

    [Key("sessionId")]
    [Required]
    public required SessionId SessionId { get; set; }

    [Key("session")]
    [Required]
    public required SessionResponseDto Session { get; set; }

    public static SessionUpdatedDto Create(SessionId sessionId, SessionResponseDto session)
        => new()
        {
            SessionId = sessionId,
            Session = session,
        };
}
