/*
 * Builds the wire envelopes for tool calls from tool_use and tool_result content blocks and the
 * metadata dictionaries attached to them. A caller can first run IndexToolUses over a message's
 * blocks and then pass the matching ToolUseIdentity to ProjectToolResult, which fills in kind,
 * name, server and input when the result block's metadata lacks them. On the result side, the
 * block's Result string is checked for a JSON object holding a ToolUseResult payload; when found,
 * that payload is sorted by JSON kind into text, structured fields and images, and otherwise the
 * text is kept as-is and a structured summary is read from metadata. Metadata values may be
 * JsonElement or plain objects, and the Read helpers turn them into text, numbers, booleans or UTC
 * times, giving null when a value is missing or cannot be parsed. The class holds no mutable
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TallaTia.Libs.Core.Tools;
using CalsaBex.Models;
using ToolCallEnvelope = CalsaBex.Models.ToolCallEnvelope;
using ToolCallInput = CalsaBex.Models.ToolCallInput;
using ToolCallInputFields = CalsaBex.Models.ToolCallInputFields;
using ToolCallResult = CalsaBex.Models.ToolCallResult;
using ToolCallStructuredResult = CalsaBex.Models.ToolCallStructuredResult;
using ToolCallError = CalsaBex.Models.ToolCallError;
using ToolCallGroup = CalsaBex.Models.ToolCallGroup;
using ToolCallTimestamps = CalsaBex.Models.ToolCallTimestamps;

namespace CalsaBex.DomainServices;

/// <summary>
/// Derives the wire envelope emitted on <c>agent_tool_call</c> from canonical
/// Message tool blocks.
/// </summary>
/// <remarks>
/// The canonical blocks remain the only storage form; this exists for
/// query-time projection and the legacy fallback, so one parse drives every
/// envelope field.
/// </remarks>
public static class ToolCallEnvelopeProjector
{
    /// <summary>
    /// Top-level key that marks a legacy payload inside a result string; its quoted form also
    /// drives the substring guard in ParseLegacyResult.
    /// </summary>
    private const string ToolUseResultKey = "ToolUseResult";
    /// <summary>
    /// Sibling key for images lifted out of the payload, used only when its value is a JSON array.
    /// </summary>
    private const string ToolResultImagesKey = "ToolResultImages";
    /// <summary>
    /// ResolveStatus accepts only these three exact lowercase values, and every status comparison
    /// in this class uses them.
    /// </summary>
    private const string StatusRunning = "running";
    private const string StatusCompleted = "completed";
    private const string StatusFailed = "failed";
    /// <summary>
    /// Truncate keeps this many characters and then appends "...", so a derived summary can be 203
    /// characters long.
    /// </summary>
    private const int SummaryMaxLength = 200;
    /// <summary>
    /// Used when no error message, recorded summary or result text is non-blank.
    /// </summary>
    private const string UnknownFailureMessage = "Tool call failed";

    /// <summary>
    /// Indexes tool_use blocks by tool id so tool_result blocks can inherit
    /// canonical identity when the result-side block carries none.
    /// </summary>
    public static IReadOnlyDictionary<string, ToolUseIdentity> IndexToolUses(
        IEnumerable<MessageContentBlock> blocks)
    {
        ArgumentNullException.ThrowIfNull(blocks);
        // Ordinal comparison, so ids that differ only in case get separate entries.
        var index = new Dictionary<string, ToolUseIdentity>(StringComparer.Ordinal);
        foreach (var block in blocks)
        {
            // Only tool_use blocks with a non-empty id are indexed, because an entry without an id
            // could never be looked up.
            if (block is not ToolUseContentBlock toolUse
                || string.IsNullOrEmpty(toolUse.ToolId))
            {
                continue;
            }

            // The indexer overwrites rather than adding, so when an id repeats, the later block
            // wins and nothing throws.
            index[toolUse.ToolId] = ResolveToolUseIdentity(toolUse, toolUse.Metadata);
        }

        return index;
    }

    /// <summary>
    /// Projects a tool_use block to its envelope; result fields stay at their
    /// pending/running defaults.
    /// </summary>
    public static ToolCallEnvelope ProjectToolUse(ToolUseContentBlock block)
    {
        ArgumentNullException.ThrowIfNull(block);
        var metadata = block.Metadata;
        var identity = ResolveToolUseIdentity(block, metadata);
        // A recognised lifecycleStatus in metadata wins; a missing or unknown value falls back to
        // running. For example, " Completed " gives "completed", while "done" gives "running".
        var status = ResolveStatus(ReadText(metadata, "lifecycleStatus"))
                     ?? StatusRunning;
        // No Result or Error is set here, so a tool_use envelope carries only identity, input,
        // group and timestamps.
        return new ToolCallEnvelope
        {
            Id = block.ToolId,
            RawName = identity.RawName,
            Kind = identity.Kind,
            Server = identity.Server,
            Input = BuildInput(identity.Parameters),
            Status = status,
            Group = BuildGroup(metadata),
            Timestamps = BuildTimestamps(metadata, status),
        };
    }

    /// <summary>
    /// Projects a tool_result block to its envelope, classifying the legacy
    /// payload fallback. <paramref name="toolUse"/> supplies identity when the
    /// result-side block carries no tool block of its own.
    /// </summary>
    public static ToolCallEnvelope ProjectToolResult(
        ToolResultContentBlock block,
        ToolUseIdentity? toolUse = null)
    {
        ArgumentNullException.ThrowIfNull(block);
        var metadata = block.Metadata;
        var storedKind = ReadText(metadata, "toolKind");
        // A stored toolKind is normalized first. When it is missing or comes out as "other", the
        // identity's kind is used, and "other" is the final fallback. For example, a stored
        // "other" with an identity kind of "mcp" gives "mcp".
        var normalizedKind = storedKind is null
            ? null
            : ToolKinds.Normalize(storedKind);
        var kind = normalizedKind is null || normalizedKind == "other"
            ? toolUse?.Kind ?? normalizedKind ?? "other"
            : normalizedKind;

        // This name only feeds the RawName fallback chain below and is not emitted on its own.
        var rawName = ReadText(metadata, "toolName") ?? toolUse?.Name;
        // The empty string is the last fallback, so RawName is never null.
        var normalizedRawName = ReadText(metadata, "toolRawName")
                                ?? toolUse?.RawName
                                ?? rawName
                                ?? string.Empty;
        // A server is kept only for mcp calls; any other kind gets null even when toolServer is
        // stored.
        var server = kind == "mcp"
            ? ReadText(metadata, "toolServer") ?? toolUse?.Server
            : null;
        // An explicit lifecycle status wins; otherwise IsError alone chooses between failed and
        // completed.
        var status = ResolveStatus(ReadText(metadata, "lifecycleStatus"))
                     ?? (block.IsError ? StatusFailed : StatusCompleted);
        // A running result has no Result, so BuildError, if it ran, would see null and fall back
        // to the other message sources.
        var result = status == StatusRunning ? null : BuildResult(block, metadata);
        return new ToolCallEnvelope
        {
            Id = block.ToolId,
            RawName = normalizedRawName,
            Kind = kind,
            Server = server,
            Input = toolUse is null ? null : BuildInput(toolUse.Parameters),
            Status = status,
            Result = result,
            Error = status == StatusFailed ? BuildError(block, metadata, result) : null,
            Group = BuildGroup(metadata),
            Timestamps = BuildTimestamps(metadata, status),
        };
    }

    private static ToolUseIdentity ResolveToolUseIdentity(
        ToolUseContentBlock block,
        Dictionary<string, object> metadata)
    {
        // Null parameters become "", which TryParse treats as blank, so the input's Fields end up
        // null.
        var parameters = block.Parameters ?? string.Empty;
        // An empty tool name becomes null so the fallback chains below skip over it.
        var blockToolName = string.IsNullOrEmpty(block.ToolName) ? null : block.ToolName;
        var normalizedRawName = ReadText(metadata, "toolRawName")
                                ?? blockToolName
                                ?? string.Empty;
        // The classifier's kind is used only when no toolKind is stored, but its server is still
        // the fallback for mcp calls.
        var resolution = ToolKindClassifier.Resolve(null, normalizedRawName, parameters);
        var storedKind = ReadText(metadata, "toolKind");
        var kind = storedKind is null
            ? resolution.Kind
            : ToolKinds.Normalize(storedKind);
        var server = kind == "mcp"
            ? ReadText(metadata, "toolServer") ?? resolution.Server
            : null;
        return new ToolUseIdentity(blockToolName, normalizedRawName, kind, server, parameters);
    }

    /// <summary>
    /// Raw keeps the exact parameter string; Fields is filled only when that string parses to a
    /// JSON object.
    /// </summary>
    private static ToolCallInput BuildInput(string? raw) => new()
    {
        Raw = raw,
        Fields = BuildInputFields(raw),
    };

    private static ToolCallInputFields? BuildInputFields(string? raw)
    {
        // The document is disposed when the method returns, so every element kept beyond it is
        // either read out as a string or cloned.
        using var document = TryParse(raw);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var root = document.RootElement;
        // Only the alias that was actually read is recorded here, so other aliases stay in Extra.
        // For example, {"path":"a","file_path":"b"} gives Path "a" with file_path in Extra.
        var consumed = new HashSet<string>(StringComparer.Ordinal);
        // The order of the aliases sets their precedence for each canonical field.
        var fields = new ToolCallInputFields
        {
            Path = TakeString(root, consumed, "path", "file_path", "filePath"),
            Command = TakeString(root, consumed, "command"),
            Pattern = TakeString(root, consumed, "pattern"),
            OldText = TakeString(root, consumed, "oldText", "old_string", "oldString", "old_text"),
            NewText = TakeString(root, consumed, "newText", "new_string", "newString", "new_text"),
            // Everything not owned by a canonical field survives verbatim,
            // so provider parameters are never dropped.
        };

        var extra = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        foreach (var property in root.EnumerateObject())
        {
            if (!consumed.Contains(property.Name))
            {
                // Clone is needed because these elements must outlive the disposed document.
                extra[property.Name] = property.Value.Clone();
            }
        }

        // An empty dictionary is reported as null rather than as an empty object.
        fields.Extra = extra.Count > 0 ? extra : null;
        return fields;
    }

    /// <summary>
    /// The first alias whose value is a JSON string wins; a non-string value such as "path": 5 is
    /// skipped and left for Extra.
    /// </summary>
    private static string? TakeString(
        JsonElement root,
        HashSet<string> consumed,
        params string[] keys)
    {
        foreach (var key in keys)
        {
            if (root.TryGetProperty(key, out var value)
                && value.ValueKind == JsonValueKind.String)
            {
                consumed.Add(key);
                return value.GetString();
            }
        }

        return null;
    }

    private static ToolCallResult BuildResult(
        ToolResultContentBlock block,
        Dictionary<string, object> metadata)
    {
        // A null Result is treated as empty, which skips the legacy parse and leaves Text null.
        var legacyRaw = block.Result ?? string.Empty;
        var result = new ToolCallResult();
        var legacy = ParseLegacyResult(legacyRaw);
        if (legacy is not null)
        {
            var payload = legacy.Payload;
            switch (payload.ValueKind)
            {
                case JsonValueKind.String:
                    result.Text = payload.GetString();
                    break;
                case JsonValueKind.Object:
                    // An object payload supplies both the structured fields and the readable text
                    // from the same element.
                    result.Structured = BuildStructured(payload);
                    result.Text = ReadReadableText(payload);
                    break;
                case JsonValueKind.Array:
                    // An array payload is treated as message content blocks, and only its text
                    // blocks are joined.
                    result.Text = ReadBlockText(payload);
                    break;
                case JsonValueKind.Undefined:
                case JsonValueKind.Null:
                    break;
                default:
                    // Non-standard payloads keep a raw-text rendering rather
                    // than disappearing from the result.
                    result.Text = payload.GetRawText();
                    break;
            }

            // Images are collected for every payload kind, including null, and the lifted array is
            // passed along with the payload.
            result.Images = CollectImages(payload, legacy.LiftedImages);
        }
        else
        {
            // Canonical content with no legacy payload attached: only the
            // mirrored metadata remains, with the text part recorded as-is.
            result.Text = legacyRaw.Length > 0 ? legacyRaw : null;
            result.Structured = ReadMetadataStructured(metadata);
        }

        // A missing or unparsable truncation flag counts as false.
        result.Truncated = ReadBool(metadata, "resultPayloadTruncated") ?? false;
        // The stored original length wins, then the text length, then 0. For example, Text "abc"
        // with no metadata gives 3.
        result.OriginalLength = ReadInt(metadata, "resultPayloadOriginalLength")
                                ?? result.Text?.Length
                                ?? 0;

        return result;
    }

    private static LegacyToolResult? ParseLegacyResult(string legacy)
    {
        // Cheap guard so plain text never goes through the parser at all.
        if (!legacy.Contains($"\"{ToolUseResultKey}\"", StringComparison.Ordinal))
        {
            return null;
        }

        // The substring guard can pass on plain text that merely mentions the quoted key. A parse
        // failure or a non-object root then returns null, so that text is treated as plain.
        using var document = TryParse(legacy);
        if (document is null || document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var root = document.RootElement;
        // The key must sit at the top level; a nested occurrence does not count.
        if (!root.TryGetProperty(ToolUseResultKey, out var payload))
        {
            return null;
        }

        JsonElement? liftedImages = null;
        if (root.TryGetProperty(ToolResultImagesKey, out var images)
            && images.ValueKind == JsonValueKind.Array)
        {
            liftedImages = images.Clone();
        }

        // Both elements are cloned so the record stays valid after the document is disposed.
        return new LegacyToolResult(payload.Clone(), liftedImages);
    }

    private static ToolCallStructuredResult BuildStructured(JsonElement payload)
    {
        var consumed = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        var structured = new ToolCallStructuredResult();
        foreach (var property in payload.EnumerateObject())
        {
            var name = property.Name;
            var value = property.Value;
            // Each recognised name is taken only when its value has the expected type. For
            // example, "exitCode":"1" is left in Extra and ExitCode stays null.
            if (name == "exitCode" && TryGetInt(value, out var exit))
            {
                structured.ExitCode = exit;
            }
            else if (name == "stdout" && value.ValueKind == JsonValueKind.String)
            {
                structured.Stdout = value.GetString();
            }
            else if (name == "stderr" && value.ValueKind == JsonValueKind.String)
            {
                structured.Stderr = value.GetString();
            }
            else
            {
                consumed[name] = value.Clone();
            }
        }

        // The aliases are consulted only when exitCode is absent altogether. An alias key that
        // matches still stays in Extra as well as filling ExitCode.
        if (structured.ExitCode is null && !consumed.ContainsKey("exitCode"))
        {
            if (FirstIntAlias(payload, ExitCodeKeys) is { } alias)
            {
                structured.ExitCode = alias;
            }
        }

        // Everything not recognized is kept verbatim; nothing is dropped.
        structured.Extra = consumed.Count > 0 ? consumed : null;
        return structured;
    }

    /// <summary>
    /// Keys are tried in list order, and the first one holding an Int32 number wins.
    /// </summary>
    private static int? FirstIntAlias(JsonElement payload, IEnumerable<string> keys)
    {
        foreach (var key in keys)
        {
            if (payload.TryGetProperty(key, out var value) && TryGetInt(value, out var number))
            {
                return number;
            }
        }

        return null;
    }

    /// <summary>Readable text for a lifted tool-result payload.</summary>
    private static string? ReadReadableText(JsonElement payload)
    {
        // The order of precedence is stdout, file.content, output, text, content, then stderr, and
        // empty strings are skipped at each step.
        if (NonEmptyString(payload, "stdout") is { } stdout)
        {
            return stdout;
        }

        if (payload.TryGetProperty("file", out var file)
            && file.ValueKind == JsonValueKind.Object
            && NonEmptyString(file, "content") is { } fileContent)
        {
            return fileContent;
        }

        if ((NonEmptyString(payload, "output")
            ?? NonEmptyString(payload, "text")
            ?? NonEmptyString(payload, "content")) is { } generic)
        {
            return generic;
        }

        return NonEmptyString(payload, "stderr");
    }

    /// <summary>
    /// Reassembles text from retained message-array content. Image blocks are
    /// collected separately and excluded here.
    /// </summary>
    private static string? ReadBlockText(JsonElement blocks)
    {
        // Only object elements whose type is "text" and whose text is non-empty count. For
        // example, two blocks "a" and "b" give "a\nb".
        var parts = new List<string>();
        foreach (var element in blocks.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object
                || StringProperty(element, "type") != "text")
            {
                continue;
            }

            if (NonEmptyString(element, "text") is { } text)
            {
                parts.Add(text);
            }
        }

        return parts.Count > 0 ? string.Join("\n", parts) : null;
    }

    /// <summary>
    /// Each image the reader returns becomes a data URI; for example, media type image/png gives
    /// "data:image/png;base64,…".
    /// </summary>
    private static List<string>? CollectImages(JsonElement payload, JsonElement? lifted)
    {
        var images = ToolResultImageReader.Collect(payload, lifted);
        if (images is null)
        {
            return null;
        }

        return images
            .Select(image => $"data:{image.MediaType};base64,{image.Base64Data}")
            .ToList();
    }

    /// <summary>
    /// Structured summary mirrored into attributes before the payload-size cap
    /// truncates the persisted content.
    /// </summary>
    private static ToolCallStructuredResult? ReadMetadataStructured(
        Dictionary<string, object> metadata)
    {
        // ReadText returns the raw JSON for a JsonElement that is not a string, so the metadata
        // may hold either a JSON string or an object element.
        var raw = ReadText(metadata, "resultStructured");
        if (string.IsNullOrEmpty(raw))
        {
            return null;
        }

        using var document = TryParse(raw);
        return document is not null && document.RootElement.ValueKind == JsonValueKind.Object
            ? BuildStructured(document.RootElement)
            : null;
    }

    /// <summary>
    /// The message comes from ErrorMessage, then the recorded summary, then the result text,
    /// skipping any that are whitespace-only. The summary prefers the recorded one and otherwise
    /// shortens the message; for example, a 250-character message gives 200 characters plus "...".
    /// </summary>
    private static ToolCallError BuildError(
        ToolResultContentBlock block,
        Dictionary<string, object> metadata,
        ToolCallResult? result)
    {
        var recorded = ReadText(metadata, "errorSummary");
        var message = FirstNonEmpty(block.ErrorMessage, recorded, result?.Text)
            ?? UnknownFailureMessage;
        return new ToolCallError
        {
            Message = message,
            Summary = FirstNonEmpty(recorded, Truncate(message)) ?? UnknownFailureMessage,
        };
    }

    /// <summary>
    /// A group exists only when toolGroupId is non-empty, and a missing or unparsable index becomes
    /// 0.
    /// </summary>
    private static ToolCallGroup? BuildGroup(Dictionary<string, object> metadata)
    {
        var id = ReadText(metadata, "toolGroupId");
        return string.IsNullOrEmpty(id)
            ? null
            : new ToolCallGroup { Id = id, Index = ReadInt(metadata, "toolGroupItemIndex") ?? 0 };
    }

    /// <summary>
    /// A single eventTimestamp fills Start for a running call and End otherwise, so each envelope
    /// has at most one of the two.
    /// </summary>
    private static ToolCallTimestamps BuildTimestamps(
        Dictionary<string, object> metadata,
        string status)
    {
        var eventTime = ReadTimestamp(metadata, "eventTimestamp");
        return status == StatusRunning
            ? new ToolCallTimestamps { Start = eventTime }
            : new ToolCallTimestamps { End = eventTime };
    }

    private static string? ResolveStatus(string? value)
    {
        // The value is trimmed and lower-cased before matching; anything unrecognised returns null
        // so the caller's default applies.
        var normalized = value?.Trim().ToLowerInvariant();
        return normalized is StatusRunning or StatusCompleted or StatusFailed
            ? normalized
            : null;
    }

    /// <summary>
    /// Parsing uses the invariant culture, treats a time without an offset as UTC, and returns the
    /// result in UTC; a missing or unparsable value gives null.
    /// </summary>
    private static DateTime? ReadTimestamp(Dictionary<string, object> metadata, string key)
    {
        var raw = ReadText(metadata, key);
        return raw is not null
               && DateTime.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
                   System.Globalization.DateTimeStyles.AdjustToUniversal
                   | System.Globalization.DateTimeStyles.AssumeUniversal,
                   out var value)
            ? value
            : null;
    }

    /// <summary>
    /// A string stored as empty comes back as "" rather than null, which stops the ?? chains that
    /// call this. Other JSON kinds use ToString; for example, the number 5 gives "5".
    /// </summary>
    private static string? ReadText(Dictionary<string, object> metadata, string key)
    {
        if (!metadata.TryGetValue(key, out var value) || value is null)
        {
            return null;
        }

        return value switch
        {
            JsonElement json => json.ValueKind == JsonValueKind.String
                ? json.GetString()
                : json.ToString(),
            _ => value.ToString(),
        };
    }

    /// <summary>
    /// A JsonElement must be an Int32 number, so a JSON string "12" gives null, while a plain
    /// string "12" is parsed to 12 with the invariant culture.
    /// </summary>
    private static int? ReadInt(Dictionary<string, object> metadata, string key)
    {
        if (!metadata.TryGetValue(key, out var value) || value is null)
        {
            return null;
        }

        if (value is JsonElement json)
        {
            return TryGetInt(json, out var number) ? number : null;
        }

        return int.TryParse(value.ToString(),
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// A JsonElement is accepted as true/false or as a string that bool.TryParse accepts; any other
    /// object is parsed from its ToString text.
    /// </summary>
    private static bool? ReadBool(Dictionary<string, object> metadata, string key)
    {
        if (!metadata.TryGetValue(key, out var value) || value is null)
        {
            return null;
        }

        if (value is JsonElement json)
        {
            return json.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String when bool.TryParse(json.GetString(), out var parsed) => parsed,
                _ => null,
            };
        }

        return bool.TryParse(value.ToString(), out var result) ? result : null;
    }

    /// <summary>
    /// The value must be a JSON number that fits an Int32 exactly; 3.5 or 3e10 fail and leave
    /// number at 0.
    /// </summary>
    private static bool TryGetInt(JsonElement value, out int number)
    {
        number = 0;
        return value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out number);
    }

    /// <summary>
    /// The object check comes first because TryGetProperty throws on an element that is not an
    /// object.
    /// </summary>
    private static string? StringProperty(JsonElement element, string key)
        => element.ValueKind == JsonValueKind.Object
           && element.TryGetProperty(key, out var value)
           && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    private static string? NonEmptyString(JsonElement element, string key)
        => StringProperty(element, key) is { Length: > 0 } value ? value : null;

    /// <summary>
    /// Whitespace-only candidates count as empty, and null is returned when none remain.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] candidates)
        => candidates.FirstOrDefault(candidate => !string.IsNullOrWhiteSpace(candidate));

    private static string Truncate(string text)
        => text.Length > SummaryMaxLength
            ? text[..SummaryMaxLength] + "..."
            : text;

    /// <summary>
    /// Returns null for blank or malformed JSON; the caller owns the returned document and must
    /// dispose it.
    /// </summary>
    private static JsonDocument? TryParse(string? json)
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

    /// <summary>
    /// The order of these keys is their precedence in FirstIntAlias.
    /// </summary>
    private static readonly string[] ExitCodeKeys =
    {
        "exit_code", "exitCode", "exit", "status_code", "statusCode",
    };

    /// <summary>
    /// Holds cloned elements so the legacy payload outlives the parsed document.
    /// </summary>
    private sealed record LegacyToolResult(JsonElement Payload, JsonElement? LiftedImages);
}
