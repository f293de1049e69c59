/*
 * Sets up SignalR to use only the MessagePack hub protocol, with serializer options that try a
 * custom JsonElement formatter before the standard resolver (which also reaches private members)
 * and apply untrusted-data security limits. When writing, the formatter walks a JsonElement
 * recursively and emits the matching MessagePack value. When reading, it turns the MessagePack
 * value into JSON text and parses that text back into an element.
 */
using System.Text.Json;
using MessagePack;
using MessagePack.Formatters;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.SignalR;

public static class HubProtocolConfiguration
{
    public const string ProtocolName = "messagepack";

    public static IServiceCollection AddPCodeHubProtocol(
        this IServiceCollection services)
    {
        services.AddSignalR(options =>
        {
            // The only protocol name offered is the MessagePack one, so a client that asks for any
            // other hub protocol, such as JSON, is not offered one it can use.
            options.SupportedProtocols = [ProtocolName];
        }).AddMessagePackProtocol(options =>
        {
            // UntrustedData security limits how deeply client payloads can nest and hardens
            // hash-based collections against crafted keys. JSON values that DTOs carry as they came
            // (tool call extras, history payloads) are written by JsonElementFormatter.
            options.SerializerOptions = MessagePack.MessagePackSerializerOptions.Standard
                .WithResolver(MessagePack.Resolvers.CompositeResolver.Create(
                    [new JsonElementFormatter()],
                    [MessagePack.Resolvers.StandardResolverAllowPrivate.Instance]))
                .WithSecurity(MessagePack.MessagePackSecurity.UntrustedData);
        });

        return services;
    }

    /// <summary>
    /// Writes a JSON value as the MessagePack value of the same shape: objects as maps, arrays as
    /// arrays, and strings, numbers, booleans and null as themselves.
    /// </summary>
    private sealed class JsonElementFormatter : IMessagePackFormatter<JsonElement>
    {
        public void Serialize(ref MessagePackWriter writer, JsonElement value, MessagePackSerializerOptions options)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Object:
                    // A map header needs its entry count first, so the object is enumerated twice:
                    // once to count and once to write. Duplicate JSON property names are each
                    // written, so the map can hold repeated keys.
                    writer.WriteMapHeader(value.EnumerateObject().Count());
                    foreach (var property in value.EnumerateObject())
                    {
                        writer.Write(property.Name);
                        Serialize(ref writer, property.Value, options);
                    }
                    break;
                case JsonValueKind.Array:
                    writer.WriteArrayHeader(value.GetArrayLength());
                    foreach (var item in value.EnumerateArray())
                    {
                        Serialize(ref writer, item, options);
                    }
                    break;
                case JsonValueKind.String:
                    writer.Write(value.GetString());
                    break;
                // A value such as 42 fits in a long and is written as a MessagePack integer. A
                // value such as 1.5 fails this check and is written as a double instead.
                case JsonValueKind.Number when value.TryGetInt64(out var integer):
                    writer.Write(integer);
                    break;
                case JsonValueKind.Number:
                    writer.Write(value.GetDouble());
                    break;
                case JsonValueKind.True or JsonValueKind.False:
                    writer.Write(value.GetBoolean());
                    break;
                // Null, and the Undefined kind of a default JsonElement, both end up here.
                default:
                    writer.WriteNil();
                    break;
            }
        }

        public JsonElement Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            var json = new StringWriter();
            // Converting consumes exactly one value from the reader, which leaves the reader
            // positioned after it. Clone returns an element that no longer depends on the parsed
            // document, and that document is never disposed here.
            MessagePackSerializer.ConvertToJson(ref reader, json, options);
            return JsonDocument.Parse(json.ToString()).RootElement.Clone();
        }
    }
}
