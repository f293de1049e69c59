using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Models;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.EventEmitters;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Converts a <see cref="ScheduledPlan"/> into its human-oriented YAML definition and back.
/// </summary>
public static class ScheduledPlanYamlMapper
{
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .WithEventEmitter(next => new LiteralMultilineStringEmitter(next))
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    /// <summary>
    /// Root-scope members whose scalar values are always read as strings, so that text such as
    /// <c>0154480f5a0ff695</c> is not turned into a number. Every other mapping scope keeps the
    /// regular scalar resolution.
    /// </summary>
    private static readonly string[] RootTextKeys = ["schemaVersion", "type", "name"];

    /// <summary>
    /// Optional quota-reset flag members; a flag set to <c>false</c> is left out of the YAML, an
    /// enabled one is kept.
    /// </summary>
    private static readonly string[] OptionalQuotaResetFlagKeys =
        ["requireManualConfirmation", "skipConfirmationDuringUnattendedHours"];

    /// <summary>
    /// Serializes a plan as YAML. Only the members that belong to the plan's own schedule mode are
    /// emitted, so the entity's default <c>QuotaReset</c> of a manual/window plan never appears in
    /// the file.
    /// </summary>
    public static string Serialize(ScheduledPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var node = JsonSerializer.SerializeToNode(ScheduledPlanDefinition.FromPlan(plan), ScheduledPlanJson.Options)!;
        // Removal happens on the JSON tree because the definition model always carries QuotaReset;
        // a manual or window plan would otherwise write the entity default.
        if (!IsQuotaResetMode(plan.Schedule.Mode))
        {
            (node["schedule"] as JsonObject)?.Remove("quotaReset");
        }

        // Drop the optional quota-reset flags that are disabled; enabled flags stay in the file.
        static void omitAutomaticPageReadyDefaults(JsonObject? quotaReset)
        {
            if (quotaReset is null)
            {
                return;
            }
            foreach (var key in OptionalQuotaResetFlagKeys)
            {
                // Only a literal false is dropped. A true flag, or a value that is not a bool,
                // stays in the file.
                if (quotaReset[key] is JsonValue flag && flag.TryGetValue<bool>(out var enabled) && !enabled)
                {
                    quotaReset.Remove(key);
                }
            }
        }

        omitAutomaticPageReadyDefaults(node["schedule"]?["quotaReset"] as JsonObject);

        return YamlSerializer.Serialize(ToObjectTree(node));
    }

    /// <summary>
    /// Parses a YAML definition into the editable definition model. The mapper itself enforces only
    /// document shape (a single mapping at the root).
    /// </summary>
    public static ScheduledPlanDefinition Deserialize(string yaml)
    {
        ArgumentNullException.ThrowIfNull(yaml);
        try
        {
            using var reader = new StringReader(yaml);
            var stream = new YamlStream();
            stream.Load(reader);
            // An empty stream has zero documents and is refused, as is a multi-document stream or
            // a root sequence or scalar.
            if (stream.Documents.Count != 1 || stream.Documents[0].RootNode is not YamlMappingNode mapping)
            {
                throw new FormatException("A definition file must hold exactly one YAML mapping.");
            }

            var node = ToJsonNode(mapping, isRoot: true);
            var definition = JsonSerializer.Deserialize<ScheduledPlanDefinition>(node!.ToJsonString(), ScheduledPlanJson.Options)
                ?? throw new FormatException("A definition file must hold a YAML mapping.");

            // Only the quotaReset mode carries a quota-reset block; drop one authored under any
            // other mode.
            if (definition.Schedule is { } scheduleBlock && !IsQuotaResetMode(scheduleBlock.Mode))
            {
                // A quota-reset block authored under another mode is discarded silently rather
                // than rejected, matching Serialize, which never writes it.
                scheduleBlock.QuotaReset = null;
            }

            return definition;
        }
        catch (Exception exception) when (exception is YamlException or JsonException or ArgumentException or InvalidOperationException)
        {
            throw new FormatException("The definition is not valid YAML: " + exception.Message, exception);
        }
    }

    /// <summary>
    /// Whether a schedule mode is the quota-reset mode.
    /// </summary>
    private static bool IsQuotaResetMode(string? mode)
        => string.Equals(mode, "quotaReset", StringComparison.Ordinal);

    private static JsonNode? ToJsonNode(YamlNode node, bool isRoot = false) => node switch
    {
        YamlMappingNode mapping => new JsonObject(mapping.Children.Select(pair =>
        {
            // Keys must be scalars with a value; a complex or null key fails the whole read as
            // FormatException.
            if (pair.Key is not YamlScalarNode key || key.Value is not { } name)
            {
                throw new FormatException("A YAML key must be a scalar.");
            }
            // Root text keys keep the raw scalar text even when it is plain, so "schemaVersion: 1"
            // yields the string "1". Nested mappings use regular resolution because recursion
            // passes isRoot as false.
            JsonNode? Value() => isRoot && RootTextKeys.Contains(name) && pair.Value is YamlScalarNode textValue
                ? JsonValue.Create(textValue.Value ?? string.Empty)
                : ToJsonNode(pair.Value);
            return new KeyValuePair<string, JsonNode?>(name, Value());
        })),
        YamlSequenceNode sequence => new JsonArray(sequence.Children.Select(child => ToJsonNode(child)).ToArray()),
        YamlScalarNode scalar => ToJsonScalar(scalar),
        _ => null
    };

    /// <summary>
    /// Scalar resolution for a definition reader, deliberately narrower than YAML 1.1: plain
    /// <c>yes</c> is a string and hexadecimal-shaped text such as <c>0x1AE71</c> or
    /// <c>0b101100</c> is a string rather than an integer. Quoted scalars are always strings.
    /// </summary>
    private static JsonNode? ToJsonScalar(YamlScalarNode scalar)
    {
        var text = scalar.Value ?? string.Empty;
        // Quoted, literal and folded scalars skip all type resolution, which is how the emitter's
        // double-quoted output reads back as the same string.
        if (scalar.Style != ScalarStyle.Plain)
        {
            return JsonValue.Create(text);
        }

        switch (text)
        {
            // A plain empty scalar ("key:") is null, while an empty quoted scalar stays an empty
            // string.
            case "~" or "null" or "Null" or "NULL" or "":
                return null;
            case "true" or "True" or "TRUE":
                return JsonValue.Create(true);
            case "false" or "False" or "FALSE":
                return JsonValue.Create(false);
        }

        // Integers are tried first, so "42" reads as a long and never as the double 42.0. Text
        // beyond the long range, such as 20 digits, falls through and becomes a string.
        if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var integer))
        {
            return JsonValue.Create(integer);
        }

        // The digit-before-dot check runs before double.TryParse because Float style alone would
        // accept ".5", "1e5" or "Infinity" and make them numbers; here only forms like "-3.25"
        // become reals.
        if (text.Length > 0 && IsDecimal(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real))
        {
            return JsonValue.Create(real);
        }

        return JsonValue.Create(text);
    }

    /// <summary>
    /// A plain-decimal real requires a digit before its single dot, so <c>.5</c> and
    /// <c>1.2.3</c> stay strings.
    /// </summary>
    private static bool IsDecimal(string text)
    {
        // A leading '-' is skipped, but a leading '+' makes this false even though long parsing
        // accepts "+5".
        var index = text[0] == '-' ? 1 : 0;
        var sawInteger = false;
        var sawFraction = false;
        for (; index < text.Length; index++)
        {
            var character = text[index];
            if (char.IsAsciiDigit(character))
            {
                sawInteger = true;
                continue;
            }
            if (character == '.' && !sawFraction && sawInteger)
            {
                sawFraction = true;
                continue;
            }
            return false;
        }
        // A trailing dot passes, so "1." counts as a decimal; both digits and a dot are required.
        return sawInteger && sawFraction;
    }

    /// <summary>
    /// The JSON tree is turned into plain dictionaries, lists and primitives so the YAML serializer
    /// emits ordinary scalars. A string is matched before bool and number, so its text stays a
    /// string.
    /// </summary>
    private static object? ToObjectTree(JsonNode? node) => node switch
    {
        null => null,
        JsonObject obj => obj.ToDictionary(
            pair => pair.Key,
            pair => ToObjectTree(pair.Value),
            StringComparer.Ordinal),
        JsonArray arr => arr.Select(ToObjectTree).ToList(),
        JsonValue value when value.TryGetValue(out string? text) => (object?)text,
        JsonValue value when value.TryGetValue(out bool boolean) => boolean,
        JsonValue value when value.TryGetValue(out long integer) => integer,
        JsonValue value when value.TryGetValue(out double real) => real,
        _ => node.ToJsonString()
    };

    /// <summary>
    /// Multiline strings are emitted as a literal block scalar instead of a double-quoted scalar
    /// with <c>\n</c> escapes, so command bodies read as real lines.
    ///
    /// Single-line strings that a plain scalar would turn into another type are emitted
    /// double-quoted (<c>"0154480f5a0ff695"</c>, <c>"True"</c>, <c>"null"</c>, <c>"~"</c>), so
    /// case variants of <c>true</c>/<c>false</c>/<c>null</c>/<c>~</c>, integer-looking strings and
    /// plain decimals keep their string identity on the round trip.
    /// </summary>
    private sealed class LiteralMultilineStringEmitter(IEventEmitter next) : ChainedEventEmitter(next)
    {
        public override void Emit(ScalarEventInfo eventInfo, IEmitter emitter)
        {
            if (eventInfo.Source.Value is string text)
            {
                if (text.Contains('\n'))
                {
                    // Literal style is used for any embedded newline, even when the text would
                    // also look ambiguous on a single line.
                    eventInfo.Style = ScalarStyle.Literal;
                }
                else if (IsAmbiguousPlainText(text))
                {
                    // This must mirror the reader's rules in ToJsonScalar; any string the reader
                    // would turn into a bool, null or number has to be quoted, or it comes back
                    // changed.
                    eventInfo.Style = ScalarStyle.DoubleQuoted;
                }
            }

            base.Emit(eventInfo, emitter);
        }

        /// <summary>
        /// Whether a plain string scalar would be read back as a non-string value: case variants of
        /// <c>true</c>/<c>false</c> and <c>null</c>/<c>~</c>, the empty string, integer-looking
        /// strings and plain decimals.
        /// </summary>
        private static bool IsAmbiguousPlainText(string text)
        {
            switch (text)
            {
                // These cases match ToJsonScalar's null and bool literals, plus the empty string,
                // which a plain scalar would read back as null.
                case "~" or "null" or "Null" or "NULL" or "true" or "True" or "TRUE"
                    or "false" or "False" or "FALSE" or "":
                    return true;
            }

            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _))
            {
                return true;
            }

            return text.Length > 0
                && IsDecimal(text)
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }
    }
}
