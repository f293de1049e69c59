/*
 * Converts scheduled-plan save and edit requests into domain models, and domain plans and
 * occurrences back into API responses. Inbound text is trimmed and mostly lower-cased, a missing
 * scope defaults to "team", and fields that do not belong to the chosen repeat rule are dropped.
 * Interval rules keep window, first-run and interval data, while other rules keep start and end
 * dates, time of day and weekdays. Outbound conversion follows the same split, adds input file
 * paths only when an input-file service is passed, and exposes quota-reset details only when the
 * schedule mode is "quotaReset".
 */
using System.Text.Json;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public static class ScheduledPlanMapper
{
    /// <summary>
    /// Builds a fresh plan on every save rather than patching the existing one. State is always
    /// reset to "scheduled", CreatedAt carries over from the existing plan or falls back to now,
    /// and a missing type becomes an empty string.
    /// </summary>
    public static ScheduledPlan ToDomain(
        ScheduledPlanSaveRequest request,
        string id,
        DateTimeOffset now,
        ScheduledPlan? existing = null)
    {
        // The schedule is converted once because it is used twice: it is stored on the plan, and
        // it decides which existing exceptions survive the save.
        var schedule = ToDomain(request.Schedule);
        return new ScheduledPlan
        {
            Id = id,
            Type = request.Type?.Trim().ToLowerInvariant() ?? string.Empty,
            Scope = request.Scope?.Trim().ToLowerInvariant() ?? "team",
            ProjectId = ProjectIdOf(request.Payload),
            Name = request.Name?.Trim() ?? string.Empty,
            Enabled = request.Enabled,
            Icon = ScheduledPlanAppearance.Normalize(request.Icon),
            Color = ScheduledPlanAppearance.Normalize(request.Color),
            CreatedAt = existing?.CreatedAt ?? now,
            UpdatedAt = now,
            Schedule = schedule,
            AgentPool = ToDomain(request.AgentPool),
            Preflight = ToDomain(request.Preflight),
            Payload = request.Payload,
            State = "scheduled",
            Exceptions = ScheduledPlanOccurrenceResolver.KeepSeriesExceptions(existing?.Exceptions, schedule),
        };
    }

    /// <summary>
    /// Returns Guid.Empty unless the payload is a JSON object whose "projectId" is a string
    /// parsable as a Guid. For example, {"projectId": 42} is a number, so it yields Guid.Empty, and
    /// so does a string that is not in Guid form.
    /// </summary>
    public static Guid ProjectIdOf(JsonElement payload)
    {
        return payload.ValueKind == JsonValueKind.Object
            && payload.TryGetProperty("projectId", out var projectId)
            && projectId.ValueKind == JsonValueKind.String
            && Guid.TryParse(projectId.GetString(), out var id)
            ? id
            : Guid.Empty;
    }

    /// <summary>
    /// A default (Undefined) payload element is stored as null rather than as an undefined
    /// JsonElement. A null name stays null instead of becoming empty.
    /// </summary>
    public static PlanOccurrenceOverride ToOverride(ScheduledPlanOccurrenceEditRequest request) => new()
    {
        RunAt = request.RunAt,
        Name = request.Name?.Trim(),
        AgentPool = ToDomain(request.AgentPool),
        Payload = request.Payload.ValueKind == JsonValueKind.Undefined ? null : request.Payload,
    };

    /// <summary>
    /// Null exceptions are treated as an empty list, and warnings are recomputed by the validator
    /// on every call. LastTriggeredResetAt and PendingQuotaTrigger are filled only in quotaReset
    /// mode, so values left over from another mode are never returned.
    /// </summary>
    public static ScheduledPlanResponse ToResponse(
        ScheduledPlan plan,
        IScheduledPlanInputFiles? inputFiles = null) => new()
    {
        Id = plan.Id,
        Type = plan.Type,
        Scope = plan.Scope,
        ProjectId = plan.ProjectId,
        DefinitionFilePath = plan.DefinitionFilePath,
        Name = plan.Name,
        Enabled = plan.Enabled,
        Icon = plan.Icon,
        Color = plan.Color,
        CreatedAt = plan.CreatedAt,
        UpdatedAt = plan.UpdatedAt,
        Schedule = ToDto(plan.Schedule),
        AgentPool = ToDto(plan.AgentPool),
        Preflight = ToDto(plan.Preflight),
        Payload = plan.Payload,
        State = plan.State,
        NextRunAt = plan.NextRunAt,
        Exceptions = (plan.Exceptions ?? [])
            .Select(exception => ToDto(plan.Id, exception, inputFiles))
            .ToList(),
        InputFilePath = inputFiles?.GetSeriesPath(plan.Id),
        LastTriggeredResetAt = plan.Schedule.Mode == "quotaReset" &&
            plan.LastTriggeredResetAtUtc is { } lastTriggeredResetAtUtc
            ? lastTriggeredResetAtUtc.ToUniversalTime()
            : null,
        PendingQuotaTrigger = ToPendingDto(plan),
        Warnings = ScheduledPlanValidator.GetWarnings(plan)
            .Select(warning => new ScheduledPlanWarningDto
            {
                Field = warning.Field,
                Message = warning.Message,
            })
            .ToList(),
    };

    /// <summary>
    /// Combines the occurrence's own time, name and modification data with plan-level fields, and
    /// converts both occurrence times to UTC. The time zone is omitted for "once" schedules.
    /// </summary>
    public static ScheduledPlanOccurrenceResponse ToOccurrenceResponse(ScheduledPlanOccurrence occurrence)
    {
        var plan = occurrence.Plan;
        return new ScheduledPlanOccurrenceResponse
        {
            PlanId = plan.Id,
            ProjectId = plan.ProjectId,
            OccurrenceAt = occurrence.OccurrenceAt.ToUniversalTime(),
            Name = occurrence.Name,
            Type = plan.Type,
            Enabled = plan.Enabled,
            Icon = plan.Icon,
            Color = plan.Color,
            State = plan.State,
            ScheduleTimeZone = plan.Schedule.Mode == "once" ? null : plan.Schedule.TimeZone,
            Recurrence = ToRecurrenceResponse(plan.Schedule),
            NextRunAt = plan.NextRunAt,
            OriginalAt = occurrence.OriginalAt.ToUniversalTime(),
            IsModified = occurrence.IsModified,
            DayOccurrenceCount = occurrence.DayOccurrenceCount,
        };
    }

    /// <summary>
    /// "once" returns only the mode, and interval rules return only window and interval fields.
    /// Every other rule returns the date and time-of-day fields, with weekday names filled only
    /// when the rule is "weekly".
    /// </summary>
    private static ScheduledPlanRecurrenceResponse ToRecurrenceResponse(PlanSchedule schedule)
    {
        if (schedule.Mode == "once")
        {
            return new ScheduledPlanRecurrenceResponse { Mode = schedule.Mode };
        }

        // Rule is null when there is no Repeat. In that case the schedule falls through to the
        // date branch with an empty weekday list.
        var rule = schedule.Repeat?.Rule.ToLowerInvariant();
        if (IsIntervalRule(rule))
        {
            return new ScheduledPlanRecurrenceResponse
            {
                Mode = schedule.Mode,
                Rule = rule,
                WindowStart = schedule.Repeat!.WindowStart,
                WindowEnd = schedule.Repeat.WindowEnd,
                FirstRunAt = schedule.Repeat.FirstRunAt,
                IntervalMinutes = schedule.Repeat.IntervalMinutes,
            };
        }

        // Repeat is non-null here because rule can only equal "weekly" when Repeat exists.
        var days = string.Equals(rule, "weekly", StringComparison.Ordinal)
            ? WeekdayNames(schedule.Repeat!.Weekdays)
            : [];
        return new ScheduledPlanRecurrenceResponse
        {
            Mode = schedule.Mode,
            Rule = rule,
            Weekdays = days,
            StartDate = schedule.StartDate,
            EndDate = schedule.EndDate,
            TimeOfDay = schedule.TimeOfDay,
        };
    }

    /// <summary>
    /// Trims and ignores case, so " Interval " matches, while null does not.
    /// </summary>
    private static bool IsIntervalRule(string? rule) =>
        string.Equals(rule?.Trim(), "interval", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Drops names that DayOfWeek cannot parse, removes duplicates, and orders the days Monday
    /// first. ((int)day + 6) % 7 maps Monday (1) to 0 and Sunday (0) to 6, so ["sunday", "MONDAY",
    /// "monday"] becomes ["monday", "sunday"]. Enum parsing also accepts numeric strings such as
    /// "3".
    /// </summary>
    private static List<string> WeekdayNames(IEnumerable<string> weekdays) => weekdays
        .Where(weekday => Enum.TryParse<DayOfWeek>(weekday, ignoreCase: true, out _))
        .Select(weekday => Enum.Parse<DayOfWeek>(weekday, ignoreCase: true))
        .Distinct()
        .OrderBy(day => ((int)day + 6) % 7)
        .Select(day => day.ToString().ToLowerInvariant())
        .ToList();

    /// <summary>
    /// A null schedule becomes a default PlanSchedule. Interval rules clear the dates, time of day
    /// and weekdays, and other rules clear the window, first-run and interval fields, so the stored
    /// schedule holds only one rule's data.
    /// </summary>
    private static PlanSchedule ToDomain(ScheduledPlanScheduleDto? schedule)
    {
        if (schedule == null) return new PlanSchedule();

        var intervalRule = IsIntervalRule(schedule.Repeat?.Rule);
        return new PlanSchedule
        {
            Mode = NormalizeMode(schedule.Mode),
            RunAt = schedule.RunAt,
            TimeZone = schedule.TimeZone?.Trim(),
            StartDate = intervalRule ? null : schedule.StartDate?.Trim(),
            EndDate = intervalRule ? null : schedule.EndDate?.Trim(),
            TimeOfDay = intervalRule ? null : schedule.TimeOfDay?.Trim(),
            Repeat = schedule.Repeat == null
                ? null
                : new PlanRepeat
                {
                    Rule = schedule.Repeat.Rule?.Trim().ToLowerInvariant() ?? string.Empty,
                    Weekdays = intervalRule
                        ? []
                        : schedule.Repeat.Weekdays.Select(day => day.Trim().ToLowerInvariant()).ToList(),
                    WindowStart = intervalRule ? schedule.Repeat.WindowStart : null,
                    WindowEnd = intervalRule ? schedule.Repeat.WindowEnd : null,
                    FirstRunAt = intervalRule ? schedule.Repeat.FirstRunAt : null,
                    IntervalMinutes = intervalRule ? schedule.Repeat.IntervalMinutes : null,
                },
            QuotaReset = ToDomain(schedule.QuotaReset),
        };
    }

    /// <summary>
    /// Any casing of "quotaReset" becomes exactly "quotaReset", because this mapper compares the
    /// mode against that spelling. Other modes are lower-cased, and null becomes empty.
    /// </summary>
    private static string NormalizeMode(string? mode)
    {
        var value = mode?.Trim() ?? string.Empty;
        return string.Equals(value, "quotaReset", StringComparison.OrdinalIgnoreCase)
            ? "quotaReset"
            : value.ToLowerInvariant();
    }

    /// <summary>
    /// Window is trimmed and becomes empty when null; thresholds and confirmation flags are copied
    /// unchanged.
    /// </summary>
    private static PlanQuotaReset? ToDomain(ScheduledPlanQuotaResetDto? quotaReset) => quotaReset == null
        ? null
        : new PlanQuotaReset
        {
            Window = quotaReset.Window?.Trim() ?? string.Empty,
            MinRemainingPercent = quotaReset.MinRemainingPercent,
            MaxMinutesBeforeReset = quotaReset.MaxMinutesBeforeReset,
            RequireManualConfirmation = quotaReset.RequireManualConfirmation,
            SkipConfirmationDuringUnattendedHours = quotaReset.SkipConfirmationDuringUnattendedHours,
        };

    private static ScheduledPlanQuotaResetDto? ToDto(PlanQuotaReset? quotaReset) => quotaReset == null
        ? null
        : new ScheduledPlanQuotaResetDto
        {
            Window = quotaReset.Window,
            MinRemainingPercent = quotaReset.MinRemainingPercent,
            MaxMinutesBeforeReset = quotaReset.MaxMinutesBeforeReset,
            RequireManualConfirmation = quotaReset.RequireManualConfirmation,
            SkipConfirmationDuringUnattendedHours = quotaReset.SkipConfirmationDuringUnattendedHours,
        };

    /// <summary>
    /// Returns null unless the mode is quotaReset and a pending trigger exists. Both of its times
    /// are returned in UTC.
    /// </summary>
    private static ScheduledPlanPendingQuotaTriggerDto? ToPendingDto(ScheduledPlan plan) =>
        plan.Schedule.Mode != "quotaReset"
        || plan.PendingQuotaTrigger is not { } pending
            ? null
            : new ScheduledPlanPendingQuotaTriggerDto
            {
                RaisedAt = pending.RaisedAtUtc.ToUniversalTime(),
                WindowResetAt = pending.WindowResetAtUtc.ToUniversalTime(),
            };

    /// <summary>
    /// Clears the date fields again for interval rules, copies the repeat fields as stored, and
    /// includes quota-reset settings only in quotaReset mode. Weekdays is copied into a new list,
    /// so the DTO does not share the domain's list.
    /// </summary>
    private static ScheduledPlanScheduleDto ToDto(PlanSchedule schedule)
    {
        var intervalRule = IsIntervalRule(schedule.Repeat?.Rule);
        return new ScheduledPlanScheduleDto
        {
            Mode = schedule.Mode,
            RunAt = schedule.RunAt,
            TimeZone = schedule.TimeZone,
            StartDate = intervalRule ? null : schedule.StartDate,
            EndDate = intervalRule ? null : schedule.EndDate,
            TimeOfDay = intervalRule ? null : schedule.TimeOfDay,
            Repeat = schedule.Repeat == null
                ? null
                : new ScheduledPlanRepeatDto
                {
                    Rule = schedule.Repeat.Rule,
                    Weekdays = schedule.Repeat.Weekdays.ToList(),
                    WindowStart = schedule.Repeat.WindowStart,
                    WindowEnd = schedule.Repeat.WindowEnd,
                    FirstRunAt = schedule.Repeat.FirstRunAt,
                    IntervalMinutes = schedule.Repeat.IntervalMinutes,
                },
            QuotaReset = schedule.Mode == "quotaReset" ? ToDto(schedule.QuotaReset) : null,
        };
    }

    /// <summary>
    /// The input file path is looked up by plan id and by the occurrence's original time, not by
    /// its overridden run time.
    /// </summary>
    private static ScheduledPlanExceptionResponse ToDto(
        string planId,
        PlanOccurrenceException exception,
        IScheduledPlanInputFiles? inputFiles) => new()
        {
            OriginalAt = exception.OriginalAt.ToUniversalTime(),
            Kind = exception.Kind,
            Override = exception.Override == null ? null : ToDto(exception.Override),
            InputFilePath = inputFiles?.GetOccurrencePath(planId, exception.OriginalAt),
        };

    /// <summary>
    /// Copies the override as stored; the agent pool goes through the same null-preserving
    /// conversion as the plan's own pool.
    /// </summary>
    private static ScheduledPlanOccurrenceOverrideResponse ToDto(PlanOccurrenceOverride occurrenceOverride) => new()
    {
        RunAt = occurrenceOverride.RunAt,
        Name = occurrenceOverride.Name,
        AgentPool = ToDto(occurrenceOverride.AgentPool),
        Payload = occurrenceOverride.Payload,
    };

    /// <summary>
    /// The strategy is lower-cased, while hero ids are only trimmed, so their case is kept. A null
    /// hero id becomes empty.
    /// </summary>
    private static AgentPool? ToDomain(ScheduledPlanAgentPoolDto? pool)
    {
        if (pool == null) return null;
        return new AgentPool
        {
            Strategy = pool.Strategy?.Trim().ToLowerInvariant() ?? string.Empty,
            Agents = pool.Agents.Select(agent => new AgentPoolAgent
            {
                HeroId = agent.HeroId?.Trim() ?? string.Empty,
            }).ToList(),
        };
    }

    /// <summary>
    /// The runtime is lower-cased, and the file path is trimmed and given forward slashes. For
    /// example, "scripts\check.ps1" becomes "scripts/check.ps1".
    /// </summary>
    private static PlanPreflight? ToDomain(ScheduledPlanPreflightDto? preflight)
    {
        if (preflight == null) return null;
        return new PlanPreflight
        {
            Runtime = preflight.Runtime?.Trim().ToLowerInvariant() ?? string.Empty,
            File = preflight.File?.Trim().Replace('\\', '/') ?? string.Empty,
            TimeoutSeconds = preflight.TimeoutSeconds,
        };
    }

    /// <summary>
    /// Returns the stored, already-normalized values without further changes.
    /// </summary>
    private static ScheduledPlanPreflightDto? ToDto(PlanPreflight? preflight)
    {
        if (preflight == null) return null;
        return new ScheduledPlanPreflightDto
        {
            Runtime = preflight.Runtime,
            File = preflight.File,
            TimeoutSeconds = preflight.TimeoutSeconds,
        };
    }

    /// <summary>
    /// Each agent is copied into a new DTO carrying only its hero id.
    /// </summary>
    private static ScheduledPlanAgentPoolDto? ToDto(AgentPool? pool)
    {
        if (pool == null) return null;
        return new ScheduledPlanAgentPoolDto
        {
            Strategy = pool.Strategy,
            Agents = pool.Agents.Select(agent => new ScheduledPlanAgentDto { HeroId = agent.HeroId }).ToList(),
        };
    }
}
