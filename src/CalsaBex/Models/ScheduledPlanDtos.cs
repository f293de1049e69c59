using System.Text.Json;

namespace CalsaBex.Models;

/// <summary>
/// Create or update request for a scheduled plan. Free-text keys are trimmed and lower-cased when
/// mapped to the stored plan.
/// </summary>
public sealed class ScheduledPlanSaveRequest
{
    public string? Type { get; set; }
    public string? Scope { get; set; }
    public string? Name { get; set; }
    public bool Enabled { get; set; } = true;
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public ScheduledPlanScheduleDto? Schedule { get; set; }
    public ScheduledPlanAgentPoolDto? AgentPool { get; set; }
    public ScheduledPlanPreflightDto? Preflight { get; set; }
    public JsonElement Payload { get; set; }
}

/// <summary>
/// Moves or changes one occurrence of a plan, named by its original time.
/// </summary>
public sealed class ScheduledPlanOccurrenceEditRequest
{
    public DateTimeOffset OccurrenceAt { get; set; }
    public DateTimeOffset? RunAt { get; set; }
    public string? Name { get; set; }
    public ScheduledPlanAgentPoolDto? AgentPool { get; set; }
    /// <summary>
    /// Left undefined when the request carries no payload, so the occurrence keeps the plan's.
    /// </summary>
    public JsonElement Payload { get; set; }
}

public sealed class ScheduledPlanScheduleDto
{
    public string? Mode { get; set; }
    public DateTimeOffset? RunAt { get; set; }
    public string? TimeZone { get; set; }
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? TimeOfDay { get; set; }
    public ScheduledPlanRepeatDto? Repeat { get; set; }
    public ScheduledPlanQuotaResetDto? QuotaReset { get; set; }
}

public sealed class ScheduledPlanRepeatDto
{
    public string? Rule { get; set; }
    public List<string> Weekdays { get; set; } = [];
    public DateTimeOffset? WindowStart { get; set; }
    public DateTimeOffset? WindowEnd { get; set; }
    public DateTimeOffset? FirstRunAt { get; set; }
    public int? IntervalMinutes { get; set; }
}

public sealed class ScheduledPlanQuotaResetDto
{
    public string? Window { get; set; }
    public int? MinRemainingPercent { get; set; }
    public int? MaxMinutesBeforeReset { get; set; }
    public bool? RequireManualConfirmation { get; set; }
    public bool? SkipConfirmationDuringUnattendedHours { get; set; }
}

public sealed class ScheduledPlanAgentPoolDto
{
    public string? Strategy { get; set; }
    public List<ScheduledPlanAgentDto> Agents { get; set; } = [];
}

public sealed class ScheduledPlanAgentDto
{
    public string? HeroId { get; set; }
}

public sealed class ScheduledPlanPreflightDto
{
    public string? Runtime { get; set; }
    public string? File { get; set; }
    public int? TimeoutSeconds { get; set; }
}

/// <summary>
/// A stored plan as returned to clients, with its exceptions, input-file paths, quota-reset state
/// and the warnings its definition raises.
/// </summary>
public sealed class ScheduledPlanResponse
{
    public string Id { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Scope { get; set; } = string.Empty;
    public Guid ProjectId { get; set; }
    public string? DefinitionFilePath { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public ScheduledPlanScheduleDto Schedule { get; set; } = new();
    public ScheduledPlanAgentPoolDto? AgentPool { get; set; }
    public ScheduledPlanPreflightDto? Preflight { get; set; }
    public JsonElement Payload { get; set; }
    public string State { get; set; } = string.Empty;
    public DateTimeOffset? NextRunAt { get; set; }
    public List<ScheduledPlanExceptionResponse> Exceptions { get; set; } = [];
    public string? InputFilePath { get; set; }
    public DateTimeOffset? LastTriggeredResetAt { get; set; }
    public ScheduledPlanPendingQuotaTriggerDto? PendingQuotaTrigger { get; set; }
    public List<ScheduledPlanWarningDto> Warnings { get; set; } = [];
}

public sealed class ScheduledPlanExceptionResponse
{
    public DateTimeOffset OriginalAt { get; set; }
    public string Kind { get; set; } = string.Empty;
    public ScheduledPlanOccurrenceOverrideResponse? Override { get; set; }
    public string? InputFilePath { get; set; }
}

public sealed class ScheduledPlanOccurrenceOverrideResponse
{
    public DateTimeOffset? RunAt { get; set; }
    public string? Name { get; set; }
    public ScheduledPlanAgentPoolDto? AgentPool { get; set; }
    public JsonElement? Payload { get; set; }
}

public sealed class ScheduledPlanPendingQuotaTriggerDto
{
    public DateTimeOffset RaisedAt { get; set; }
    public DateTimeOffset WindowResetAt { get; set; }
}

public sealed class ScheduledPlanWarningDto
{
    public string Field { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// One calendar entry: a plan occurrence at its effective time, with the plan's appearance and
/// recurrence and how many occurrences of the plan fall on that day.
/// </summary>
public sealed class ScheduledPlanOccurrenceResponse
{
    public string PlanId { get; set; } = string.Empty;
    public Guid ProjectId { get; set; }
    public DateTimeOffset OccurrenceAt { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public string State { get; set; } = string.Empty;
    public string? ScheduleTimeZone { get; set; }
    public ScheduledPlanRecurrenceResponse Recurrence { get; set; } = new();
    public DateTimeOffset? NextRunAt { get; set; }
    public DateTimeOffset OriginalAt { get; set; }
    public bool IsModified { get; set; }
    public int DayOccurrenceCount { get; set; }
}

public sealed class ScheduledPlanRecurrenceResponse
{
    public string Mode { get; set; } = string.Empty;
    public string? Rule { get; set; }
    public List<string> Weekdays { get; set; } = [];
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? TimeOfDay { get; set; }
    public DateTimeOffset? WindowStart { get; set; }
    public DateTimeOffset? WindowEnd { get; set; }
    public DateTimeOffset? FirstRunAt { get; set; }
    public int? IntervalMinutes { get; set; }
}

/// <summary>
/// A page of calendar entries; NextCursor is null on the last page.
/// </summary>
public sealed class ScheduledPlanOccurrencePageResponse
{
    public DateTimeOffset RangeStart { get; set; }
    public DateTimeOffset RangeEnd { get; set; }
    public string DisplayTimeZone { get; set; } = string.Empty;
    public List<ScheduledPlanOccurrenceResponse> Entries { get; set; } = [];
    public string? NextCursor { get; set; }
}

public sealed class ScheduledPlanRunAcceptedDto
{
    public string PlanId { get; set; } = string.Empty;
}

/// <summary>
/// A plan definition file that could not be read, with the reason.
/// </summary>
public sealed class ScheduledPlanDefinitionProblemDto
{
    public string FilePath { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// The 400 answer for a plan or range that failed validation: a summary and one entry per offending field.
/// </summary>
public sealed class ScheduledPlanValidationProblemDto
{
    public string Error { get; set; } = string.Empty;
    public List<ScheduledPlanValidationErrorDto> Errors { get; set; } = [];
}

public sealed class ScheduledPlanValidationErrorDto
{
    public string Field { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
