namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO (Message completion notification)
/// </summary>
[MessagePack.MessagePackObject]
public class MessageCompletedDto : SignalRDtoBase
{
    /// <summary>
    /// Session ID
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("sessionId")]
    public required SessionId SessionId { get; set; }

    /// <summary>
    /// Completion time
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("completedAt")]
    public DateTime CompletedAt { get; set; }

    /// <summary>
    /// Total number of chunks received
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalChunks")]
    public int TotalChunks { get; set; }

    /// <summary>
    /// Provider type used for message processing
    /// </summary>
    [MessagePack.Key("providerType")]
    public AIProviderType? ProviderType { get; set; }

    /// <summary>
    /// Formal Proposal marker - Message that requires user approval
    /// </summary>
    [MessagePack.Key("isProposal")]
    public bool IsProposal { get; set; } = false;

    /// <summary>
    /// Whether this is an annotation response.
    /// </summary>
    [MessagePack.Key("isAnnotation")]
    public bool IsAnnotation { get; set; } = false;

    /// <summary>
    /// Error message (usually null)
    /// </summary>
    [MessagePack.Key("error")]
    public string? Error { get; set; }

    /// <summary>
    /// Indicates this completion was generated during replay/recovery and is ignored by live message.completed.v2 guard rules.
    /// </summary>
    [MessagePack.Key("isHistorical")]
    public bool IsHistorical { get; set; } = false;

    /// <summary>
    /// Optional runtime run id that produced this completion.
    /// </summary>
    [MessagePack.Key("runId")]
    public string? RunId { get; set; }

    /// <summary>
    /// Optional flag indicating this completion was triggered by cancellation.
    /// </summary>
    [MessagePack.Key("isCancelled")]
    public bool IsCancelled { get; set; } = false;

    // Private constructor for serialization deserialization
    private MessageCompletedDto()
    {
        // Tag must match the JSON discriminator for this class.
        Type = "message.completed.v1";
        // Defaults completion time to construction time in UTC; callers may overwrite it.
        CompletedAt = DateTime.UtcNow;
        IsProposal = false;
        IsAnnotation = false;
    }

    /// <summary>
    /// Only public way to build this message, since the constructor is private. The result is
    /// addressed to the session's group, and the proposal, annotation, historical and cancelled
    /// flags start false.
    /// </summary>
    public static MessageCompletedDto Create(SessionId sessionId, int totalChunks, AIProviderType? providerType = null)
    {
        // Target is derived from the same session id, so the message always reaches subscribers of
        // the session it reports on.
        return new MessageCompletedDto
        {
            SessionId = sessionId,
            TotalChunks = totalChunks,
            ProviderType = providerType,
            Target = SignalRDtoBase.GetSessionGroupName(sessionId),
        };
    }
}
