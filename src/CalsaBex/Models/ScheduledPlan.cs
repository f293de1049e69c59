/*
 * Defines the JSON model for saved plans: a versioned document holding plans, each with a
 * schedule, repeat rule, quota-reset settings, agent pool, preflight step and per-occurrence
 * exceptions. ScheduledPlan also has runtime-only fields marked JsonIgnore, which the serializer
 * neither writes nor reads. ScheduledPlanDefinition.FromPlan copies the persisted fields and
 * normalizes icon and color through ScheduledPlanAppearance. ScheduledPlanJson.Options supplies
 * the shared web-style settings, and the repeat window times go through a converter that requires
 * an explicit offset.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using CalsaBex.Models.MonoSpecs;

namespace CalsaBex.Models;

public sealed class ExplicitOffsetDateTimeOffsetConverter : JsonConverter<DateTimeOffset?> {
    /// <summary>
    /// The pattern is anchored at the end, so the text must finish with Z or ±hh:mm, and IgnoreCase
    /// also lets a lowercase z through. For example, "2026-11-14T00:00:00-08:00" matches, while
    /// "2026-11-14T00:00:00" fails, so a bare local time is never parsed against the machine's own
    /// offset.
    /// </summary>
    private static readonly Regex OffsetSuffix = new("(Z|[+-]\\d{2}:\\d{2})$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
        // Any non-string token, such as a number or an object, is rejected before parsing.
        if (reader.TokenType != JsonTokenType.String) {
            throw new JsonException("A time must be a text instant such as 2026-11-14T00:00:00-08:00.");
        }
        var text = reader.GetString() ?? string.Empty;
        if (!OffsetSuffix.IsMatch(text)) {
            throw new JsonException($"'{text}' has no offset. Write the time with Z or ±hh:mm, for example 2026-11-14T00:00:00-08:00.");
        }
        // A matching suffix does not guarantee a valid instant: "2026-13-40T00:00:00Z" passes the
        // regex, fails TryParse and throws here.
        return DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed)
            ? parsed
            : throw new JsonException($"'{text}' is not a valid time.");
    }

    public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }
        // The writer emits ISO 8601 text that includes the offset, so a written value still
        // satisfies the offset check in Read.
        writer.WriteStringValue(value.Value);
    }
}

/// <summary>
/// Icon and color are optional cosmetic metadata for a Saved Plan's grid presentation.
/// </summary>
public static class ScheduledPlanAppearance {
    /// <summary>
    /// The pattern is anchored and case-sensitive: "tone-3" and "tone-12" match, but "Tone-3",
    /// "tone-" and "tone-3a" do not.
    /// </summary>
    private static readonly Regex ColorSlotPattern = new("^tone-[0-9]+$", RegexOptions.CultureInvariant);

    /// <summary>Trims a candidate value; blank collapses to null (no settings recorded).</summary>
    public static string? Normalize(string? value) {
        // For example, "  tone-2 " becomes "tone-2", while "   ", "" and null all return null.
        var normalized = value?.Trim();
        return string.IsNullOrEmpty(normalized) ? null : normalized;
    }

    public static bool IsIconShape(string? value) => RepositoryIconResolver.IsLucideReferenceShape(value);

    /// <summary>Categorical color slots are tone-N.</summary>
    public static bool IsColorShape(string? value) {
        var trimmed = value?.Trim();
        // Surrounding whitespace is tolerated here, so " tone-4 " passes, but the value itself is
        // not changed; stored values go through Normalize.
        return trimmed is not null && ColorSlotPattern.IsMatch(trimmed);
    }
}

public sealed class ScheduledPlanDocument {
    public const string CurrentSchemaVersion = "1.0";

    /// <summary>
    /// New documents start at the current schema version; a deserialized document overwrites it
    /// with whatever the JSON holds.
    /// </summary>
    public string SchemaVersion { get; set; } = CurrentSchemaVersion;
    public List<ScheduledPlan> Plans { get; set; } = [];
}

public sealed class ScheduledPlan {
    public string Id { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public PlanSchedule Schedule { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public string State { get; set; } = "scheduled";
    public DateTimeOffset? NextRunAt { get; set; }
    /// <summary>
    /// The JsonIgnore members are runtime bookkeeping: the serializer skips them when writing and
    /// leaves them at their defaults when reading.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset? LastTriggeredResetAtUtc { get; set; }
    [JsonIgnore]
    public PendingQuotaTrigger? PendingQuotaTrigger { get; set; }
    [JsonIgnore]
    public Guid ProjectId { get; set; }
    [JsonIgnore]
    public string Scope { get; set; } = "team";
    [JsonIgnore]
    public string? DefinitionFilePath { get; set; }
    public JsonElement Payload { get; set; }
    public AgentPool? AgentPool { get; set; }
    public PlanPreflight? Preflight { get; set; }
    public List<PlanOccurrenceException>? Exceptions { get; set; }
}

public sealed class ScheduledPlanDefinition {
    public string SchemaVersion { get; set; } = ScheduledPlanDocument.CurrentSchemaVersion;
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Optional Lucide-reference string (for example <c>lucide:zap</c>).
    /// </summary>
    public string? Icon { get; set; }
    /// <summary>
    /// Optional categorical palette slot (an exact <c>tone-N</c> token only).
    /// </summary>
    public string? Color { get; set; }
    public JsonElement Payload { get; set; }
    public PlanSchedule Schedule { get; set; } = new();
    public AgentPool? AgentPool { get; set; }
    public PlanPreflight? Preflight { get; set; }
    public List<PlanOccurrenceException>? Exceptions { get; set; }

    /// <summary>
    /// Id, timestamps, State and NextRunAt are not carried over, and SchemaVersion stays at the
    /// current version. Schedule, AgentPool, Preflight and Exceptions are the same object
    /// references as on the plan, so mutating the definition's copies also changes the plan.
    /// </summary>
    public static ScheduledPlanDefinition FromPlan(ScheduledPlan plan) {
        ArgumentNullException.ThrowIfNull(plan);
        return new ScheduledPlanDefinition {
            Type = plan.Type,
            Name = plan.Name,
            Enabled = plan.Enabled,
            Icon = ScheduledPlanAppearance.Normalize(plan.Icon),
            Color = ScheduledPlanAppearance.Normalize(plan.Color),
            Payload = plan.Payload,
            Schedule = plan.Schedule,
            AgentPool = plan.AgentPool,
            Preflight = plan.Preflight,
            Exceptions = plan.Exceptions
        };
    }
}

public sealed class PlanPreflight {
    public string Runtime { get; set; } = string.Empty;
    public string File { get; set; } = string.Empty;
    public int? TimeoutSeconds { get; set; }
}

public sealed class PlanOccurrenceException {
    public string Kind { get; set; } = string.Empty;
    public DateTimeOffset OriginalAt { get; set; }
    public PlanOccurrenceOverride? Override { get; set; }
}

public sealed class PlanOccurrenceOverride {
    public DateTimeOffset? RunAt { get; set; }
    public string? Name { get; set; }
    public AgentPool? AgentPool { get; set; }
    public JsonElement? Payload { get; set; }
}

/// <summary>
/// Only the repeat window times use the strict offset converter; RunAt here is read with the
/// serializer's default DateTimeOffset handling.
/// </summary>
public sealed class PlanSchedule {
    public string Mode { get; set; } = string.Empty;
    public DateTimeOffset? RunAt { get; set; }
    public string? TimeZone { get; set; }
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? TimeOfDay { get; set; }
    public PlanRepeat? Repeat { get; set; }
    public PlanQuotaReset? QuotaReset { get; set; }
}

public sealed class PlanQuotaReset {
    public string Window { get; set; } = string.Empty;
    public int? MinRemainingPercent { get; set; }
    public int? MaxMinutesBeforeReset { get; set; }
    public bool? RequireManualConfirmation { get; set; }
    public bool? SkipConfirmationDuringUnattendedHours { get; set; }
}

/// <summary>
/// Durable pending-fire window for a quota-triggered plan.
/// </summary>
public sealed record PendingQuotaTrigger(DateTimeOffset RaisedAtUtc, DateTimeOffset WindowResetAtUtc);

public sealed class PlanRepeat {
    public string Rule { get; set; } = string.Empty;
    public List<string> Weekdays { get; set; } = [];
    /// <summary>
    /// Each nullable window time uses the strict converter so a repeat window is pinned to an
    /// explicit offset.
    /// </summary>
    [JsonConverter(typeof(ExplicitOffsetDateTimeOffsetConverter))]
    public DateTimeOffset? WindowStart { get; set; }
    [JsonConverter(typeof(ExplicitOffsetDateTimeOffsetConverter))]
    public DateTimeOffset? WindowEnd { get; set; }
    [JsonConverter(typeof(ExplicitOffsetDateTimeOffsetConverter))]
    public DateTimeOffset? FirstRunAt { get; set; }
    public int? IntervalMinutes { get; set; }
}

public sealed class AgentPool {
    public string Strategy { get; set; } = string.Empty;
    public List<AgentPoolAgent> Agents { get; set; } = [];
}

public sealed class AgentPoolAgent {
    public string HeroId { get; set; } = string.Empty;
}

public static class ScheduledPlanJson {
    /// <summary>
    /// The web defaults give camelCase names and case-insensitive property matching on read. Null
    /// members are left out of the output, so an absent optional field and a null one serialize the
    /// same way.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
