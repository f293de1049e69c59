namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO for batch transmission of multiple streaming messages (Minimap sync optimization)
/// </summary>
[MessagePack.MessagePackObject]
public class MessageStreamingDto : SignalRDtoBase
{
    /// <summary>
    /// Batch message list being transmitted
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("messages")]
    public List<MessageResponseDto> Messages { get; set; } = [];

    /// <summary>
    /// Preserve existing single-message semantics as a batch of one.
    /// </summary>
    public static MessageStreamingDto CreateSingle(MessageResponseDto message) => new()
    {
        Messages = [message]
    };

    /// <summary>
    /// Fixes the tag to the streaming discriminator; the message list starts empty, so an unfilled
    /// batch is sent as zero messages.
    /// </summary>
    public MessageStreamingDto()
    {
        Type = "message.streaming.v1";
    }
}
