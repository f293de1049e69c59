using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Reads an ACP union type by its discriminator property wherever it stands in the object, and
/// falls back to the base type for discriminators this client does not know, so a newer agent's
/// extra variants do not break the connection. Writes the runtime type's own properties.
/// </summary>
public abstract class AcpDiscriminatedJsonConverter<TBase> : JsonConverter<TBase>
    where TBase : class
{
    protected abstract string DiscriminatorPropertyName { get; }

    protected abstract Type? ResolveType(string? discriminator);

    /// <summary>
    /// The base record for a discriminator this client does not model (built directly, since
    /// deserializing the base type would come back to this converter).
    /// </summary>
    protected abstract TBase CreateUnknown(string? discriminator);

    public override TBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        string? discriminator = null;
        if (root.ValueKind == JsonValueKind.Object &&
            root.TryGetProperty(DiscriminatorPropertyName, out var discriminatorElement) &&
            discriminatorElement.ValueKind == JsonValueKind.String)
        {
            discriminator = discriminatorElement.GetString();
        }

        var targetType = ResolveType(discriminator);
        return targetType is null ? CreateUnknown(discriminator) : (TBase?)root.Deserialize(targetType, options);
    }

    public override void Write(Utf8JsonWriter writer, TBase value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
