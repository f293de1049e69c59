/*
 * Validates, stores and queries a small string-to-string map kept under the "userMetadata"
 * property of a session's JSON metadata document. Callers check input with Validate, then either
 * Write replaces the whole map or AddEntries merges into it without letting stored values change.
 * Read pulls the string entries back out, and Matches, IsSagaWorker and ReadMasterSagaId all build
 * on it. PreserveStored puts the stored map back over whatever an incoming document carries. All
 * parsing goes through TryParseObject, so malformed or non-object JSON acts like absent metadata
 * instead of throwing.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CalsaBex.Models;

public static class SessionUserMetadata
{
    public const int MaxEntries = 16;

    public const int MaxKeyLength = 64;

    public const int MaxValueLength = 512;

    public const string ValidationErrorCode = "PCode.Session.InvalidUserMetadata";

    /// <summary>
    /// One leading letter plus {0,63} more caps keys at 64 characters, matching MaxKeyLength; \z
    /// rather than $ keeps a key with a trailing newline from matching.
    /// </summary>
    private static readonly Regex KeyPattern = new(
        @"^[a-z][a-z0-9._-]{0,63}\z",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private const string KeyRule =
        "use 1-64 characters, starting with a lowercase letter, then lowercase letters, digits, '.', '_' or '-'";

    private const string SagaIdKey = "saga.id";
    private const string SagaRoleKey = "saga.role";
    private const string SagaWorkerRole = "worker";
    private const string SagaMasterRole = "master";

    /// <summary>
    /// Returns the first problem found as a message, or null when acceptable; a null or empty map
    /// counts as valid, and later entries are not checked once one fails.
    /// </summary>
    public static string? Validate(IReadOnlyDictionary<string, string>? metadata)
    {
        if (metadata is null || metadata.Count == 0)
        {
            return null;
        }

        if (metadata.Count > MaxEntries)
        {
            return $"Metadata must contain at most {MaxEntries} entries; received {metadata.Count}.";
        }

        foreach (var (key, value) in metadata)
        {
            if (key is null || !KeyPattern.IsMatch(key))
            {
                return $"Metadata key '{key}' is invalid: {KeyRule}.";
            }

            if (string.IsNullOrEmpty(value))
            {
                return $"Metadata value for key '{key}' is empty: use 1-{MaxValueLength} characters.";
            }

            if (value.Length > MaxValueLength)
            {
                return
                    $"Metadata value for key '{key}' is too long: {value.Length} characters; use at most {MaxValueLength} characters.";
            }

            var controlCharacter = FindControlCharacter(value);
            if (controlCharacter is not null)
            {
                // The code point is printed as four hex digits, so a tab is reported as U+0009.
                return
                    $"Metadata value for key '{key}' contains a control character (U+{(int)controlCharacter.Value:X4}); use printable text only.";
            }
        }

        return null;
    }

    /// <summary>
    /// A null or empty map leaves the document untouched rather than clearing the property.
    /// Otherwise other top-level properties are kept and userMetadata is replaced wholesale; for
    /// example {"a":1} with x=y becomes {"a":1,"userMetadata":{"x":"y"}}. Unparseable input is
    /// dropped and a fresh object is started.
    /// </summary>
    public static string? Write(string? metadataJson, IReadOnlyDictionary<string, string>? metadata)
    {
        if (metadata is null || metadata.Count == 0)
        {
            return metadataJson;
        }

        var object_ = TryParseObject(metadataJson) ?? [];
        var entries = new JsonObject();
        foreach (var (key, value) in metadata)
        {
            entries[key] = value;
        }

        object_["userMetadata"] = entries;
        return object_.ToJsonString();
    }

    /// <summary>
    /// Non-string values such as numbers, objects or nulls are skipped silently, and null is
    /// returned instead of an empty map, so callers treat "nothing usable" and "absent" alike.
    /// </summary>
    public static IReadOnlyDictionary<string, string>? Read(string? metadataJson)
    {
        if (TryParseObject(metadataJson)?["userMetadata"] is not JsonObject entries)
        {
            return null;
        }

        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, node) in entries)
        {
            if (node is JsonValue value && value.TryGetValue<string>(out var text))
            {
                result[key] = text;
            }
        }

        return result.Count == 0 ? null : result;
    }

    public static bool IsSagaWorker(string? metadataJson)
    {
        // The substring test only skips parsing documents that cannot hold the role key; the
        // parsed map still decides. The role must equal "worker" exactly and saga.id must be
        // non-blank.
        if (metadataJson is null || !metadataJson.Contains(SagaRoleKey, StringComparison.Ordinal))
        {
            return false;
        }

        return Read(metadataJson) is { } metadata &&
               metadata.TryGetValue(SagaRoleKey, out var role) &&
               string.Equals(role, SagaWorkerRole, StringComparison.Ordinal) &&
               metadata.TryGetValue(SagaIdKey, out var sagaId) &&
               !string.IsNullOrWhiteSpace(sagaId);
    }

    /// <summary>
    /// Same shortcut and checks as IsSagaWorker, but for the "master" role, returning the saga id
    /// itself.
    /// </summary>
    public static string? ReadMasterSagaId(string? metadataJson)
    {
        if (metadataJson is null || !metadataJson.Contains(SagaRoleKey, StringComparison.Ordinal))
        {
            return null;
        }

        if (Read(metadataJson) is not { } metadata ||
            !metadata.TryGetValue(SagaRoleKey, out var role) ||
            !string.Equals(role, SagaMasterRole, StringComparison.Ordinal) ||
            !metadata.TryGetValue(SagaIdKey, out var sagaId) ||
            string.IsNullOrWhiteSpace(sagaId))
        {
            return null;
        }

        return sagaId;
    }

    /// <summary>
    /// Every filter pair must be present with an exactly equal, case-sensitive value; an empty
    /// filter matches any document, even one with no metadata.
    /// </summary>
    public static bool Matches(string? metadataJson, IReadOnlyDictionary<string, string>? filter)
    {
        if (filter is null || filter.Count == 0)
        {
            return true;
        }

        if (Read(metadataJson) is not { } metadata)
        {
            return false;
        }

        foreach (var (key, value) in filter)
        {
            if (!metadata.TryGetValue(key, out var actual) ||
                !string.Equals(actual, value, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }

    public static (string? MetadataJson, bool Changed, string? Error) AddEntries(
        string? metadataJson,
        IReadOnlyDictionary<string, string>? additions)
    {
        if (additions is null || additions.Count == 0)
        {
            return (metadataJson, false, "Metadata to add must contain at least one entry.");
        }

        if (Validate(additions) is { } validationError)
        {
            return (metadataJson, false, validationError);
        }

        // A stored entry is immutable: re-adding an identical pair is an idempotent no-op, but a
        // different value for a key that is already set is rejected rather than overwriting it.
        var merged = new Dictionary<string, string>(StringComparer.Ordinal);
        // Stored entries are copied first so additions can be compared against them and counted
        // together.
        foreach (var (key, value) in Read(metadataJson) ?? new Dictionary<string, string>(StringComparer.Ordinal))
        {
            merged[key] = value;
        }

        var changed = false;
        foreach (var (key, value) in additions)
        {
            if (merged.TryGetValue(key, out var existing))
            {
                if (string.Equals(existing, value, StringComparison.Ordinal))
                {
                    continue;
                }

                return (metadataJson, false,
                    $"Metadata key '{key}' is already set to another value; a stored entry cannot be changed.");
            }

            merged[key] = value;
            changed = true;
        }

        // Counted after merging: 15 stored plus 2 new keys gives 17 and is rejected, while
        // re-adding identical pairs never raises the count.
        if (merged.Count > MaxEntries)
        {
            return (metadataJson, false,
                $"Metadata must contain at most {MaxEntries} entries; adding these would make {merged.Count}.");
        }

        // Write gets the full merged map; when every addition was already present, the original
        // string is returned unchanged.
        return changed ? (Write(metadataJson, merged), true, null) : (metadataJson, false, null);
    }

    /// <summary>
    /// The stored userMetadata always wins. If it equals the incoming one by value, the incoming
    /// string is returned as is; otherwise the stored copy is written in, or the property is
    /// removed when the stored document has none. An object left with no properties becomes null.
    /// </summary>
    public static string? PreserveStored(string? incoming, string? stored)
    {
        // Cloned because a JsonNode can have only one parent, and attaching the stored node to the
        // incoming object would otherwise fail.
        var storedMetadata = TryParseObject(stored)?["userMetadata"]?.DeepClone();
        var incomingObject = TryParseObject(incoming);
        if (JsonNode.DeepEquals(incomingObject?["userMetadata"], storedMetadata))
        {
            return incoming;
        }

        var object_ = incomingObject ?? [];
        if (storedMetadata is null)
        {
            object_.Remove("userMetadata");
        }
        else
        {
            object_["userMetadata"] = storedMetadata;
        }

        return object_.Count == 0 ? null : object_.ToJsonString();
    }

    // Non-throwing by design: malformed or non-object input yields null.
    private static JsonObject? TryParseObject(string? metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return null;
        }

        try
        {
            // A valid JSON array or scalar parses but fails the cast, so it also yields null.
            return JsonNode.Parse(metadataJson) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static char? FindControlCharacter(string value)
    {
        foreach (var character in value)
        {
            // Covers U+0000 to U+001F plus DEL (U+007F); code points above DEL are not checked.
            if (character is <= (char)0x1F or (char)0x7F)
            {
                return character;
            }
        }

        return null;
    }
}
