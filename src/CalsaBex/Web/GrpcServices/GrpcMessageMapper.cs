/*
 * Converts between REST-style DTOs and protobuf messages by going through JSON. DTOs are
 * serialized with the app's REST JSON options plus UTC date converters, then handed to
 * ParseRepairing. Messages are formatted to protobuf JSON, and RepairObject walks the tree against
 * the descriptor before it is deserialized into a DTO. That walk moves renamed fields, drops null
 * map values and adds a missing UTC offset to timestamps. The static parser and formatter are
 * shared by every instance, while each instance builds its two serializer option sets once, in its
 * constructor.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;

namespace CalsaBex.Web.GrpcServices;

public sealed partial class GrpcMessageMapper
{
    /// <summary>
    /// Unknown JSON properties are skipped rather than failing the parse.
    /// </summary>
    private static readonly JsonParser Parser = new(
        JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

    /// <summary>
    /// Fields holding default values are still written, so the DTO side sees every field, for
    /// example a zero count as 0 rather than as a missing property.
    /// </summary>
    private static readonly JsonFormatter Formatter = new(
        JsonFormatter.Settings.Default.WithFormatDefaultValues(true));

    private readonly JsonSerializerOptions _writeOptions;
    private readonly JsonSerializerOptions _readOptions;
    private readonly ILogger _logger;

    // DTO timestamps are written as UTC: Unspecified values are taken as UTC,
    // all others are converted to UTC.
    private sealed class UtcDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            return reader.GetDateTime();
        }

        public override void Write(
            Utf8JsonWriter writer,
            DateTime value,
            JsonSerializerOptions options)
        {
            // Kind decides the conversion: an Unspecified 10:00 is written as 10:00Z unchanged,
            // while a Local value is shifted by the machine's offset first.
            var utc = value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
                : value.ToUniversalTime();
            writer.WriteStringValue(utc);
        }
    }

    private sealed class UtcNullableDateTimeConverter : JsonConverter<DateTime?>
    {
        public override DateTime? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // A JSON null maps to a null DateTime; any other token is read as a date and fails if
            // it is not one.
            return reader.TokenType == JsonTokenType.Null ? null : reader.GetDateTime();
        }

        public override void Write(
            Utf8JsonWriter writer,
            DateTime? value,
            JsonSerializerOptions options)
        {
            if (!value.HasValue)
            {
                writer.WriteNullValue();
                return;
            }

            var utc = value.Value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                : value.Value.ToUniversalTime();
            writer.WriteStringValue(utc);
        }
    }

    public GrpcMessageMapper(
        IOptions<JsonOptions> restOptions,
        ILogger<GrpcMessageMapper>? logger = null)
    {
        _logger = logger ?? (ILogger)NullLogger.Instance;
        // Each set starts as a copy of the REST options, so naming and enum handling match the
        // REST API, and the changes below do not touch the shared REST instance.
        _writeOptions = new JsonSerializerOptions(restOptions.Value.JsonSerializerOptions);
        var utcConverter = new UtcDateTimeConverter();
        var utcNullableConverter = new UtcNullableDateTimeConverter();
        // Inserting at index 0 puts these ahead of any converter from the REST options; the
        // nullable one ends up first.
        _writeOptions.Converters.Insert(0, utcConverter);
        _writeOptions.Converters.Insert(0, utcNullableConverter);

        // A converter set on a property takes precedence over any other, so the
        // UTC converters are also attached to every DateTime property directly.
        _writeOptions.TypeInfoResolver = (_writeOptions.TypeInfoResolver ?? new DefaultJsonTypeInfoResolver())
            .WithAddedModifier(typeInfo =>
            {
                foreach (var property in typeInfo.Properties)
                {
                    if (property.PropertyType == typeof(DateTime))
                    {
                        property.CustomConverter = utcConverter;
                    }
                    else if (property.PropertyType == typeof(DateTime?))
                    {
                        property.CustomConverter = utcNullableConverter;
                    }
                }
            });

        // The read side gets no UTC converters, but it accepts numbers written as strings, which
        // protobuf JSON uses for 64-bit integers.
        _readOptions = new JsonSerializerOptions(restOptions.Value.JsonSerializerOptions)
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };
    }

    public TMessage ToMessage<TMessage>(object? dto)
        where TMessage : IMessage<TMessage>, new()
    {
        // A null DTO yields an empty message with all fields at their defaults.
        if (dto is null)
        {
            return new TMessage();
        }

        // The runtime type is used, so properties of a derived DTO are included, not only those of
        // the static type.
        var json = JsonSerializer.Serialize(dto, dto.GetType(), _writeOptions);
        return ParseRepairing<TMessage>(json);
    }

    // The value is placed in the response message's `result` field.
    public TResponse ToResponse<TResponse>(object? result)
        where TResponse : IMessage<TResponse>, new()
    {
        if (result is null)
        {
            return new TResponse();
        }

        var valueJson = JsonSerializer.Serialize(result, result.GetType(), _writeOptions);
        // A result of 5, for example, becomes {"result":5} before parsing.
        return ParseRepairing<TResponse>("{\"result\":" + valueJson + "}");
    }

    private sealed class RepairLog
    {
        public List<string> Anomalies { get; } = [];

        public List<string> NullMapEntries { get; } = [];

        /// <summary>Set when the JSON goes from a message to a DTO rather than the other way.</summary>
        public bool ToDto { get; init; }
    }

    /// <summary>The DTO's JSON name of a field: the descriptor's, unless the C# name is another word.</summary>
    private static string DtoName(FieldDescriptor field)
    {
        // A trailing underscore that was added to the C# property name is removed before
        // camel-casing, so a PropertyName of Class_ gives class.
        var name = JsonNamingPolicy.CamelCase.ConvertName(field.PropertyName.TrimEnd('_'));
        // When the two names differ only by case, the descriptor's spelling is kept, so a rename
        // happens only for a different word, for example a C# name Total against a JSON name sum
        // gives total.
        return string.Equals(name, field.JsonName, StringComparison.OrdinalIgnoreCase) ? field.JsonName : name;
    }

    private const int MaxLoggedRepairs = 10;

    private static string Summarize(List<string> entries)
    {
        // At most 10 entries are joined; with 12 entries, the first 10 are followed by "; ...".
        return string.Join("; ", entries.Take(MaxLoggedRepairs)) +
            (entries.Count > MaxLoggedRepairs ? "; ..." : string.Empty);
    }

    /// <summary>
    /// Walks one JSON object in place against its descriptor, recursing through RepairValue into
    /// nested messages, map values and repeated elements; paths are built as parent.field,
    /// parent.field[index] or parent.field[key].
    /// </summary>
    private static void RepairObject(
        JsonObject json,
        MessageDescriptor descriptor,
        string path,
        RepairLog repairs)
    {
        foreach (var field in descriptor.Fields.InDeclarationOrder())
        {
            // The first commit's descriptors keep some older field names (hagiImageUrl, hagipower)
            // where the C# and the DTOs name the field anew (CalreroImageUrl, Quavazo): the value
            // moves to the name of the side it goes to.
            var (from, to) = (DtoName(field), field.JsonName);
            // Going to a DTO, the descriptor's JSON name is moved to the DTO name instead.
            if (repairs.ToDto)
            {
                (from, to) = (to, from);
            }
            if (from != to && json.TryGetPropertyValue(from, out var moved))
            {
                json.Remove(from);
                json[to] = moved;
            }

            // Match whichever of the proto field name and the JSON name is present.
            var jsonName = json.ContainsKey(field.Name) ? field.Name : to;
            if (!json.TryGetPropertyValue(jsonName, out var child) || child is null)
            {
                continue;
            }

            // Paths use proto field names, for example order.items[2] under a root field order.
            var fieldPath = path.Length == 0 ? field.Name : path + "." + field.Name;
            if (field.IsMap)
            {
                // Null map values cannot be parsed: drop and record them, then
                // repair message values.
                if (child is JsonObject map)
                {
                    // The keys are copied to a list first, because removing entries while
                    // enumerating the map itself would fail.
                    foreach (var key in map
                                 .Where(entry => entry.Value is null)
                                 .Select(entry => entry.Key)
                                 .ToList())
                    {
                        map.Remove(key);
                        repairs.NullMapEntries.Add($"{fieldPath}[{key}]");
                    }

                    // A map entry's value is field number 2 (the key is 1), so only maps with
                    // message values need further repair.
                    var value = field.MessageType.FindFieldByNumber(2);
                    if (value.FieldType != FieldType.Message)
                    {
                        continue;
                    }

                    // Iterates a snapshot of the map, because values may be replaced during the
                    // loop.
                    foreach (var entry in map.ToList())
                    {
                        var repaired = RepairValue(
                            entry.Value,
                            value.MessageType,
                            fieldPath + "[" + entry.Key + "]",
                            repairs);
                        if (!ReferenceEquals(repaired, entry.Value))
                        {
                            map[entry.Key] = repaired;
                        }
                    }
                    continue;
                }
            }

            if (field.IsRepeated && child is JsonArray array &&
                field.FieldType == FieldType.Message)
            {
                // Each message element of a repeated field is repaired in turn.
                for (var index = 0; index < array.Count; index++)
                {
                    var repaired = RepairValue(
                        array[index],
                        field.MessageType,
                        $"{fieldPath}[{index}]",
                        repairs);
                    if (!ReferenceEquals(repaired, array[index]))
                    {
                        array[index] = repaired;
                    }
                }
                continue;
            }

            if (!field.IsRepeated && field.FieldType == FieldType.Message)
            {
                var repaired = RepairValue(child, field.MessageType, fieldPath, repairs);
                if (!ReferenceEquals(repaired, child))
                {
                    // Only a new node, currently a timestamp given a Z suffix, is written back;
                    // objects repaired in place keep the same reference.
                    json[jsonName] = repaired;
                }
            }
        }
    }

    private static JsonNode RepairValue(
        JsonNode node,
        MessageDescriptor type,
        string path,
        RepairLog repairs)
    {
        // Timestamp is matched by full name because it arrives as a plain JSON string, not an
        // object.
        if (type.FullName == Timestamp.Descriptor.FullName)
        {
            // A protobuf JSON timestamp needs an offset; one without is read as
            // UTC and recorded.
            if (node is JsonValue timestamp &&
                timestamp.TryGetValue<string>(out var text) &&
                !HasOffset(text))
            {
                repairs.Anomalies.Add(
                    $"{path}: timestamp '{text}' has no offset, read as UTC");
                // A value that lacks an offset has "Z" appended, so it ends in Z and is read as
                // UTC.
                return JsonValue.Create(text + "Z")!;
            }
        }
        else if (!type.FullName.StartsWith("google.protobuf.", StringComparison.Ordinal) &&
            node is JsonObject message)
        {
            // Nested messages other than well-known types are repaired recursively.
            RepairObject(message, type, path, repairs);
        }

        return node;
    }

    // An offset is either a trailing 'Z' or a trailing "+hh:mm" / "-hh:mm".
    private static bool HasOffset(string timestamp)
    {
        // In a value ending +02:00, the sixth character from the end is '+' and the third from the
        // end is ':'; strings of six characters or fewer only pass with a trailing Z.
        return timestamp.EndsWith('Z') ||
            (timestamp.Length > 6 &&
                (timestamp[^6] == '+' || timestamp[^6] == '-') &&
                timestamp[^3] == ':');
    }

    public TMessage ToMessageFromJson<TMessage>(string json)
        where TMessage : IMessage<TMessage>, new()
    {
        // The JSON is parsed directly, with no repair step and unknown fields ignored.
        return Parser.Parse<TMessage>(json);
    }

    public TDto ToDto<TDto>(IMessage message)
    {
        // The JSON is built from the message, so the root is always an object; the repair walk
        // runs with DTO-direction renames.
        var json = JsonNode.Parse(Formatter.Format(message));
        if (json is JsonObject root)
        {
            RepairObject(root, message.Descriptor, string.Empty, new RepairLog { ToDto = true });
        }
        try
        {
            // A null deserialization result, such as from JSON null, is turned into the same
            // invalid-request error as a malformed value.
            return json.Deserialize<TDto>(_readOptions)
                ?? throw new JsonException($"The request message could not be read as {typeof(TDto).Name}.");
        }
        catch (JsonException exception)
        {
            // The client sees the JSON path that failed, or the DTO type name when no path is
            // known, under InvalidRequestCode.
            throw new Volo.Abp.BusinessException(
                InvalidRequestCode,
                $"The request is not valid: {exception.Path ?? typeof(TDto).Name}.",
                logLevel: LogLevel.Warning);
        }
    }

    public TDto ToDtoRejectingUnknownFields<TDto>(IMessage message)
    {
        // Protobuf JSON does not carry unknown fields, so this re-parsed copy lacks any the
        // original held, and its encoded size comes out smaller.
        var proto = Parser.Parse(Formatter.Format(message), message.Descriptor);
        if (proto.CalculateSize() != message.CalculateSize())
        {
            throw new Volo.Abp.BusinessException(
                UnknownFieldsCode,
                "The request contains fields this server does not support.",
                logLevel: LogLevel.Warning);
        }

        return ToDto<TDto>(message);
    }

    public const string UnknownFieldsCode = "PCode.Grpc.UnknownFields";
    public const string InvalidRequestCode = "PCode.Grpc.InvalidRequest";
}
