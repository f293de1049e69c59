using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// One session message as sent to clients: its blocks in order, who wrote it (provider, model,
/// hero), and the structured extras read from its metadata (user question, steer state, parent
/// tool use).
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.MessageResponseDto")]
[MessagePackObject]
public sealed class MessageResponseDto
{
    [Id(0)] [Key("sessionId")] public SessionId SessionId { get; set; }
    [Id(1)] [Key("id")] public Guid Id { get; set; }
    [Id(2)] [Key("type")] public MessageType Type { get; set; }
    [Id(3)] [Key("timestamp")] public DateTime Timestamp { get; set; }
    [Id(4)] [Key("model")] public string? Model { get; set; }
    [Id(5)] [Key("provider")] public string? Provider { get; set; }
    [Id(6)] [Key("contentBlocks")] public List<MessageContentBlock> ContentBlocks { get; set; } = new();
    [Id(7)] [Key("creationTime")] public DateTime CreationTime { get; set; }
    [Id(8)] [Key("mode")] public MessageMode Mode { get; set; }
    [Id(9)] [Key("heroSnapshot")] public MessageHeroSnapshotDto? HeroSnapshot { get; set; }
    [Id(10)] [Key("userQuestion")] public MessageUserQuestionDto? UserQuestion { get; set; }
    [Id(11)] [Key("steerState")] public string? SteerState { get; set; }
    [Id(12)] [Key("parentToolUseId")] public string? ParentToolUseId { get; set; }
}
