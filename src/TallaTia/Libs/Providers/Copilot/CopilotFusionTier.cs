using System.Text.Json;
using System.Text.Json.Serialization;

namespace TallaTia.Libs.Providers.Copilot;

/// <summary>
/// Fusion tier a Copilot request asks for; written on the wire as "standard", "high" or "max".
/// </summary>
[JsonConverter(typeof(CopilotFusionTierJsonConverter))]
public enum CopilotFusionTier
{
    Standard,
    High,
    Max,
}

/// <summary>
/// Reads and writes <see cref="CopilotFusionTier"/> in its lower-case wire form.
/// </summary>
public sealed class CopilotFusionTierJsonConverter : JsonConverter<CopilotFusionTier>
{
    public static bool TryParseWireValue(string? value, out CopilotFusionTier tier)
    {
        switch (value?.Trim().ToLowerInvariant())
        {
            case "standard":
                tier = CopilotFusionTier.Standard;
                return true;
            case "high":
                tier = CopilotFusionTier.High;
                return true;
            case "max":
                tier = CopilotFusionTier.Max;
                return true;
            default:
                tier = default;
                return false;
        }
    }

    public static string ToWireValue(CopilotFusionTier tier) => tier switch
    {
        CopilotFusionTier.Standard => "standard",
        CopilotFusionTier.High => "high",
        CopilotFusionTier.Max => "max",
        _ => throw new ArgumentOutOfRangeException(nameof(tier), tier, "Fusion tier must be a defined value."),
    };

    public override CopilotFusionTier Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        return TryParseWireValue(value, out var tier)
            ? tier
            : throw new JsonException($"'{value}' is not a Copilot Fusion tier (standard, high or max).");
    }

    public override void Write(Utf8JsonWriter writer, CopilotFusionTier value, JsonSerializerOptions options)
        => writer.WriteStringValue(ToWireValue(value));
}
