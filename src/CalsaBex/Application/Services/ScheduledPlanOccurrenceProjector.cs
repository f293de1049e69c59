/*
 * Turns scheduled plans into a time-ordered list of concrete occurrences within a range, and can
 * reduce that list to one entry per plan per display-zone day. Project gets each plan's
 * occurrences from the occurrence resolver and leaves the day count at zero, and
 * CollapseByPlanAndDay fills it in. Both results share Compare's ordering. Fingerprint hashes the
 * plan fields listed in FingerprintEntry into one string that changes when any of them changes.
 */
using System.Security.Cryptography;
using System.Text.Json;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public static class ScheduledPlanOccurrenceProjector
{
    private static readonly JsonSerializerOptions FingerprintOptions = ScheduledPlanJson.Options;

    public static IReadOnlyList<ScheduledPlanOccurrence> Project(
        IEnumerable<ScheduledPlan> plans,
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd)
    {
        var occurrences = new List<ScheduledPlanOccurrence>();
        foreach (var plan in plans)
        {
            IReadOnlyList<ScheduledPlanEffectiveOccurrence> planOccurrences;
            // A plan whose resolution throws one of these three exception types is skipped, so the
            // rest of the plans still project.
            try
            {
                planOccurrences = ScheduledPlanOccurrenceResolver.GetOccurrences(plan, rangeStart, rangeEnd);
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException)
            {
                continue;
            }

            // The override's name, when present, replaces the plan name for this occurrence only.
            occurrences.AddRange(planOccurrences.Select(occurrence => new ScheduledPlanOccurrence(
                plan,
                occurrence.At,
                occurrence.OriginalAt,
                occurrence.IsModified,
                occurrence.Override?.Name ?? plan.Name,
                0)));
        }

        occurrences.Sort(Compare);
        return occurrences;
    }

    public static IReadOnlyList<ScheduledPlanOccurrence> CollapseByPlanAndDay(
        IEnumerable<ScheduledPlanOccurrence> occurrences,
        string? displayTimeZone,
        DateTimeOffset asOf)
    {
        var zone = ScheduledPlanScheduleCalculator.ResolveTimeZone(displayTimeZone);
        var grouped = occurrences.GroupBy(occurrence => (
            occurrence.Plan.Id,
            Day: TimeZoneInfo.ConvertTime(occurrence.OccurrenceAt, zone).Date));
        var collapsed = new List<ScheduledPlanOccurrence>();
        foreach (var group in grouped)
        {
            var groupedOccurrences = group.OrderBy(occurrence => occurrence.OccurrenceAt.ToUniversalTime()).ToList();
            // Picks the first occurrence at or after asOf, otherwise the day's last. With 09:00,
            // 13:00 and 18:00 and asOf 14:00, 18:00 is chosen with a count of 3, and asOf 19:00
            // also gives 18:00.
            var selected = groupedOccurrences.FirstOrDefault(occurrence => occurrence.OccurrenceAt >= asOf)
                ?? groupedOccurrences[^1];
            collapsed.Add(selected with { DayOccurrenceCount = groupedOccurrences.Count });
        }

        collapsed.Sort(Compare);
        return collapsed;
    }

    public static int Compare(ScheduledPlanOccurrence left, ScheduledPlanOccurrence right)
    {
        return Compare(left.OccurrenceAt, left.Plan.Id, right.OccurrenceAt, right.Plan.Id);
    }

    public static int Compare(DateTimeOffset leftAt, string? leftPlanId, DateTimeOffset rightAt, string? rightPlanId)
    {
        var byTime = leftAt.ToUniversalTime().CompareTo(rightAt.ToUniversalTime());
        // Equal instants are ordered by ordinal plan id, which makes the sort order deterministic.
        return byTime != 0 ? byTime : string.CompareOrdinal(leftPlanId, rightPlanId);
    }

    public static string Fingerprint(IEnumerable<ScheduledPlan> plans)
    {
        // Sorting by id keeps the hash independent of the order the plans arrive in.
        var entries = plans
            .OrderBy(plan => plan.Id, StringComparer.Ordinal)
            .Select(plan => new FingerprintEntry(
                plan.Id,
                plan.Type,
                plan.Name,
                plan.Enabled,
                plan.Icon,
                plan.Color,
                plan.State,
                plan.UpdatedAt,
                plan.NextRunAt,
                plan.Schedule,
                plan.Exceptions))
            .ToList();
        var hash = SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(entries, FingerprintOptions));
        // Produces 64 uppercase hex characters from the 32-byte SHA-256 digest.
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Only these fields feed the hash, so a change to any other plan member leaves the fingerprint
    /// unchanged.
    /// </summary>
    private sealed record FingerprintEntry(
        string Id,
        string Type,
        string Name,
        bool Enabled,
        string? Icon,
        string? Color,
        string State,
        DateTimeOffset UpdatedAt,
        DateTimeOffset? NextRunAt,
        PlanSchedule Schedule,
        List<PlanOccurrenceException> Exceptions);
}

public sealed record ScheduledPlanEffectiveOccurrence(
    DateTimeOffset OriginalAt,
    DateTimeOffset At,
    bool IsModified,
    PlanOccurrenceOverride? Override);
