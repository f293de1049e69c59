/*
 * Maps a companion YAML file onto config objects and converts the editable "metadata" mappings in
 * it, both top-level and per repository, to and from flat entries. Reading flattens a nested
 * mapping into dotted keys, each with a text value and a value kind of "string", "boolean",
 * "number" or "raw" (JSON text). Validate checks edited entries for empty, malformed, duplicate
 * and parent/child keys and for values that don't match their kind. BuildNested turns entries back
 * into nested dictionaries, using MonoSpecsYamlScalar to choose plain or double-quoted output so
 * that values keep their kind when read again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.MonoSpecs
{
    /// <summary>
    /// Sparse MonoSpecs companion YAML configuration.
    /// </summary>
    public class MonoSpecsConfig
    {
        /// <summary>
        /// MonoSpecs config version.
        /// </summary>
        [YamlMember(Alias = "version")]
        public string Version { get; set; } = "1.0";

        /// <summary>
        /// Path to the .mono directory containing MonoSpecs specs.
        /// </summary>
        [YamlMember(Alias = "repo_dir")]
        public string RepoDir { get; set; } = string.Empty;

        /// <summary>
        /// Whether archived specs should also be committed.
        /// </summary>
        [YamlMember(Alias = "commit_when_archive")]
        public bool CommitWhenArchive { get; set; }

        /// <summary>
        /// Repositories that reference this MonoSpecs specification.
        /// </summary>
        [YamlMember(Alias = "repositories")]
        public List<MonoSpecsRepositoryConfig>? Repositories { get; set; }

        /// <summary>
        /// Nested MonoSpecs-specific metadata.
        /// </summary>
        [YamlMember(Alias = "metadata")]
        public Dictionary<string, object>? Metadata { get; set; }

        /// <summary>
        /// Flat metadata entries preserving editable key metadata.
        /// </summary>
        [YamlIgnore]
        public List<MonoSpecsMetadataEntry> MetadataEntries { get; set; } = new();
    }

    /// <summary>
    /// Repository reference in the MonoSpecs companion YAML.
    /// </summary>
    public class MonoSpecsRepositoryConfig
    {
        /// <summary>
        /// Repository path.
        /// </summary>
        [YamlMember(Alias = "path")]
        public string? Path { get; set; }

        /// <summary>
        /// Clone URL of the repository.
        /// </summary>
        [YamlMember(Alias = "url")]
        public string Url { get; set; } = string.Empty;

        [YamlMember(Alias = "code")]
        public string? Code { get; set; }

        [YamlMember(Alias = "display_name")]
        public string? DisplayName { get; set; }

        [YamlMember(Alias = "type")]
        public string? Type { get; set; }

        [YamlMember(Alias = "icon")]
        public string? Icon { get; set; }

        /// <summary>
        /// Whether the workspace may lack a checkout of this repository.
        /// </summary>
        [YamlMember(Alias = "optional")]
        public bool Optional { get; set; }

        /// <summary>
        /// Starts as an empty list, so a file that has no tags key leaves it empty rather than
        /// null.
        /// </summary>
        [YamlMember(Alias = "tags")]
        public List<string> Tags { get; set; } = new();

        [YamlMember(Alias = "ui")]
        public MonoSpecsRepositoryUiConfig? Ui { get; set; }

        /// <summary>
        /// Nested repository-specific metadata.
        /// </summary>
        [YamlMember(Alias = "metadata")]
        public Dictionary<string, object>? Metadata { get; set; }

        /// <summary>
        /// Flat metadata entries preserving editable key metadata.
        /// </summary>
        [YamlIgnore]
        public List<MonoSpecsMetadataEntry> MetadataEntries { get; set; } = new();
    }

    /// <summary>
    /// Codec for MonoSpecs companion YAML metadata.
    /// </summary>
    public static class MonoSpecsMetadataCodec
    {
        private const string NodeName = "metadata";
        private const string RepositoriesNodeName = "repositories";
        private const string PathNodeName = "path";
        private const char KeySeparator = '.';
        /// <summary>
        /// Relaxed escaping keeps non-ASCII text and characters such as '&lt;' or '&amp;' unescaped
        /// when sequences and mappings are rendered as raw JSON text, so the text reads as it was
        /// typed.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Reads the editable metadata node as flat entries.
        /// </summary>
        public static List<MonoSpecsMetadataEntry> ReadEntries(string yamlContent)
        {
            // A YAML syntax error, a non-scalar key thrown from Flatten, or a bad cast in
            // ToJsonNode all end here, and the whole read then returns an empty list instead of
            // throwing.
            try
            {
                var stream = new YamlStream();
                stream.Load(new StringReader(yamlContent));
                // Only the first YAML document is read. Empty input, or a root that is a sequence
                // or scalar, gives no entries.
                if (stream.Documents.Count == 0 ||
                    stream.Documents[0].RootNode is not YamlMappingNode root)
                {
                    return new List<MonoSpecsMetadataEntry>();
                }

                // When no key matches, FirstOrDefault yields a default pair whose Value is null. A
                // "metadata" value that is a scalar or a sequence also becomes null through the as
                // cast.
                var metadataNode = root.Children
                    .FirstOrDefault(pair => pair.Key is YamlScalarNode keyNode &&
                                            keyNode.Value == NodeName)
                    .Value as YamlMappingNode;
                if (metadataNode == null)
                {
                    return new List<MonoSpecsMetadataEntry>();
                }

                var entries = new List<MonoSpecsMetadataEntry>();
                // The empty prefix keeps top-level keys free of a leading separator.
                Flatten(metadataNode, string.Empty, entries);
                return entries;
            }
            catch (Exception)
            {
                return new List<MonoSpecsMetadataEntry>();
            }
        }

        /// <summary>
        /// Reads editable metadata from each repository entry. A repository without
        /// an editable metadata node gets an empty list.
        /// </summary>
        public static Dictionary<string, List<MonoSpecsMetadataEntry>?> ReadRepositoryEntries(
            string yamlContent)
        {
            // Ordinal comparison keeps repository paths that differ only in case as separate keys.
            var result = new Dictionary<string, List<MonoSpecsMetadataEntry>?>(StringComparer.Ordinal);
            // If loading fails partway through, the catch returns the dictionary with whatever
            // repositories were already added.
            try
            {
                var stream = new YamlStream();
                stream.Load(new StringReader(yamlContent));
                if (stream.Documents.Count == 0 ||
                    stream.Documents[0].RootNode is not YamlMappingNode root)
                {
                    return result;
                }

                var repositories = FindChild(root, RepositoriesNodeName) as YamlSequenceNode;
                if (repositories == null)
                {
                    return result;
                }

                foreach (var item in repositories.Children)
                {
                    if (item is not YamlMappingNode repository)
                    {
                        continue;
                    }

                    // The path is trimmed before use. Items with no scalar path are skipped, and
                    // when two items share a path only the first one is read.
                    var path = (FindChild(repository, PathNodeName) as YamlScalarNode)?.Value?.Trim();
                    if (string.IsNullOrEmpty(path) || result.ContainsKey(path))
                    {
                        continue;
                    }

                    // ReadRepositoryNodeEntries catches its own errors, so a repository whose
                    // metadata can't be flattened gets an empty list and the loop goes on to the
                    // next item.
                    result[path] = ReadRepositoryNodeEntries(repository);
                }
            }
            catch (Exception)
            {
                return result;
            }

            return result;
        }

        /// <summary>
        /// Validates editable metadata entries.
        /// </summary>
        public static List<MonoSpecsMetadataIssue> Validate(
            IReadOnlyList<MonoSpecsMetadataEntry> entries)
        {
            var issues = new List<MonoSpecsMetadataIssue>();
            // Keys are compared ignoring case here: "Owner" after "owner" at index 0 is reported
            // as KeyDuplicate pointing back to 0.
            var acceptedKeys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var acceptedOrder = new List<(string Key, int Index)>();

            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var key = NormalizeKey(entry.Key);
                if (key.Length == 0)
                {
                    issues.Add(new MonoSpecsMetadataIssue(
                        i,
                        MonoSpecsMetadataField.Key,
                        MonoSpecsMetadataIssueKind.KeyRequired));
                }
                else if (key.Split(KeySeparator).Any(segment => segment.Trim().Length == 0))
                {
                    issues.Add(new MonoSpecsMetadataIssue(
                        i,
                        MonoSpecsMetadataField.Key,
                        MonoSpecsMetadataIssueKind.KeyInvalid));
                }
                else if (acceptedKeys.TryGetValue(key, out var duplicateIndex))
                {
                    issues.Add(new MonoSpecsMetadataIssue(
                        i,
                        MonoSpecsMetadataField.Key,
                        MonoSpecsMetadataIssueKind.KeyDuplicate,
                        duplicateIndex));
                }
                else
                {
                    // Finds the first accepted key that is a prefix of this one or has it as a
                    // prefix, for example "team" at index 1 then "team.lead" at index 3 gives
                    // KeyConflict pointing at 1.
                    var conflict = acceptedOrder.FirstOrDefault(accepted =>
                        IsParentOrChild(accepted.Key, key));
                    // The default tuple has a null Key and Index 0, so this test tells "no match"
                    // apart from a real match, including a match at index 0.
                    if (conflict.Key != null || conflict.Index != 0)
                    {
                        issues.Add(new MonoSpecsMetadataIssue(
                            i,
                            MonoSpecsMetadataField.Key,
                            MonoSpecsMetadataIssueKind.KeyConflict,
                            conflict.Index));
                    }

                    // A conflicting key is still recorded as accepted, so later entries can be
                    // reported against it as well.
                    acceptedKeys[key] = i;
                    acceptedOrder.Add((key, i));
                }

                // The value is checked separately from the key, so one entry can have both a key
                // issue and a value issue.
                if (!IsValueValid(entry))
                {
                    issues.Add(new MonoSpecsMetadataIssue(
                        i,
                        MonoSpecsMetadataField.Value,
                        MonoSpecsMetadataIssueKind.ValueInvalid));
                }
            }

            return issues;
        }

        /// <summary>
        /// Builds a nested metadata dictionary for runtime use.
        /// </summary>
        public static Dictionary<string, object>? BuildNested(
            IReadOnlyList<MonoSpecsMetadataEntry> entries)
        {
            if (entries.Count == 0)
            {
                // Returning null for no entries lets the caller drop the metadata node entirely.
                return null;
            }

            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            foreach (var entry in entries)
            {
                // Keys are trimmed and split on '.'. Validate is what rejects empty segments; this
                // method splits whatever key it is given.
                var segments = NormalizeKey(entry.Key).Split(KeySeparator);
                var container = result;
                for (var i = 0; i < segments.Length - 1; i++)
                {
                    // An intermediate segment that is missing, or that holds a leaf value, is
                    // replaced by a new dictionary. Entries "a"=1 then "a.b"=2 give {a:{b:2}},
                    // while the reverse order gives {a:1}, because the leaf overwrites the
                    // dictionary.
                    if (!container.TryGetValue(segments[i], out var existing) ||
                        existing is not Dictionary<string, object> nested)
                    {
                        nested = new Dictionary<string, object>(StringComparer.Ordinal);
                        container[segments[i]] = nested;
                    }

                    container = nested;
                }

                // segments[^1] is the last segment. With repeated keys the later entry wins.
                container[segments[^1]] = ToYamlValue(entry);
            }

            return result;
        }

        private static List<MonoSpecsMetadataEntry> ReadRepositoryNodeEntries(
            YamlMappingNode repository)
        {
            // A missing metadata key, or one whose value isn't a mapping, gives an empty list.
            if (FindChild(repository, NodeName) is not YamlMappingNode metadata)
            {
                return new List<MonoSpecsMetadataEntry>();
            }

            try
            {
                var entries = new List<MonoSpecsMetadataEntry>();
                Flatten(metadata, string.Empty, entries);
                return entries;
            }
            catch (Exception)
            {
                return new List<MonoSpecsMetadataEntry>();
            }
        }

        private static YamlNode? FindChild(YamlMappingNode mapping, string name)
        {
            return mapping.Children.FirstOrDefault(pair =>
                pair.Key is YamlScalarNode keyNode && keyNode.Value == name).Value;
        }

        /// <summary>
        /// Walks the mapping depth first and joins keys with '.'. For example, metadata {team:
        /// {lead: ops}} becomes key "team.lead" with string value "ops". A key that itself contains
        /// a dot, such as "a.b" under "x", produces the same "x.a.b" as true nesting.
        /// </summary>
        private static void Flatten(
            YamlMappingNode mapping,
            string prefix,
            List<MonoSpecsMetadataEntry> entries)
        {
            foreach (var pair in mapping.Children)
            {
                if (pair.Key is not YamlScalarNode keyNode || keyNode.Value == null)
                {
                    throw new InvalidDataException("MonoSpecs metadata keys must be scalars.");
                }

                var key = prefix + keyNode.Value;
                // Only non-empty mappings are descended into. An empty mapping {} becomes a raw
                // leaf entry with value "{}".
                if (pair.Value is YamlMappingNode nested &&
                    nested.Children?.Count > 0)
                {
                    Flatten(nested, key + KeySeparator, entries);
                    continue;
                }

                entries.Add(ToEntry(key, pair.Value));
            }
        }

        private static MonoSpecsMetadataEntry ToEntry(string key, YamlNode node)
        {
            // Only plain (unquoted) scalars are read as null, boolean or number. A quoted "true"
            // stays a string.
            if (node is YamlScalarNode scalar && scalar.Style == ScalarStyle.Plain)
            {
                // IsNullWord includes the empty string, so a key with no value, such as "key:",
                // becomes raw "null".
                if (IsNullWord(scalar.Value))
                {
                    return CreateEntry(key, "null", "raw");
                }

                if (IsBooleanWord(scalar.Value))
                {
                    // Case is folded, so "TRUE" is stored as "true", which is the only casing
                    // IsValueValid accepts.
                    return CreateEntry(key, scalar.Value!.ToLowerInvariant(), "boolean");
                }

                if (IsNumberText(scalar.Value))
                {
                    // The original number text is kept, so "1.50" or "1e3" is not reformatted.
                    return CreateEntry(key, scalar.Value!, "number");
                }
            }

            if (node is YamlScalarNode textScalar)
            {
                return CreateEntry(key, textScalar.Value ?? string.Empty, "string");
            }

            // Sequences and empty mappings reach this point and are stored as compact JSON text,
            // for example "[1, a]" becomes [1,"a"]. Any other node gives "null".
            return CreateEntry(key, ToJsonNode(node)?.ToJsonString(JsonOptions) ?? "null", "raw");
        }

        private static MonoSpecsMetadataEntry CreateEntry(string key, string value, string valueKind)
        {
            return new MonoSpecsMetadataEntry
            {
                Key = key,
                Value = value,
                ValueKind = valueKind
            };
        }

        private static JsonNode? ToJsonNode(YamlNode node)
        {
            switch (node)
            {
                case YamlMappingNode mapping:
                    var json = new JsonObject();
                    foreach (var pair in mapping.Children)
                    {
                        // The cast assumes scalar keys; a non-scalar key throws
                        // InvalidCastException, which the reading methods catch.
                        json[((YamlScalarNode)pair.Key).Value ?? string.Empty] =
                            ToJsonNode(pair.Value);
                    }

                    return json;
                case YamlSequenceNode sequence:
                    return new JsonArray(sequence.Children.Select(ToJsonNode).ToArray());
                case YamlScalarNode scalar when scalar.Style == ScalarStyle.Plain:
                    if (IsNullWord(scalar.Value))
                    {
                        return null;
                    }

                    if (IsBooleanWord(scalar.Value))
                    {
                        return JsonValue.Create(
                            scalar.Value!.Equals("true", StringComparison.OrdinalIgnoreCase));
                    }

                    if (IsNumberText(scalar.Value))
                    {
                        // Text that double.TryParse accepts but JSON does not, such as "+5", falls
                        // back to a JSON string.
                        return TryParseJson(scalar.Value) ?? JsonValue.Create(scalar.Value);
                    }

                    return JsonValue.Create(scalar.Value ?? string.Empty);
                case YamlScalarNode quotedScalar:
                    return JsonValue.Create(quotedScalar.Value ?? string.Empty);
                default:
                    return null;
            }
        }

        private static bool IsValueValid(MonoSpecsMetadataEntry entry)
        {
            // Values are trimmed before checking. An unknown value kind is always invalid.
            var value = (entry.Value ?? string.Empty).Trim();
            return entry.ValueKind switch
            {
                "string" => true,
                "boolean" => value is "true" or "false",
                "number" => IsNumberText(value),
                "raw" => value == "null" || TryParseJson(value) != null,
                _ => false
            };
        }

        /// <summary>
        /// A boolean becomes a bool, and a number becomes a plain scalar that keeps its exact text.
        /// Raw text that doesn't parse becomes null, and all other kinds go through ToYamlString.
        /// </summary>
        private static object? ToYamlValue(MonoSpecsMetadataEntry entry)
        {
            var value = (entry.Value ?? string.Empty).Trim();
            return entry.ValueKind switch
            {
                "boolean" => value == "true",
                "number" => new MonoSpecsYamlScalar(value, ScalarStyle.Plain),
                "raw" => ToYamlValue(TryParseJson(value)),
                _ => ToYamlString(value)
            };
        }

        /// <summary>
        /// Objects become ordinal dictionaries and arrays become lists. Strings are quoted when
        /// needed, and numbers fall to the default branch, which writes their JSON text as a plain
        /// scalar.
        /// </summary>
        private static object? ToYamlValue(JsonNode? node)
        {
            switch (node)
            {
                case null:
                    return null;
                case JsonObject jsonObject:
                    return jsonObject.ToDictionary(
                        pair => pair.Key,
                        pair => ToYamlValue(pair.Value),
                        StringComparer.Ordinal);
                case JsonArray jsonArray:
                    return jsonArray.Select(ToYamlValue).ToList();
                case JsonValue jsonValue
                    when jsonValue.GetValueKind() == JsonValueKind.String:
                    return ToYamlString(jsonValue.GetValue<string>());
                case JsonValue jsonValue
                    when jsonValue.GetValueKind() is JsonValueKind.True or JsonValueKind.False:
                    return jsonValue.GetValue<bool>();
                default:
                    return new MonoSpecsYamlScalar(node.ToJsonString(JsonOptions), ScalarStyle.Plain);
            }
        }

        /// <summary>
        /// A string that would read back as null, boolean or number, or that is empty, is
        /// double-quoted, so "42" stays a string when reloaded through ToEntry.
        /// </summary>
        private static object? ToYamlString(string value)
        {
            return IsNullWord(value) || IsBooleanWord(value) || IsNumberText(value) || value.Length == 0
                ? new MonoSpecsYamlScalar(value, ScalarStyle.DoubleQuoted)
                : value;
        }

        /// <summary>
        /// Both bad JSON, which throws JsonException, and the literal null come back as null.
        /// </summary>
        private static JsonNode? TryParseJson(string text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only trims the key; case and inner spaces are left unchanged.
        /// </summary>
        private static string NormalizeKey(string? key)
        {
            return (key ?? string.Empty).Trim();
        }

        /// <summary>
        /// Appending the separator stops "team" from matching "teams.x", while it still matches
        /// "team.x". The comparison ignores case, as the duplicate check does.
        /// </summary>
        private static bool IsParentOrChild(string existingKey, string key)
        {
            return key.StartsWith(existingKey + KeySeparator,
                StringComparison.OrdinalIgnoreCase) ||
                existingKey.StartsWith(key + KeySeparator,
                    StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNullWord(string? text)
        {
            return text is "" or "~" or "null" or "Null" or "NULL";
        }

        private static bool IsBooleanWord([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? text)
        {
            return text is "true" or "True" or "TRUE" or "false" or "False" or "FALSE";
        }

        /// <summary>
        /// InvariantCulture fixes '.' as the decimal point. NumberStyles.Float allows a sign, an
        /// exponent and surrounding whitespace but no thousands separators. IsFinite rejects NaN,
        /// Infinity and overflowing text such as "1e400".
        /// </summary>
        private static bool IsNumberText([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? text)
        {
            return double.TryParse(
                       text,
                       NumberStyles.Float,
                       CultureInfo.InvariantCulture,
                       out var value) &&
                   double.IsFinite(value);
        }
    }
}
