/*
 * Turns a model reply into a scope suggestion in four steps: it cuts out the span from the first
 * brace to the last, parses it as JSON, indexes the candidates by normalized kind and trimmed id,
 * and then walks the "editable" array before the "reference" array. Property names are matched
 * without regard to case. Because both arrays share one set of seen keys, a candidate listed in
 * both keeps its place from the editable pass, and its reference entry counts as dropped.
 */
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;

namespace CalsaBex.Orleans;

/// <summary>
/// Reads the smart scope model reply: a JSON object (bare or in a code fence) with "editable" and
/// "reference" arrays of { kind, id, reason } and an optional "summary". Only items naming a
/// candidate the model was shown are kept; an editable pick of a read-only candidate becomes a
/// reference. Everything dropped is counted.
/// </summary>
internal static class ScopeSuggestionResponseParser
{
    /// <summary>
    /// Kinds are compared after trimming and lower-casing, so "Repository " matches "repository".
    /// </summary>
    private static readonly string[] KnownKinds = ["repository", "project"];

    /// <summary>
    /// The known kind, trimmed and lower-cased, or null for a blank or unknown kind.
    /// </summary>
    internal static string? NormalizeKind(string? kind)
    {
        var normalized = kind?.Trim().ToLowerInvariant();
        return normalized is not null && KnownKinds.Contains(normalized) ? normalized : null;
    }

    /// <summary>
    /// Returns false only when no brace-delimited span exists, the span is not valid JSON, or its
    /// root is not an object. A reply that parses but matches nothing still returns true, with
    /// Matched set to false.
    /// </summary>
    internal static bool TryParse(
        string? content,
        IReadOnlyList<ScopeCandidateDto> candidates,
        out ScopeSuggestionResultDto result)
    {
        // Assigned first so the out value is an empty result on every false return.
        result = new ScopeSuggestionResultDto();
        var json = ExtractJsonObject(content);
        if (json is null)
        {
            return false;
        }

        JsonElement root;
        try
        {
            using var document = JsonDocument.Parse(json);
            // Clone is needed because the document is disposed at the end of this block, and the
            // root element would otherwise refer to released memory.
            root = document.RootElement.Clone();
        }
        catch (JsonException)
        {
            return false;
        }

        if (root.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        // Candidates with an unknown kind or a blank id get no key, so the model can never select
        // them; TryAdd keeps the first candidate when two share a key.
        var byKey = new Dictionary<(string Kind, string Id), ScopeCandidateDto>();
        foreach (var candidate in candidates)
        {
            var kind = NormalizeKind(candidate.Kind);
            if (kind is not null && !string.IsNullOrWhiteSpace(candidate.Id))
            {
                byKey.TryAdd((kind, candidate.Id.Trim()), candidate);
            }
        }

        var editable = new List<ScopeSuggestionItemDto>();
        var reference = new List<ScopeSuggestionItemDto>();
        var seen = new HashSet<(string, string)>();
        var dropped = 0;

        foreach (var (propertyName, wantsEdit) in new[] { ("editable", true), ("reference", false) })
        {
            if (!TryGetProperty(root, propertyName, out var items) || items.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var item in items.EnumerateArray())
            {
                var kind = NormalizeKind(ReadString(item, "kind"));
                var id = ReadString(item, "id")?.Trim();
                // seen.Add is checked last, so only a valid item claims its key. For example, the
                // same repository id listed twice under "editable" keeps the first and raises
                // dropped to 1.
                if (kind is null || string.IsNullOrEmpty(id)
                    || !byKey.TryGetValue((kind, id), out var candidate)
                    || !seen.Add((kind, id)))
                {
                    dropped++;
                    continue;
                }

                // An item lands in editable only when it was requested there and the candidate has
                // CanEdit; a reference request for an editable candidate stays a reference.
                var suggestion = new ScopeSuggestionItemDto
                {
                    Kind = kind,
                    Id = candidate.Id.Trim(),
                    Reason = ReadString(item, "reason")?.Trim(),
                    OwnerProjectId = candidate.OwnerProjectId ?? string.Empty,
                    OwnerProjectName = candidate.OwnerProjectName ?? string.Empty
                };
                (wantsEdit && candidate.CanEdit ? editable : reference).Add(suggestion);
            }
        }

        result = new ScopeSuggestionResultDto
        {
            Editable = editable,
            Reference = reference,
            Summary = ReadString(root, "summary")?.Trim(),
            Matched = editable.Count + reference.Count > 0,
            DroppedCount = dropped
        };
        return true;
    }

    private static string? ExtractJsonObject(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return null;
        }

        // A fenced block such as ```json {...} ``` yields just the object, and nested braces
        // survive. Stray braces in surrounding prose widen the span and make the parse fail
        // instead.
        var start = content.IndexOf('{');
        var end = content.LastIndexOf('}');
        return start >= 0 && end > start ? content[start..(end + 1)] : null;
    }

    /// <summary>
    /// When the object has several names differing only in case, the first one in document order
    /// wins.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
    {
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// A non-object element, or a value that is not a string, reads as null; for example "id": 42
    /// makes the item dropped.
    /// </summary>
    private static string? ReadString(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && TryGetProperty(element, name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
