/*
 * String and numeric constants for scheduled plans, grouped into one class per setting. They cover
 * agent pool strategy, confirmation skip reason, occurrence kind, preflight runtime and its
 * limits, quota reset window, repeat rule, schedule mode, scope, state, trigger and plan type.
 * String values are lowercase or camelCase, such as "quotaReset".
 */
namespace CalsaBex.Models;

public static class ScheduledPlanAgentPoolStrategies
{
    public const string Random = "random";
}

public static class ScheduledPlanConfirmationSkipReasons
{
    public const string UnattendedHours = "unattendedHours";
}

public static class ScheduledPlanOccurrenceKinds
{
    public const string Deleted = "deleted";
    public const string Modified = "modified";
}

public static class ScheduledPlanPreflightRuntimes
{
    public const string Node = "node";
    public const string Python = "python";
    public const string Bash = "bash";
    /// <summary>
    /// The default of 30 seconds is a tenth of MaxTimeoutSeconds (300), so it sits inside the
    /// allowed range.
    /// </summary>
    public const int DefaultTimeoutSeconds = 30;
    public const int MaxTimeoutSeconds = 300;
    public const int MaxFilePathLength = 260;
}

public static class ScheduledPlanQuotaResetWindows
{
    public const string ClaudeFiveHour = "claudeFiveHour";
}

public static class ScheduledPlanRepeatRules
{
    public const string Daily = "daily";
    public const string Weekly = "weekly";
    public const string Interval = "interval";
}

public static class ScheduledPlanScheduleModes
{
    /// <summary>
    /// Of these modes, only "quotaReset" is camelCase.
    /// </summary>
    public const string Once = "once";
    public const string Recurring = "recurring";
    public const string QuotaReset = "quotaReset";
}

public static class ScheduledPlanScopes
{
    public const string Team = "team";
    public const string Personal = "personal";
}

public static class ScheduledPlanStates
{
    /// <summary>
    /// Same text as ScheduledPlanTriggers.Scheduled, so a bare "scheduled" does not show which set
    /// it came from.
    /// </summary>
    public const string Scheduled = "scheduled";
    public const string Completed = "completed";
}

public static class ScheduledPlanTriggers
{
    public const string Scheduled = "scheduled";
    public const string Manual = "manual";
}

public static class ScheduledPlanTypes
{
    /// <summary>
    /// The CalreroTask value is all lowercase, "hagitask", with no separator.
    /// </summary>
    public const string Proposal = "proposal";
    public const string CalreroTask = "hagitask";
}
