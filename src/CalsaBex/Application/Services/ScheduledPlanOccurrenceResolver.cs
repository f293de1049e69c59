/*
 * Works out when a scheduled plan actually runs by combining the nominal times from
 * ScheduledPlanScheduleCalculator with the per-occurrence exceptions stored on the plan.
 * Exceptions are keyed by the UTC instant of the slot they replace. A "deleted" exception hides
 * its slot, and a "modified" one hides it and reappears at its override's RunAt, or at the
 * original time if RunAt is unset. Only recurring schedules honour exceptions, because
 * SeriesExceptions returns an empty map for every other mode. The edit and delete methods rewrite
 * plan.Exceptions in place, replacing whatever was stored for that instant and leaving the list
 * sorted, or null when it is empty.
 */
using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public static class ScheduledPlanOccurrenceResolver
{
    public static IReadOnlyList<ScheduledPlanEffectiveOccurrence> GetOccurrences(
        ScheduledPlan plan,
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // quotaReset plans have no calendar occurrences, so they contribute nothing in any range.
        if (plan.Schedule.Mode == "quotaReset")
            return [];

        var exceptions = SeriesExceptions(plan);
        var occurrences = new List<ScheduledPlanEffectiveOccurrence>();
        // Modified exceptions are placed by their effective time, so an occurrence moved into the
        // half-open range [rangeStart, rangeEnd) appears even when its original slot lies outside
        // that range.
        foreach (var exception in exceptions.Values)
        {
            if (exception.Kind != "modified")
                continue;
            var effective = EffectiveAt(exception);
            if (effective >= rangeStart && effective < rangeEnd)
            {
                occurrences.Add(new ScheduledPlanEffectiveOccurrence(
                    exception.OriginalAt.ToUniversalTime(),
                    effective,
                    true,
                    exception.Override));
            }
        }

        foreach (var raw in ScheduledPlanScheduleCalculator.GetOccurrences(plan.Schedule, rangeStart, rangeEnd))
        {
            var original = raw.ToUniversalTime();
            // Any exception on this slot, deleted or modified, suppresses the nominal occurrence;
            // the modified ones were already added above at their effective time.
            if (!exceptions.ContainsKey(original))
                occurrences.Add(new ScheduledPlanEffectiveOccurrence(original, original, false, null));
        }

        // The sort is by effective At so that moved occurrences fall into order among the unmoved
        // ones.
        occurrences.Sort(static (left, right) => left.At.CompareTo(right.At));
        return occurrences;
    }

    public static DateTimeOffset? GetNext(ScheduledPlan plan, DateTimeOffset after)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // Non-recurring plans have no exceptions, so the calculator's next time is the answer.
        if (plan.Schedule.Mode != "recurring")
            return ScheduledPlanScheduleCalculator.GetNext(plan.Schedule, after);

        var exceptions = SeriesExceptions(plan);
        DateTimeOffset? materialized = null;
        var probe = after;
        // Each skipped slot is a distinct exception key, so at most exceptions.Count slots can be
        // skipped before a free one appears, as long as GetNext moves strictly forward. Example:
        // with exceptions on the next two slots, cycles 0 and 1 skip them and cycle 2 returns the
        // third slot.
        for (var cycle = 0; cycle <= exceptions.Count; cycle++)
        {
            var nominal = ScheduledPlanScheduleCalculator.GetNext(plan.Schedule, probe);
            if (nominal is null)
                break;

            if (!exceptions.ContainsKey(nominal.Value.ToUniversalTime()))
            {
                materialized = nominal;
                break;
            }
            probe = nominal.Value;
        }

        // A modified occurrence whose effective time is after `after` and earlier than the nominal
        // candidate wins, even if its original slot lies before `after`.
        foreach (var exception in exceptions.Values)
        {
            if (exception.Kind != "modified")
                continue;

            var effective = EffectiveAt(exception);
            if (effective <= after)
                continue;

            if (materialized is null || effective < materialized.Value)
                materialized = effective;
        }

        return materialized;
    }

    public static bool IsSeriesOccurrence(PlanSchedule schedule, DateTimeOffset instant)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        try
        {
            // Probing the one-tick range [instant, instant + 1 tick) is true only when the
            // schedule produces exactly this instant; an invalid schedule that makes the
            // calculator throw counts as false.
            return ScheduledPlanScheduleCalculator.GetOccurrences(schedule, instant, instant.AddTicks(1)).Count > 0;
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or FormatException)
        {
            return false;
        }
    }

    public static DateTimeOffset EffectiveInstant(ScheduledPlan plan, DateTimeOffset originalAt)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var original = originalAt.ToUniversalTime();
        // Deleted exceptions and instants without an exception both fall through to the original
        // instant in UTC.
        return SeriesExceptions(plan).TryGetValue(original, out var exception) &&
               exception.Kind == "modified"
            ? EffectiveAt(exception)
            : original;
    }

    public static PlanOccurrenceOverride? OverrideAt(ScheduledPlan plan, DateTimeOffset instant)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var at = instant.ToUniversalTime();
        // The lookup is by effective time, not original time; if several modified exceptions land
        // on the same instant, the first one enumerated wins.
        return SeriesExceptions(plan).Values
            .FirstOrDefault(exception =>
                exception.Kind == "modified" &&
                EffectiveAt(exception) == at)
            ?.Override;
    }

    public static bool IsTaken(ScheduledPlan plan, DateTimeOffset instant, DateTimeOffset ignoredOriginalAt)
    {
        var ignored = ignoredOriginalAt.ToUniversalTime();
        // The occurrence whose original slot is ignoredOriginalAt is excluded, so an occurrence
        // checked at its own current time does not collide with itself.
        return GetOccurrences(plan, instant, instant.AddTicks(1)).Any(occurrence => occurrence.OriginalAt != ignored);
    }

    public static ScheduledPlan Materialize(
        ScheduledPlan plan,
        PlanOccurrenceOverride? occurrenceOverride)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // The override's Name, AgentPool and Payload replace the series values only where they are
        // non-null; its RunAt is not applied here.
        return new ScheduledPlan
        {
            Id = plan.Id,
            Type = plan.Type,
            Name = occurrenceOverride?.Name ?? plan.Name,
            Enabled = plan.Enabled,
            Icon = plan.Icon,
            Color = plan.Color,
            CreatedAt = plan.CreatedAt,
            UpdatedAt = plan.UpdatedAt,
            Schedule = plan.Schedule,
            AgentPool = occurrenceOverride?.AgentPool ?? plan.AgentPool,
            Preflight = plan.Preflight,
            Payload = occurrenceOverride?.Payload ?? plan.Payload,
            // Ownership state is always the unedited series.
            State = plan.State,
            NextRunAt = plan.NextRunAt,
            Exceptions = plan.Exceptions
        };
    }

    public static List<PlanOccurrenceException>? KeepSeriesExceptions(
        IEnumerable<PlanOccurrenceException>? exceptions,
        PlanSchedule schedule)
    {
        // Exceptions whose original instant the schedule no longer produces are dropped, and null
        // is returned for non-recurring schedules or when nothing remains.
        if (exceptions is null || schedule.Mode != "recurring")
            return null;
        var retained = exceptions
            .Where(exception => IsSeriesOccurrence(schedule, exception.OriginalAt))
            .OrderBy(exception => exception.OriginalAt)
            .ToList();
        return retained.Count == 0 ? null : retained;
    }

    public static PlanOccurrenceOverride? Normalize(
        ScheduledPlan plan,
        DateTimeOffset originalAt,
        PlanOccurrenceOverride? candidate)
    {
        ArgumentNullException.ThrowIfNull(plan);
        if (candidate is null)
            return null;

        var runAt = candidate.RunAt?.ToUniversalTime();
        // Each field is kept only if it differs from the series value, so an override stores just
        // real deviations.
        var name = candidate.Name is not null && !string.Equals(candidate.Name, plan.Name, StringComparison.Ordinal)
            ? candidate.Name
            : null;
        var agentPool = candidate.AgentPool is not null && !SameAgentPool(candidate.AgentPool, plan.AgentPool)
            ? candidate.AgentPool
            : null;
        // An Undefined payload is treated the same as a missing one.
        var payload = candidate.Payload is { } value && value.ValueKind != JsonValueKind.Undefined && !JsonEquals(value, plan.Payload)
            ? value
            : (JsonElement?)null;
        // A RunAt equal to the original slot is not a move.
        if (runAt == originalAt.ToUniversalTime())
            runAt = null;
        // Null means the edit matches the series. Example: Name equal to plan.Name and RunAt equal
        // to originalAt give null, and ApplyOccurrenceEdit then only removes the existing
        // exception.
        return runAt is null && name is null && agentPool is null && payload is null
            ? null
            : new PlanOccurrenceOverride { RunAt = runAt, Name = name, AgentPool = agentPool, Payload = payload };
    }

    public static void ApplyOccurrenceEdit(
        ScheduledPlan plan,
        DateTimeOffset originalAt,
        PlanOccurrenceOverride? candidate)
    {
        var normalized = Normalize(plan, originalAt, candidate);
        // This removes any earlier exception for the slot, deleted or modified, so the result
        // holds a single entry for it.
        var exceptions = WithoutOccurrence(plan, originalAt);
        if (normalized is not null)
        {
            exceptions.Add(new PlanOccurrenceException
            {
                OriginalAt = originalAt.ToUniversalTime(),
                Kind = "modified",
                Override = normalized
            });
        }

        plan.Exceptions = Store(exceptions);
    }

    public static void ApplyOccurrenceDelete(ScheduledPlan plan, DateTimeOffset originalAt)
    {
        var exceptions = WithoutOccurrence(plan, originalAt);
        // A delete replaces any earlier modification of the same slot.
        exceptions.Add(new PlanOccurrenceException
        {
            OriginalAt = originalAt.ToUniversalTime(),
            Kind = "deleted"
        });
        plan.Exceptions = Store(exceptions);
    }

    public static PlanOccurrenceException? ExceptionAt(
        ScheduledPlan plan,
        DateTimeOffset originalAt)
    {
        var key = originalAt.ToUniversalTime();
        // This searches the raw list, so it also returns entries of other kinds and entries whose
        // slot the schedule no longer produces.
        return (plan.Exceptions ?? []).FirstOrDefault(exception =>
            exception.OriginalAt.ToUniversalTime() == key);
    }

    private static DateTimeOffset EffectiveAt(PlanOccurrenceException exception) =>
        (exception.Override?.RunAt ?? exception.OriginalAt).ToUniversalTime();

    private static Dictionary<DateTimeOffset, PlanOccurrenceException> SeriesExceptions(ScheduledPlan plan)
    {
        var map = new Dictionary<DateTimeOffset, PlanOccurrenceException>();
        if (plan.Schedule.Mode != "recurring" || plan.Exceptions is null)
            return map;

        foreach (var exception in plan.Exceptions)
        {
            var isEditOrDelete = exception.Kind is "deleted" or "modified";
            // Other kinds, and slots the schedule no longer produces, are ignored; TryAdd keeps
            // the first of any duplicates for an instant.
            if (isEditOrDelete && IsSeriesOccurrence(plan.Schedule, exception.OriginalAt))
                map.TryAdd(exception.OriginalAt.ToUniversalTime(), exception);
        }
        return map;
    }

    private static List<PlanOccurrenceException> WithoutOccurrence(ScheduledPlan plan, DateTimeOffset originalAt)
    {
        var key = originalAt.ToUniversalTime();
        return (plan.Exceptions ?? []).Where(exception => exception.OriginalAt.ToUniversalTime() != key).ToList();
    }

    private static List<PlanOccurrenceException>? Store(List<PlanOccurrenceException> exceptions) =>
        exceptions.Count == 0 ? null : exceptions.OrderBy(exception => exception.OriginalAt).ToList();

    /// <summary>
    /// Agents are compared by HeroId in order, so the same heroes in a different order count as a
    /// different pool; agent fields other than HeroId are ignored.
    /// </summary>
    private static bool SameAgentPool(AgentPool candidate, AgentPool? series) =>
        series is not null &&
        string.Equals(candidate.Strategy, series.Strategy, StringComparison.Ordinal) &&
        candidate.Agents.Count == series.Agents.Count &&
        candidate.Agents.Zip(series.Agents).All(pair => string.Equals(pair.First.HeroId, pair.Second.HeroId, StringComparison.Ordinal));

    private static bool JsonEquals(JsonElement left, JsonElement right)
    {
        if (left.ValueKind != right.ValueKind) return false;
        switch (left.ValueKind)
        {
            case JsonValueKind.Object:
                // Matching counts plus every right-hand property being found on the left compares
                // objects regardless of property order.
                if (left.EnumerateObject().Count() != right.EnumerateObject().Count()) return false;
                return right.EnumerateObject().All(property =>
                    left.TryGetProperty(property.Name, out var other) && JsonEquals(other, property.Value));
            case JsonValueKind.Array:
                return left.GetArrayLength() == right.GetArrayLength() &&
                       left.EnumerateArray().Zip(right.EnumerateArray()).All(pair => JsonEquals(pair.First, pair.Second));
            case JsonValueKind.String:
                return string.Equals(left.GetString(), right.GetString(), StringComparison.Ordinal);
            case JsonValueKind.Number:
                // Numbers are compared by raw text, so 1 and 1.0 count as different.
                return left.GetRawText() == right.GetRawText();
            default:
                // True, False and Null are already equal once their kinds match.
                return true;
        }
    }
}
