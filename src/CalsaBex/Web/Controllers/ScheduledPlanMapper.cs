using System.Text.Json;
using CalsaBex.Application.Services;
using CalsaBex.Models;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// 计划（服务端类型 scheduledPlan）请求 / 响应 DTO 与领域模型（ScheduledPlan /
/// PlanSchedule / AgentPool）之间的映射。
/// </summary>
public static class ScheduledPlanMapper
{
    /// <summary>
    /// 把保存请求 + 服务端生成的 id / 当前时间折叠为领域模型 ScheduledPlan。
    /// <paramref name="existing"/> 用于 update 时保留 createdAt 与单系列例外。
    /// </summary>
    public static ScheduledPlan ToDomain(
        ScheduledPlanSaveRequest request,
        string id,
        DateTimeOffset now,
        ScheduledPlan? existing)
    {
        // The schedule is built first because the same object is both stored on the plan and
        // passed with the prior exceptions to decide which exceptions carry over.
        var schedule = ToDomain(request.Schedule);
        // On create, existing is null, so CreatedAt and UpdatedAt are both now; on update,
        // CreatedAt keeps its old value. A save always resets State to "scheduled", and a null
        // Scope becomes "team".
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
            Payload = request.Payload,
            State = "scheduled",
            Exceptions = ScheduledPlanOccurrenceResolver.KeepSeriesExceptions(existing?.Exceptions, schedule)
        };
    }

    /// <summary>
    /// 从 payload 解析内联项目引用 <c>projectId</c>；缺失或非法视为不引用（<see cref="Guid.Empty"/>）。
    /// </summary>
    public static Guid ProjectIdOf(JsonElement payload)
    {
        // Every failure path yields Guid.Empty: a non-object payload, an absent key, a non-string
        // value such as {"projectId": 5}, or text that does not parse as a Guid.
        if (payload.ValueKind != JsonValueKind.Object
            || !payload.TryGetProperty("projectId", out var element)
            || element.ValueKind != JsonValueKind.String
            || !Guid.TryParse(element.GetString(), out var id))
        {
            return Guid.Empty;
        }

        return id;
    }

    /// <summary>
    /// A Payload of Undefined means the property was absent from the request and becomes null. A
    /// null name stays null instead of turning into an empty string.
    /// </summary>
    public static PlanOccurrenceOverride ToOverride(ScheduledPlanOccurrenceEditRequest request) => new()
    {
        RunAt = request.RunAt,
        Name = request.Name?.Trim(),
        AgentPool = ToDomain(request.AgentPool),
        Payload = request.Payload.ValueKind == JsonValueKind.Undefined ? null : request.Payload
    };

    /// <summary>
    /// 把领域模型装配成响应 DTO；提供 <paramref name="inputFiles"/> 时附带系列与各例外的输入文件路径。
    /// </summary>
    public static ScheduledPlanResponse ToResponse(ScheduledPlan plan, IScheduledPlanInputFiles? inputFiles = null) => new()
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
        Payload = plan.Payload,
        State = plan.State,
        NextRunAt = plan.NextRunAt,
        Exceptions = (plan.Exceptions ?? new List<PlanOccurrenceException>())
            .Select(exception => ToDto(plan.Id, exception, inputFiles))
            .ToList(),
        InputFilePath = inputFiles?.GetSeriesPath(plan.Id)
    };

    /// <summary>
    /// Occurrence times are converted to UTC, and the schedule time zone is left out for one-off
    /// ("once") plans.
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
            IsModified = occurrence.IsModified
        };
    }

    private static ScheduledPlanRecurrenceResponse ToRecurrenceResponse(PlanSchedule schedule)
    {
        // A one-off plan has no recurrence, so only Mode is filled in.
        if (schedule.Mode == "once")
        {
            return new ScheduledPlanRecurrenceResponse { Mode = schedule.Mode };
        }

        // When Repeat is null, rule is null and isWeekly is false, so Weekdays comes back as an
        // empty list.
        var rule = schedule.Repeat?.Rule.ToLowerInvariant();
        var isWeekly = string.Equals(rule, "weekly", StringComparison.Ordinal);
        return new ScheduledPlanRecurrenceResponse
        {
            Mode = schedule.Mode,
            Rule = rule,
            Weekdays = isWeekly ? WeekdayNames(schedule.Repeat!.Weekdays) : new List<string>(),
            StartDate = schedule.StartDate,
            EndDate = schedule.EndDate,
            TimeOfDay = schedule.TimeOfDay
        };
    }

    /// <summary>
    /// Drops names that do not parse as a DayOfWeek, removes duplicates, and orders from Monday:
    /// ((int)day + 6) % 7 maps Monday (1) to 0 and Sunday (0) to 6. For example, ["sunday",
    /// "Monday", "monday", "funday"] becomes ["monday", "sunday"].
    /// </summary>
    private static List<string> WeekdayNames(IEnumerable<string> weekdays) => weekdays
        .Where(weekday => Enum.TryParse<DayOfWeek>(weekday, true, out _))
        .Select(weekday => Enum.Parse<DayOfWeek>(weekday, true))
        .Distinct()
        .OrderBy(day => ((int)day + 6) % 7)
        .Select(day => day.ToString().ToLowerInvariant())
        .ToList();

    /// <summary>
    /// A missing schedule yields a default PlanSchedule. Weekday strings are only trimmed and
    /// lower-cased here; invalid names are filtered out only when the recurrence response is built.
    /// </summary>
    private static PlanSchedule ToDomain(ScheduledPlanScheduleDto? schedule)
    {
        if (schedule is null)
        {
            return new PlanSchedule();
        }

        return new PlanSchedule
        {
            Mode = schedule.Mode?.Trim().ToLowerInvariant() ?? string.Empty,
            RunAt = schedule.RunAt,
            TimeZone = schedule.TimeZone?.Trim(),
            StartDate = schedule.StartDate?.Trim(),
            EndDate = schedule.EndDate?.Trim(),
            TimeOfDay = schedule.TimeOfDay?.Trim(),
            Repeat = schedule.Repeat is null
                ? null
                : new PlanRepeat
                {
                    Rule = schedule.Repeat.Rule?.Trim().ToLowerInvariant() ?? string.Empty,
                    Weekdays = schedule.Repeat.Weekdays.Select(day => day.Trim().ToLowerInvariant()).ToList()
                }
        };
    }

    /// <summary>
    /// Weekdays is copied with ToList, so the DTO does not share the domain object's list.
    /// </summary>
    private static ScheduledPlanScheduleDto ToDto(PlanSchedule schedule) => new()
    {
        Mode = schedule.Mode,
        RunAt = schedule.RunAt,
        TimeZone = schedule.TimeZone,
        StartDate = schedule.StartDate,
        EndDate = schedule.EndDate,
        TimeOfDay = schedule.TimeOfDay,
        Repeat = schedule.Repeat is null
            ? null
            : new ScheduledPlanRepeatDto
            {
                Rule = schedule.Repeat.Rule,
                Weekdays = schedule.Repeat.Weekdays.ToList()
            }
    };

    /// <summary>
    /// OriginalAt is sent as UTC, and the per-occurrence input file path is looked up from the
    /// exception's OriginalAt.
    /// </summary>
    private static ScheduledPlanExceptionResponse ToDto(string planId, PlanOccurrenceException exception, IScheduledPlanInputFiles? inputFiles) => new()
    {
        OriginalAt = exception.OriginalAt.ToUniversalTime(),
        Kind = exception.Kind,
        Override = exception.Override is null ? null : ToDto(exception.Override),
        InputFilePath = inputFiles?.GetOccurrencePath(planId, exception.OriginalAt)
    };

    private static ScheduledPlanOccurrenceOverrideResponse ToDto(PlanOccurrenceOverride occurrenceOverride) => new()
    {
        RunAt = occurrenceOverride.RunAt,
        Name = occurrenceOverride.Name,
        AgentPool = ToDto(occurrenceOverride.AgentPool),
        Payload = occurrenceOverride.Payload
    };

    /// <summary>
    /// A missing pool stays null. Strategy is lower-cased, and each agent's null hero id becomes an
    /// empty string.
    /// </summary>
    private static AgentPool? ToDomain(ScheduledPlanAgentPoolDto? pool)
    {
        if (pool is null)
        {
            return null;
        }

        return new AgentPool
        {
            Strategy = pool.Strategy?.Trim().ToLowerInvariant() ?? string.Empty,
            Agents = pool.Agents.Select(agent => new AgentPoolAgent
            {
                HeroId = agent.HeroId?.Trim() ?? string.Empty
            }).ToList()
        };
    }

    /// <summary>
    /// Values are copied back unchanged, without normalization.
    /// </summary>
    private static ScheduledPlanAgentPoolDto? ToDto(AgentPool? pool)
    {
        if (pool is null)
        {
            return null;
        }

        return new ScheduledPlanAgentPoolDto
        {
            Strategy = pool.Strategy,
            Agents = pool.Agents.Select(agent => new ScheduledPlanAgentDto { HeroId = agent.HeroId }).ToList()
        };
    }
}
