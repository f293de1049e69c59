/*
 * Decides whether a JSON metadata string carries a mono-spec flag set to true. IsMonoSpecs parses
 * the text, requires the root to be an object, and scans its properties for either key name,
 * ignoring case. ReadBooleanFlag turns each matching value into true, false or null, and the first
 * non-null answer wins. Empty, malformed or non-object input, or no readable flag, gives false.
 */
using System.Text.Json;

namespace CalsaBex.Orleans;

public static class AchievementEventMetadata
{
    /// <summary>
    /// Both spellings are accepted because the match is against either entry, so "IsMonoSpec" and
    /// "ISMONOSPECS" both count.
    /// </summary>
    private static readonly string[] MonoSpecFlagKeys = ["isMonoSpecs", "isMonoSpec"];

    public static bool IsMonoSpecs(string metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(metadataJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (!MonoSpecFlagKeys.Any(key => string.Equals(key, property.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // A matching key whose value cannot be read, such as 1 or "yes", is skipped, so a
                // later property with the same key can still decide the result.
                var parsed = ReadBooleanFlag(property.Value);
                if (parsed.HasValue)
                {
                    return parsed.Value;
                }
            }
        }
        catch (JsonException)
        {
            // Malformed JSON counts as "not flagged" rather than letting the exception reach the
            // caller.
            return false;
        }

        return false;
    }

    private static bool? ReadBooleanFlag(JsonElement value)
    {
        // Accepts JSON true/false, and strings equal to "true" or "false" once surrounding
        // whitespace is trimmed and case is ignored (" TRUE " reads as true). Every other kind,
        // including numbers and null, gives null.
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String when string.Equals(value.GetString()?.Trim(), "true", StringComparison.OrdinalIgnoreCase) => true,
            JsonValueKind.String when string.Equals(value.GetString()?.Trim(), "false", StringComparison.OrdinalIgnoreCase) => false,
            _ => null
        };
    }
}
