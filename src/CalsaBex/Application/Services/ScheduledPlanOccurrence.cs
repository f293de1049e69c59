using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// One run of a plan in a listed range: when it runs, when it would have run without an override,
/// the name it shows, and, once collapsed by day, how many runs the plan has that day.
/// </summary>
public sealed record ScheduledPlanOccurrence(
    ScheduledPlan Plan,
    DateTimeOffset OccurrenceAt,
    DateTimeOffset OriginalAt,
    bool IsModified,
    string Name,
    int DayOccurrenceCount);

/// <summary>
/// The range, display zone and collapse settings of an occurrence listing; a cursor is only valid
/// for an equal query.
/// </summary>
public sealed record ScheduledPlanOccurrenceQuery(
    DateTimeOffset RangeStart,
    DateTimeOffset RangeEnd,
    string DisplayTimeZone,
    bool CollapseDaily = false,
    DateTimeOffset? AsOf = null);
