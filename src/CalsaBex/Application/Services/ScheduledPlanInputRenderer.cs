/*
 * Builds a text document for one scheduled run. The document has a YAML front matter block between
 * "---" fences, followed by one "## path" section for each string field taken out of the payload.
 * RenderSeries and RenderOccurrence each build a JsonObject front matter, either from the whole
 * plan or from one occurrence's override. Each parses a fresh copy of the payload, lets
 * ExtractTextFields move selected non-empty strings out of it, and records their paths under
 * textFields. Assemble then writes the YAML from SerializeYaml, which maps the JSON tree to
 * YamlDotNet nodes with explicit scalar styles, followed by the moved text, so each such field
 * appears once, as a section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CalsaBex.Models;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.RepresentationModel;

namespace CalsaBex.Application.Services;

/// <summary>
/// Renders the versioned text document that TallaTia executes for a concrete scheduled run.
/// </summary>
public static class ScheduledPlanInputRenderer
{
    /// <summary>The complete-series document scope marker.</summary>
    public const string SeriesScope = "series";

    /// <summary>The concrete-occurrence document scope marker.</summary>
    public const string OccurrenceScope = "occurrence";

    /// <summary>
    /// Opens and closes the front matter, and StripDocumentMarkers uses its length to cut the
    /// serializer's own leading marker.
    /// </summary>
    private const string FrontMatterFence = "---";
    private const string LineFeed = "\n";
    private const string PayloadKey = "payload";
    private const string TextFieldsKey = "textFields";
    private const string ChiefComplaintField = "chiefComplaint";
    private const string MessageField = "message";
    private const string PresetTaskInputField = "presetTaskInput";
    private const string InputsField = "inputs";
    private const string HaginputInputIdsField = "haginputInputIds";
    /// <summary>
    /// A string may stay unquoted only if it starts with a letter, uses just letters, digits,
    /// spaces and ". _ / ( ) -", and does not end in a space; "Daily report" matches, while "1st
    /// run" and "12:00" do not and are double quoted.
    /// </summary>
    private static readonly Regex PlainScalarPattern = new(
        "^\\p{L}(?:[\\p{L}\\p{N} ._/()\\-]*[\\p{L}\\p{N}._/()\\-])?$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Words a YAML reader may take as booleans or null; a string equal to one of them in any
    /// letter case, such as "Yes", is quoted so it stays a string.
    /// </summary>
    private static readonly HashSet<string> ReservedPlainScalars = new(
        StringComparer.OrdinalIgnoreCase)
    {
        "true",
        "false",
        "yes",
        "no",
        "on",
        "off",
        "y",
        "n",
        "null"
    };

    /// <summary>
    /// Renders the complete source plan metadata, its payload, and the extracted text fields.
    /// </summary>
    public static string RenderSeries(ScheduledPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // Uses the shared plan options so the lookups below find "name", "enabled", "schedule" and
        // the rest under the names this node carries; a missing key becomes a null entry in the
        // front matter.
        JsonObject? baseObject = JsonSerializer.SerializeToNode(
                plan,
                ScheduledPlanJson.Options)
            ?.AsObject()
            ?? throw new InvalidOperationException("A scheduled plan must serialize to a JSON object.");

        // A fresh parse lets extraction remove properties without touching plan.Payload; any
        // non-object payload gives a null payload entry and no text sections.
        JsonObject? payload = plan.Payload.ValueKind == JsonValueKind.Object
            ? JsonNode.Parse(plan.Payload.GetRawText())?.AsObject()
            : null;

        List<TextField> fields = ExtractTextFields(plan.Type, payload);
        JsonObject frontMatter = new()
        {
            ["schemaVersion"] = "1.0",
            ["planId"] = plan.Id,
            ["scope"] = SeriesScope,
            ["type"] = plan.Type,
            ["name"] = baseObject["name"]?.DeepClone(),
            ["enabled"] = baseObject["enabled"]?.DeepClone(),
            ["createdAt"] = baseObject["createdAt"]?.DeepClone(),
            ["updatedAt"] = baseObject["updatedAt"]?.DeepClone(),
            ["schedule"] = baseObject["schedule"]?.DeepClone()
        };

        // Unlike the keys above, agentPool is left out entirely when absent rather than written as
        // null.
        JsonNode? agentPool = baseObject["agentPool"];
        if (agentPool is not null)
        {
            frontMatter["agentPool"] = agentPool.DeepClone();
        }

        // textFields lists paths in the same order as the body sections, and the payload is
        // attached after extraction, so it no longer holds the moved strings.
        frontMatter[TextFieldsKey] = ToTextFieldPaths(fields);
        frontMatter[PayloadKey] = payload;
        return Assemble(frontMatter, fields);
    }

    /// <summary>
    /// Renders the explicit occurrence time, optional material metadata override, and effective payload.
    /// </summary>
    public static string RenderOccurrence(ScheduledPlan plan, PlanOccurrenceException exception)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(exception);

        // An occurrence without an override cannot be rendered and is rejected.
        PlanOccurrenceOverride occurrenceOverride = exception.Override
            ?? throw new ArgumentException("The occurrence has no override.", nameof(exception));

        // Only the override payload is used, with no fallback to plan.Payload, so an override
        // without an object payload renders payload: null and no sections.
        JsonObject? payload = occurrenceOverride.Payload is { ValueKind: JsonValueKind.Object } overridePayload
            ? JsonNode.Parse(overridePayload.GetRawText())?.AsObject()
            : null;

        List<TextField> fields = ExtractTextFields(plan.Type, payload);
        JsonObject frontMatter = new()
        {
            ["schemaVersion"] = "1.0",
            ["planId"] = plan.Id,
            ["scope"] = OccurrenceScope,
            ["originalAt"] = JsonSerializer.SerializeToNode(
                exception.OriginalAt,
                ScheduledPlanJson.Options),
            ["type"] = plan.Type
        };

        // runAt, name and agentPool appear only when the override sets them.
        if (occurrenceOverride.RunAt is { } runAt)
        {
            frontMatter["runAt"] = JsonSerializer.SerializeToNode(
                runAt,
                ScheduledPlanJson.Options);
        }

        if (occurrenceOverride.Name is not null)
        {
            frontMatter["name"] = occurrenceOverride.Name;
        }

        if (occurrenceOverride.AgentPool is not null)
        {
            frontMatter["agentPool"] = JsonSerializer.SerializeToNode(
                occurrenceOverride.AgentPool,
                ScheduledPlanJson.Options);
        }

        // updatedAt comes from the plan, since the override carries none.
        frontMatter["updatedAt"] = JsonSerializer.SerializeToNode(
            plan.UpdatedAt,
            ScheduledPlanJson.Options);
        frontMatter[TextFieldsKey] = ToTextFieldPaths(fields);
        frontMatter[PayloadKey] = payload;
        return Assemble(frontMatter, fields);
    }

    /// <summary>
    /// Only "proposal" and "hagitask" types, compared case-sensitively, yield fields; property
    /// names inside the payload are matched ignoring case.
    /// </summary>
    private static List<TextField> ExtractTextFields(string planType, JsonObject? payload)
    {
        List<TextField> fields = [];
        if (payload is null) return fields;

        if (string.Equals(planType, "proposal", StringComparison.Ordinal))
        {
            MoveTextField(payload, ChiefComplaintField, fields);
        }
        else if (string.Equals(planType, "hagitask", StringComparison.Ordinal))
        {
            MoveTextField(payload, MessageField, fields);
            // Keys are copied to a list first because MoveTextField removes properties while the
            // loop runs; the path keeps the payload's own casing, e.g. "presetTaskInput.topic",
            // and non-string members such as the inputs object stay put.
            if (FindProperty(payload, PresetTaskInputField) is
                { Key: var presetKey, Value: JsonObject presetTaskInput })
            {
                foreach (string key in presetTaskInput
                             .Select(property => property.Key)
                             .ToList())
                {
                    MoveTextField(presetTaskInput, key, fields, $"{presetKey}.{key}");
                }
            }

            // Runs after the preset loop, which left the inputs object in place because it is not
            // a string.
            MoveDeclaredInputs(payload, fields);
        }

        return fields;
    }

    private static void MoveDeclaredInputs(
        JsonObject payload,
        List<TextField> fields)
    {
        if (FindProperty(payload, HaginputInputIdsField) is not { } ids)
        {
            return;
        }

        // The id list is dropped from the payload whenever it exists, even when nothing below can
        // be moved.
        payload.Remove(ids.Key);
        if (ids.Value is not JsonArray selectedIds ||
            FindProperty(payload, PresetTaskInputField) is not
            { Value: JsonObject presetTaskInput } presetTaskInputProperty ||
            FindProperty(presetTaskInput, InputsField) is not
            { Value: JsonObject inputs } inputsProperty)
        {
            return;
        }

        // An id that is not a string, or whose input is missing, non-string or empty, is skipped
        // and its input stays; with ids ["a","b","a"] and inputs {a:"x", b:3}, only
        // "presetTaskInput.inputs.a" is added, and the repeated "a" is skipped because it was
        // already removed.
        foreach (JsonNode? selected in selectedIds)
        {
            if (selected is not JsonValue value ||
                value.GetValueKind() != JsonValueKind.String)
            {
                continue;
            }

            string id = value.GetValue<string>();
            if (!inputs.TryGetPropertyValue(id, out JsonNode? inputNode) ||
                inputNode is not JsonValue inputValue ||
                inputValue.GetValueKind() != JsonValueKind.String)
            {
                continue;
            }

            string text = inputValue.GetValue<string>();
            if (text.Length == 0) continue;
            fields.Add(new TextField(
                $"{presetTaskInputProperty.Key}.{inputsProperty.Key}.{id}",
                text));
            inputs.Remove(id);
        }
    }

    private static void MoveTextField(
        JsonObject owner,
        string key,
        List<TextField> fields,
        string? fieldPath = null)
    {
        // Only non-empty strings move; numbers, objects, nulls and "" stay in owner.
        if (FindProperty(owner, key) is not { Key: var propertyKey, Value: JsonValue value })
        {
            return;
        }

        if (value.GetValueKind() != JsonValueKind.String) return;

        string text = value.GetValue<string>();
        if (text.Length == 0) return;

        fields.Add(new TextField(fieldPath ?? propertyKey, text));
        owner.Remove(propertyKey);
    }

    /// <summary>
    /// Returns the first case-insensitive match together with its real key, so callers remove and
    /// name the property exactly as stored, or null when nothing matches.
    /// </summary>
    private static KeyValuePair<string, JsonNode?>? FindProperty(
        JsonObject owner,
        string key)
    {
        foreach (KeyValuePair<string, JsonNode?> property in owner)
        {
            if (string.Equals(property.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return property;
            }
        }

        return null;
    }

    private static JsonArray ToTextFieldPaths(IEnumerable<TextField> fields)
        => new([.. fields.Select(static field => (JsonNode)field.Path)]);

    /// <summary>
    /// Each section is a blank line, "## path", a blank line, the text with CRLF turned into LF,
    /// and a final newline; a lone CR is kept.
    /// </summary>
    private static string Assemble(JsonObject frontMatter, IReadOnlyList<TextField> fields)
    {
        StringBuilder builder = new();
        builder.Append(FrontMatterFence).Append(LineFeed);
        builder.Append(SerializeYaml(frontMatter));
        builder.Append(FrontMatterFence).Append(LineFeed);

        foreach (TextField field in fields)
        {
            builder.Append(LineFeed)
                .Append("## ").Append(field.Path).Append(LineFeed)
                .Append(LineFeed)
                .Append(field.Text.Replace("\r\n", LineFeed, StringComparison.Ordinal))
                .Append(LineFeed);
        }

        return builder.ToString();
    }

    private static string SerializeYaml(JsonObject frontMatter)
    {
        YamlDocument document = new(ToYamlNode(frontMatter));
        YamlStream stream = new(document);
        using StringWriter writer = new(CultureInfo.InvariantCulture);
        // With anchors off, the YAML output carries no anchor or alias markers.
        stream.Save(writer, assignAnchors: false);
        return StripDocumentMarkers(writer.ToString());
    }

    private static string StripDocumentMarkers(string yaml)
    {
        // Drops a leading "---" line and a trailing "..." line from the serializer, so the fences
        // from Assemble are the only markers, then ensures a final newline so the closing fence
        // begins its own line.
        string normalized = yaml.Replace("\r\n", LineFeed, StringComparison.Ordinal);
        if (normalized.StartsWith("---\n", StringComparison.Ordinal))
        {
            normalized = normalized[(FrontMatterFence.Length + LineFeed.Length)..];
        }

        if (normalized.EndsWith("...\n", StringComparison.Ordinal))
        {
            // Four characters are the length of "...\n".
            normalized = normalized[..^4];
        }

        return normalized.EndsWith(LineFeed, StringComparison.Ordinal)
            ? normalized
            : normalized + LineFeed;
    }

    private static YamlNode ToYamlNode(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                // Empty objects use flow style so they print as {}, and empty arrays below
                // likewise print as [].
                YamlMappingNode mapping = new()
                {
                    Style = obj.Count == 0
                        ? MappingStyle.Flow
                        : MappingStyle.Block
                };

                foreach (KeyValuePair<string, JsonNode?> property in obj)
                {
                    // Keys are always written plain without the quoting check, so the front matter
                    // keys and payload keys appear exactly as stored.
                    mapping.Add(PlainScalar(property.Key), ToYamlNode(property.Value));
                }

                return mapping;

            case JsonArray array:
                YamlSequenceNode sequence = new()
                {
                    Style = array.Count == 0
                        ? SequenceStyle.Flow
                        : SequenceStyle.Block
                };

                foreach (JsonNode? item in array)
                {
                    sequence.Add(ToYamlNode(item));
                }

                return sequence;

            case JsonValue value:
                // Reading through a JsonElement gives one value kind whatever .NET type backs the
                // node; numbers keep their raw text, so 1.50 stays 1.50, and any other kind falls
                // back to null.
                JsonElement element = JsonSerializer.Deserialize<JsonElement>(value);
                return element.ValueKind switch
                {
                    JsonValueKind.String => StringScalar(element.GetString() ?? string.Empty),
                    JsonValueKind.True => PlainScalar("true"),
                    JsonValueKind.False => PlainScalar("false"),
                    JsonValueKind.Number => PlainScalar(element.GetRawText()),
                    _ => PlainScalar("null")
                };

            default:
                // A JSON null property value arrives here as a null node and is written as plain
                // null.
                return PlainScalar("null");
        }
    }

    private static YamlScalarNode StringScalar(string value)
    {
        // For example "", "no" or "a: b" fail the check and are written double quoted.
        if (!IsPlainSafe(value))
        {
            return new YamlScalarNode(value) { Style = ScalarStyle.DoubleQuoted };
        }

        return PlainScalar(value);
    }

    private static YamlScalarNode PlainScalar(string value)
        => new(value) { Style = ScalarStyle.Plain };

    private static bool IsPlainSafe(string value)
        => PlainScalarPattern.IsMatch(value) &&
           !ReservedPlainScalars.Contains(value);

    /// <summary>
    /// Path is used both as the section heading and as the textFields entry; Text is the section
    /// body.
    /// </summary>
    private sealed record TextField(string Path, string Text);
}
