/*
 * Turns session message events into UTF-8 JSON bytes and back, using the shared message storage
 * options. The payload carries no type marker of its own. A writer therefore calls Serialize
 * together with GetEventType and stores both, and a reader passes the stored type to Deserialize
 * to choose the concrete event class. Only the three event classes named in both switches can
 * round-trip; any other type throws NotSupportedException.
 */
using System.Text.Json;
using CalsaBex.DomainServices;

namespace CalsaBex.MessageStorage.Serialization;

/// <summary>
/// 会话消息事件的序列化器，按事件类型读写 UTF-8 JSON 负载。
/// </summary>
public sealed class SessionMessageEventSerializer
{
    /// <summary>
    /// 将事件按其运行时类型序列化为 UTF-8 JSON。
    /// </summary>
    /// <param name="event">会话消息事件。</param>
    /// <returns>序列化后的字节。</returns>
    public byte[] Serialize(SessionMessageEvent @event)
    {
        ArgumentNullException.ThrowIfNull(@event);
        // Passing the runtime type puts the derived event's properties into the payload.
        return JsonSerializer.SerializeToUtf8Bytes(@event, @event.GetType(), MessageStorageJsonSerializerOptions.Default);
    }

    /// <summary>
    /// 按事件类型反序列化负载。
    /// </summary>
    /// <param name="eventType">事件类型。</param>
    /// <param name="payload">UTF-8 JSON 负载。</param>
    /// <returns>会话消息事件。</returns>
    public SessionMessageEvent Deserialize(SessionMessageEventType eventType, byte[] payload)
    {
        ArgumentNullException.ThrowIfNull(payload);
        SessionMessageEvent? result = eventType switch
        {
            SessionMessageEventType.MessageCreated =>
                JsonSerializer.Deserialize<MessageCreatedEvent>(payload, MessageStorageJsonSerializerOptions.Default),
            SessionMessageEventType.MetadataUpdated =>
                JsonSerializer.Deserialize<MetadataUpdatedEvent>(payload, MessageStorageJsonSerializerOptions.Default),
            SessionMessageEventType.MessageDeleted =>
                JsonSerializer.Deserialize<MessageDeletedEvent>(payload, MessageStorageJsonSerializerOptions.Default),
            _ => throw new NotSupportedException($"Unsupported session message event type '{eventType}'.")
        };

        // A payload holding the JSON literal null deserializes to null and becomes an
        // InvalidOperationException here; malformed JSON throws JsonException from the serializer.
        return result ?? throw new InvalidOperationException($"Failed to deserialize session message event '{eventType}'.");
    }

    /// <summary>
    /// 获取事件对应的事件类型。
    /// </summary>
    /// <param name="event">会话消息事件。</param>
    /// <returns>事件类型。</returns>
    public static SessionMessageEventType GetEventType(SessionMessageEvent @event)
    {
        ArgumentNullException.ThrowIfNull(@event);
        // This mapping must match the one in Deserialize, or stored events cannot be read back.
        return @event switch
        {
            MessageCreatedEvent => SessionMessageEventType.MessageCreated,
            MetadataUpdatedEvent => SessionMessageEventType.MetadataUpdated,
            MessageDeletedEvent => SessionMessageEventType.MessageDeleted,
            _ => throw new NotSupportedException($"Unsupported session message event type '{@event.GetType().Name}'.")
        };
    }
}
