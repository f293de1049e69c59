using System.Text.Json;

namespace CalsaBex.DomainServices;

/// <summary>
/// One raster image carried inline somewhere in a tool-result payload, base64-encoded exactly as the tool returned it.
/// </summary>
internal sealed record ToolResultInlineImage(string MediaType, string Base64Data);

/// <summary>
/// Pulls the raster images a tool embedded inline in its result out of one transcript envelope.
/// </summary>
/// <remarks>
/// <para>
/// Claude Code is the provider that returns inline image bytes, and it returns them in these shapes:
/// </para>
/// <list type="bullet">
/// <item>
/// <description>
/// The envelope is a <c>{ ToolUseResult, ToolResultImages }</c> wrapper. <c>ToolResultImages</c> is a
/// <c>[{ "mediaType": ..., "data": ... }]</c> array; <c>ToolUseResult</c> holds the tool's own payload.
/// </description>
/// </item>
/// <item>
/// <description>
/// The <c>Read</c> tool returns <c>{ "type": "image", "file": { "type": "image/png", "base64": ... } }</c>.
/// </description>
/// </item>
/// <item>
/// <description>
/// Image blocks carry the bytes as <c>{ "type": "image", "source": { "type": "base64", "media_type": ..., "data": ... } }</c>,
/// or as <c>{ "type": "image", "mimeType": ..., "data": ... }</c>.
/// </description>
/// </item>
/// </list>
/// </remarks>
internal static class ToolResultImageReader
{
    private const string ToolUseResultKey = "ToolUseResult";
    private const string ToolResultImagesKey = "ToolResultImages";

    // The raster media types read from a payload. SVG is excluded on purpose: it is text and scripts when rendered inline.
    private static readonly HashSet<string> RasterMediaTypes = new(StringComparer.Ordinal)
    {
        "image/png",
        "image/jpeg",
        "image/jpg",
        "image/gif",
        "image/webp",
        "image/avif",
        "image/bmp",
    };

    /// <summary>
    /// Cheap pre-filter so the common image-less envelope never pays for a JSON parse.
    /// </summary>
    public static bool MayCarryImages(string envelope)
    {
        // A match here only allows a parse; it may be a false positive, never a false negative for
        // the shapes read below.
        return envelope.Contains("\"ToolResultImages\"", StringComparison.Ordinal)
            || envelope.Contains("base64", StringComparison.Ordinal)
            || envelope.Contains("image/", StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads every inline raster image from one tool-result transcript envelope.
    /// </summary>
    public static IReadOnlyList<ToolResultInlineImage> ReadEnvelope(string envelope)
    {
        if (string.IsNullOrEmpty(envelope) || !MayCarryImages(envelope))
        {
            return Array.Empty<ToolResultInlineImage>();
        }

        using var document = TryParse(envelope);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return Array.Empty<ToolResultInlineImage>();
        }

        var root = document.RootElement;
        // Without the ToolUseResult wrapper key the envelope is treated as carrying no images,
        // even when a ToolResultImages array is present.
        if (!root.TryGetProperty(ToolUseResultKey, out var payload))
        {
            return Array.Empty<ToolResultInlineImage>();
        }

        JsonElement? lifted = null;
        if (root.TryGetProperty(ToolResultImagesKey, out var liftedElement)
            && liftedElement.ValueKind == JsonValueKind.Array)
        {
            lifted = liftedElement;
        }

        // Collect returns null when nothing was found, so an empty list is substituted for
        // callers.
        return Collect(payload, lifted) ?? new List<ToolResultInlineImage>();
    }

    /// <summary>
    /// Collects the inline raster images of one already-unwrapped tool payload: every block of a block-array payload,
    /// Read's <c>file</c> bytes, and the wrapper array when the caller kept it out of band.
    /// </summary>
    public static List<ToolResultInlineImage>? Collect(JsonElement payload, JsonElement? lifted)
    {
        var images = new List<ToolResultInlineImage>();
        // The same bytes can arrive twice (in the payload and in the wrapper array), so the first occurrence wins.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Read's { type: "image", file: { base64 } } shape lives at the payload root.
        if (payload.ValueKind == JsonValueKind.Object
            && payload.TryGetProperty("file", out var file)
            && file.ValueKind == JsonValueKind.Object)
        {
            AddImage(images, seen, StringProperty(file, "type"), StringProperty(file, "base64"));
        }

        // An MCP-style block array carries content blocks directly.
        if (payload.ValueKind == JsonValueKind.Array)
        {
            foreach (var block in payload.EnumerateArray())
            {
                AddBlockImage(images, seen, block);
            }
        }

        // The wrapper array is read last, so its copy of bytes already found in the payload is
        // dropped by the seen set.
        if (lifted is { ValueKind: JsonValueKind.Array } array)
        {
            foreach (var entry in array.EnumerateArray())
            {
                AddImage(images, seen, StringProperty(entry, "mediaType"), StringProperty(entry, "data"));
            }
        }

        return images.Count > 0 ? images : null;
    }

    // MCP image content is { type: "image", mimeType, data } with the bytes inline; Claude Code's own image blocks use
    // Anthropic's source wrapper { source: { type: "base64", media_type, data } }. Both are accepted.
    private static void AddBlockImage(List<ToolResultInlineImage> images, HashSet<string> seen, JsonElement block)
    {
        if (block.ValueKind != JsonValueKind.Object || StringProperty(block, "type") != "image")
        {
            return;
        }

        // A block with a source object is settled by that source alone; a non-base64 source yields
        // nothing and does not fall back to mimeType and data.
        if (block.TryGetProperty("source", out var source) && source.ValueKind == JsonValueKind.Object)
        {
            if (StringProperty(source, "type") == "base64")
            {
                AddImage(images, seen, StringProperty(source, "media_type"), StringProperty(source, "data"));
            }

            return;
        }

        AddImage(images, seen, StringProperty(block, "mimeType"), StringProperty(block, "data"));
    }

    private static void AddImage(List<ToolResultInlineImage> images, HashSet<string> seen, string? mediaType, string? data)
    {
        if (mediaType is null || data is null)
        {
            return;
        }

        // Media types are compared lowercased and trimmed, so "Image/PNG " is kept as "image/png".
        var normalizedMediaType = mediaType.Trim().ToLowerInvariant();
        if (!RasterMediaTypes.Contains(normalizedMediaType) || !IsBase64(data))
        {
            return;
        }

        // Deduplication is on the base64 text, so the same image encoded differently is kept
        // twice.
        if (!seen.Add(data))
        {
            return;
        }

        images.Add(new ToolResultInlineImage(normalizedMediaType, data));
    }

    /// <summary>
    /// True for a non-empty run of RFC 4648 base64 with optional trailing padding. The full decode happens later; this
    /// only keeps arbitrary text from being mistaken for bytes.
    /// </summary>
    private static bool IsBase64(string data)
    {
        var length = data.Length;
        // Strips at most two trailing '=' characters; a third is left and then fails the alphabet
        // check.
        for (var padding = 0; length > 0 && data[length - 1] == '=' && padding < 2; length--, padding++)
        {
        }

        // All-padding or empty data is rejected.
        if (length == 0)
        {
            return false;
        }

        for (var index = 0; index < length; index++)
        {
            var character = data[index];
            var isSymbol = character == '+' || character == '/';
            var isAlphaNumeric = character >= 'A' && character <= 'Z'
                || character >= 'a' && character <= 'z'
                || character >= '0' && character <= '9';
            if (!isAlphaNumeric && !isSymbol)
            {
                return false;
            }
        }

        return true;
    }

    private static string? StringProperty(JsonElement element, string key)
    {
        if (element.ValueKind != JsonValueKind.Object
            || !element.TryGetProperty(key, out var property)
            || property.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        return property.GetString();
    }

    private static JsonDocument? TryParse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
