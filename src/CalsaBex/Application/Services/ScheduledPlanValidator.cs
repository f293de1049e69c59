/*
 * Checks a scheduled plan and edits to its occurrences, and returns a list of errors, each with a
 * dotted field path, instead of throwing for a bad plan. ValidateAsync runs the top-level field
 * checks and then each section validator in turn. All of them append to one shared list. The
 * payload check runs last because it alone is awaited: it deserializes the JSON payload into the
 * request contract for the plan type and asks the injected lookup whether the project exists. The
 * static occurrence methods share one target check that stops at its first failure. GetWarnings
 * reports problems that do not block a save and may read the file system to look for the preflight
 * script.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.Json;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

/// <summary>
/// Validates a <see cref="ScheduledPlan"/> before it is saved: its schedule,
/// agent pool, preflight and payload, and that its project exists.
/// </summary>
public sealed class ScheduledPlanValidator : ITransientDependency
{
    /// <summary>The plan types that can be saved.</summary>
    private static readonly string[] SupportedTypes = ["proposal", "hagitask"];

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching, so a payload key such as
    /// projectId binds to the contract's ProjectId. One shared instance serves every
    /// deserialization.
    /// </summary>
    private static readonly JsonSerializerOptions PayloadOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Asked only from the payload check; a project it reports as missing ends that check before
    /// target projects are looked at.
    /// </summary>
    private readonly IScheduledPlanProjectLookup _projectLookup;
    /// <summary>
    /// Optional. When none is injected, target project lists in payloads pass without the
    /// cross-project check.
    /// </summary>
    private readonly IScheduledPlanTargetProjectValidator? _targetProjectValidator;

    /// <summary>Longest accepted plan name, in characters.</summary>
    public const int MaxNameLength = 200;

    /// <summary>Shortest accepted repeat interval, in minutes.</summary>
    public const int MinIntervalMinutes = 5;

    /// <summary>
    /// The target project validator defaults to null, so the class can be built with the project
    /// lookup alone.
    /// </summary>
    public ScheduledPlanValidator(
        IScheduledPlanProjectLookup projectLookup,
        IScheduledPlanTargetProjectValidator? targetProjectValidator = null)
    {
        _projectLookup = projectLookup;
        _targetProjectValidator = targetProjectValidator;
    }

    /// <summary>
    /// Reports every problem with <paramref name="plan"/>; an empty list means
    /// the plan is valid. Never throws for a bad plan — every problem comes
    /// back as one error with the dotted field path it came from.
    /// </summary>
    /// <param name="plan">The plan to check.</param>
    /// <param name="now">The instant "not in the past" is judged against.</param>
    /// <param name="existing">
    /// The stored plan being updated; leave null for a new plan. Its project
    /// must be the plan's project.
    /// </param>
    public async Task<IReadOnlyList<ScheduledPlanValidationError>> ValidateAsync(
        ScheduledPlan plan,
        DateTimeOffset now,
        CancellationToken cancellationToken = default,
        ScheduledPlan? existing = null)
    {
        // Only a null plan throws; every other problem is collected in the returned list.
        ArgumentNullException.ThrowIfNull(plan);

        // Every check below appends to this one list and none stops the others, so one call
        // reports problems across all sections at once.
        var errors = new List<ScheduledPlanValidationError>();

        // Ordinal comparison: 'Proposal' in another case, or a null type, is refused.
        if (!SupportedTypes.Contains(plan.Type, StringComparer.Ordinal))
        {
            errors.Add(new ScheduledPlanValidationError("type", "Plan type must be 'proposal' or 'hagitask'."));
        }

        // Exact, case-sensitive match; a null scope fails the pattern too.
        if (plan.Scope is not ("team" or "personal"))
        {
            errors.Add(new ScheduledPlanValidationError("scope", "Scope must be 'team' or 'personal'."));
        }

        // A whitespace-only name counts as missing.
        if (string.IsNullOrWhiteSpace(plan.Name))
        {
            errors.Add(new ScheduledPlanValidationError("name", "Plan name is required."));
        }
        else if (plan.Name.Trim().Length > MaxNameLength)
        {
            // Length is measured after trimming, so surrounding spaces do not count toward the
            // limit.
            errors.Add(new ScheduledPlanValidationError(
                "name",
                $"Plan name must be at most {MaxNameLength} characters."));
        }

        // The order of these calls only sets the order of errors in the list, since each section
        // writes its own field paths.
        ValidateAppearance(plan, errors);
        ValidateSchedule(plan.Schedule, now, errors);
        ValidateAgentPool(plan, errors);
        ValidatePreflight(plan, errors);
        // The stored plan is passed on so that the payload's project can be compared with it on an
        // update.
        await ValidatePayloadAsync(plan, errors, cancellationToken, existing);

        return errors;
    }

    /// <summary>
    /// Reports why an occurrence edit cannot be saved.
    /// </summary>
    /// <param name="runAt">
    /// Null when the edit keeps the occurrence where it is, and an instant when
    /// it moves the run.
    /// </param>
    public static IReadOnlyList<ScheduledPlanValidationError> ValidateOccurrenceEdit(
        ScheduledPlan plan,
        DateTimeOffset occurrenceAt,
        DateTimeOffset? runAt,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var errors = new List<ScheduledPlanValidationError>();

        // The target check stops at the first failure. If the occurrence is not a live, future
        // occurrence of a recurring plan, only that single error comes back and the run time is
        // not checked.
        if (!ValidateOccurrenceTarget(plan, occurrenceAt, now, errors))
        {
            return errors;
        }

        // A null runAt means the occurrence keeps its series slot, so that slot is what must still
        // lie ahead. The UTC conversion gives the comparison and the collision lookup one offset.
        var run = (runAt ?? occurrenceAt).ToUniversalTime();
        // A run time equal to now counts as not in the future.
        if (run <= now)
        {
            errors.Add(new ScheduledPlanValidationError("runAt", "The run time must be in the future."));
        }
        else if (ScheduledPlanOccurrenceResolver.IsTaken(plan, run, occurrenceAt))
        {
            // Reached only for a future run time. The resolver gets both the new run time and the
            // original occurrence instant.
            errors.Add(new ScheduledPlanValidationError("runAt", "Another occurrence of this plan already runs at that time."));
        }

        return errors;
    }

    /// <summary>
    /// Reports why an occurrence cannot be deleted: only a missing, foreign or
    /// already-passed one is refused.
    /// </summary>
    public static IReadOnlyList<ScheduledPlanValidationError> ValidateOccurrenceDelete(
        ScheduledPlan plan,
        DateTimeOffset occurrenceAt,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var errors = new List<ScheduledPlanValidationError>();

        // Deleting an occurrence that is already deleted is a no-op the client
        // may replay, so it has to validate rather than be refused as unknown.
        var existing = ScheduledPlanOccurrenceResolver.ExceptionAt(plan, occurrenceAt);
        // Kind is matched exactly against 'deleted'. Any other exception kind, or none at all,
        // falls through to the normal target check.
        if (existing is { Kind: "deleted" })
        {
            return errors;
        }

        // The boolean result is ignored because a delete has no checks after the target.
        ValidateOccurrenceTarget(plan, occurrenceAt, now, errors);
        return errors;
    }

    /// <summary>
    /// Reports problems that do not block the save, stated as warnings the
    /// form shows.
    /// </summary>
    public static IReadOnlyList<ScheduledPlanValidationError> GetWarnings(ScheduledPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var warnings = new List<ScheduledPlanValidationError>();

        // Quota settings count only in quotaReset mode. In other modes ValidateSchedule already
        // refuses them as errors, so they are not warned about again.
        var quotaReset = plan.Schedule.Mode == "quotaReset"
            ? plan.Schedule.QuotaReset
            : null;

        // Skipping confirmation only matters while manual confirmation is on.
        if (quotaReset?.SkipConfirmationDuringUnattendedHours == true
            && quotaReset.RequireManualConfirmation != true)
        {
            warnings.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset.skipConfirmationDuringUnattendedHours",
                "Skipping confirmation during unattended hours has no effect while manual confirmation is off."));
        }

        // This check reads the file system, so its answer depends on the machine the call runs on.
        if (IsPreflightFileMissing(plan))
        {
            warnings.Add(new ScheduledPlanValidationError(
                "preflight.file",
                "The script file was not found in the project."));
        }

        return warnings;
    }

    /// <summary>
    /// True when the plan names a preflight script file that does not exist
    /// under the project it lives in. Skipped when there is no definition path
    /// to resolve the project from.
    /// </summary>
    private static bool IsPreflightFileMissing(ScheduledPlan plan)
    {
        // The path is trimmed first, so a whitespace-only file name behaves like none and gives no
        // warning.
        var file = plan.Preflight?.File?.Trim();
        if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(plan.DefinitionFilePath))
        {
            return false;
        }

        var projectRoot = ProjectRootOfDefinition(plan.DefinitionFilePath);
        if (projectRoot is null)
        {
            // A definition path too shallow to yield a project root is reported as a missing file,
            // not skipped.
            return true;
        }

        // Backslashes become forward slashes before combining, so 'scripts\check.sh' is looked up
        // as 'scripts/check.sh', as the preflight path check normalizes it.
        var path = Path.Combine(projectRoot, file.Replace('\\', '/'));
        return !File.Exists(path);
    }

    /// <summary>
    /// The project root a definition file lives under, recovered by stripping
    /// the fixed definitions folder suffix. Null when the path is too shallow
    /// to hold the full suffix.
    /// </summary>
    private static string? ProjectRootOfDefinition(string definitionFilePath)
    {
        // Starts at the definition file's folder and then climbs one parent per folder segment.
        // For example, with two segments, root/x/y/plan.json goes to root/x/y, then root/x, then
        // root. The loop ends early once GetDirectoryName yields null.
        var directory = Path.GetDirectoryName(definitionFilePath);
        for (var i = 0; i < ProjectScheduledPlanDefinitionStore.FolderSegments.Length && directory is not null; i++)
        {
            directory = Path.GetDirectoryName(directory);
        }

        return directory;
    }

    private static void ValidatePreflight(ScheduledPlan plan, List<ScheduledPlanValidationError> errors)
    {
        var preflight = plan.Preflight;
        // With no preflight there is nothing to check, for either plan type.
        if (preflight is null)
        {
            return;
        }

        // A proposal plan refuses any preflight outright and skips the field checks, so it gets
        // exactly one preflight error.
        if (plan.Type == "proposal")
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight",
                "Preflight checks are available for CalreroTask plans only."));
            return;
        }

        // The runtime is trimmed and lower-cased first, so ' Node ' is accepted. A null runtime
        // stays null and fails the pattern.
        var runtime = preflight.Runtime?.Trim().ToLowerInvariant();
        if (runtime is not ("node" or "python" or "bash"))
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight.runtime",
                "Preflight runtime must be 'node', 'python' or 'bash'."));
        }

        // The file path is checked before the timeout, and its errors do not stop the timeout
        // check.
        ValidatePreflightFile(preflight.File, errors);

        // Only a stated timeout is checked.
        switch (preflight.TimeoutSeconds)
        {
            // Bounds are inclusive: 1 and 300 pass, while 0 and 301 fail.
            case < 1 or > 300:
                errors.Add(new ScheduledPlanValidationError(
                    "preflight.timeoutSeconds",
                    $"The preflight timeout must be a whole number of seconds from 1 to {300}."));
                break;
        }
    }

    private static void ValidatePreflightFile(string? file, List<ScheduledPlanValidationError> errors)
    {
        // Null and whitespace-only paths both collapse to empty and get the same error.
        var trimmed = file?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight.file",
                "A preflight needs a script file path."));
            return;
        }

        // The limit applies to the trimmed text, before backslashes are converted.
        if (trimmed.Length > 260)
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight.file",
                $"The script file path must be at most {260} characters."));
            return;
        }

        // The path stays inside the project: relative, with no '..' segment
        // to climb out through.
        var normalized = trimmed.Replace('\\', '/');
        // Three independent tests: a leading slash; a drive-letter prefix, checked by hand so
        // 'C:tools/a.sh' is refused on any operating system; and the platform's own rooted-path
        // test.
        if (normalized.StartsWith('/')
            || (normalized.Length >= 2 && char.IsAsciiLetter(normalized[0]) && normalized[1] == ':')
            || Path.IsPathRooted(normalized))
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight.file",
                "The script file path must be relative to the project root."));
            return;
        }

        // Only whole '..' segments are refused: 'a/../b.sh' fails, while 'a..b.sh' passes.
        if (normalized.Split('/').Contains(".."))
        {
            errors.Add(new ScheduledPlanValidationError(
                "preflight.file",
                "The script file path must not contain '..'."));
        }
    }

    /// <summary>
    /// Checks recurring mode, membership in the series, not deleted, and an effective time still
    /// ahead, in that order. It adds exactly one error and returns false at the first condition
    /// that fails, so callers can stop there.
    /// </summary>
    private static bool ValidateOccurrenceTarget(
        ScheduledPlan plan,
        DateTimeOffset occurrenceAt,
        DateTimeOffset now,
        List<ScheduledPlanValidationError> errors)
    {
        if (plan.Schedule.Mode != "recurring")
        {
            errors.Add(new ScheduledPlanValidationError(
                "occurrenceAt",
                "The plan is not recurring, so it has no occurrences to change."));
            return false;
        }

        if (!ScheduledPlanOccurrenceResolver.IsSeriesOccurrence(plan.Schedule, occurrenceAt))
        {
            errors.Add(new ScheduledPlanValidationError(
                "occurrenceAt",
                "The instant is not an occurrence of this plan."));
            return false;
        }

        var existing = ScheduledPlanOccurrenceResolver.ExceptionAt(plan, occurrenceAt);
        if (existing is { Kind: "deleted" })
        {
            errors.Add(new ScheduledPlanValidationError(
                "occurrenceAt",
                "This occurrence was deleted."));
            return false;
        }

        // Whether the occurrence has passed is judged on the resolver's effective instant for it,
        // not on occurrenceAt directly.
        var effective = ScheduledPlanOccurrenceResolver.EffectiveInstant(plan, occurrenceAt);
        if (effective <= now)
        {
            errors.Add(new ScheduledPlanValidationError(
                "occurrenceAt",
                "The occurrence has already passed."));
            return false;
        }

        return true;
    }

    private static void ValidateAppearance(ScheduledPlan plan, List<ScheduledPlanValidationError> errors)
    {
        // An empty value is allowed, but a typed one must have the right shape.
        if (ScheduledPlanAppearance.Normalize(plan.Icon) is not null
            && !ScheduledPlanAppearance.IsIconShape(plan.Icon))
        {
            errors.Add(new ScheduledPlanValidationError(
                "icon",
                "Icon must be a Lucide reference: lucide: followed by a lowercase kebab-case name, such as lucide:calendar-clock."));
        }

        // Color follows the same rule as icon: a blank value passes, and a typed one must match
        // the palette shape.
        if (ScheduledPlanAppearance.Normalize(plan.Color) is not null
            && !ScheduledPlanAppearance.IsColorShape(plan.Color))
        {
            errors.Add(new ScheduledPlanValidationError(
                "color",
                "Color must be a palette slot: tone- followed by a number, such as tone-4."));
        }
    }

    private static void ValidateSchedule(
        PlanSchedule? schedule,
        DateTimeOffset now,
        List<ScheduledPlanValidationError> errors)
    {
        // A missing schedule is one error and ends the schedule checks, since every later check
        // reads its fields.
        if (schedule is null)
        {
            errors.Add(new ScheduledPlanValidationError("schedule", "Schedule is required."));
            return;
        }

        // quotaReset mode is judged by its own block alone. Run time, dates and repeat are not
        // looked at.
        if (schedule.Mode == "quotaReset")
        {
            ValidateQuotaReset(schedule.QuotaReset, errors);
            return;
        }

        // For every other mode, an unknown one included, a quota block is refused. The two checks
        // below can add a further error for each confirmation flag set on that same block.
        if (schedule.QuotaReset is not null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset",
                "The quota condition applies only to a schedule with mode 'quotaReset'."));
        }

        // The confirmation gate applies only to quota-reset schedules; a stray
        // value is refused rather than stored and silently ignored.
        if (schedule.QuotaReset?.RequireManualConfirmation == true)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset.requireManualConfirmation",
                "Manual confirmation applies only to a schedule with mode 'quotaReset'."));
        }

        // Same for the unattended-hours carve-out.
        if (schedule.QuotaReset?.SkipConfirmationDuringUnattendedHours == true)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset.skipConfirmationDuringUnattendedHours",
                "Skipping confirmation during unattended hours applies only to a schedule with mode 'quotaReset'."));
        }

        if (schedule.Mode == "once")
        {
            // A one-time plan needs only its run time. Dates, time of day and repeat are not
            // checked for it.
            if (schedule.RunAt is not { } runAt)
            {
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.runAt",
                    "A one-time plan needs a run time."));
                return;
            }

            // A run time equal to now counts as already past.
            if (runAt <= now)
            {
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.runAt",
                    "The one-time run time is already in the past."));
            }

            return;
        }

        // Reached for any mode other than the three known ones, a null mode included.
        if (schedule.Mode != "recurring")
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.mode",
                "Schedule mode must be 'once', 'recurring' or 'quotaReset'."));
            return;
        }

        try
        {
            // The resolver signals a bad zone by throwing ArgumentException. Its message is
            // reported as it stands and the remaining checks still run.
            ScheduledPlanScheduleCalculator.ResolveTimeZone(schedule.TimeZone);
        }
        catch (ArgumentException ex)
        {
            errors.Add(new ScheduledPlanValidationError("schedule.timeZone", ex.Message));
        }

        // An interval repeat has its own fields and skips the date range and time-of-day checks.
        // The rule matches in any letter case, and a null Repeat falls through to the daily/weekly
        // path.
        if (string.Equals(schedule.Repeat?.Rule, "interval", StringComparison.OrdinalIgnoreCase))
        {
            ValidateInterval(schedule.Repeat, now, errors);
            return;
        }

        // Dates must be exactly yyyy-MM-dd. A one-digit month or day fails parsing and is reported
        // as missing.
        var startDate = ParseDate(schedule.StartDate);
        var endDate = ParseDate(schedule.EndDate);

        if (startDate is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.startDate",
                "Start date is required (yyyy-MM-dd)."));
        }

        if (endDate is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.endDate",
                "End date is required (yyyy-MM-dd)."));
        }

        // Compared only when both dates parse; an end on the same day as the start is allowed.
        if (startDate is { } start && endDate is { } end && end < start)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.endDate",
                "End date must not be before the start date."));
        }

        // Two-digit 24-hour time: '09:30' passes, while '9:30' and '24:00' fail.
        if (!TimeOnly.TryParseExact(schedule.TimeOfDay, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.timeOfDay",
                "Time of day must use the HH:mm format."));
        }

        var repeat = schedule.Repeat;
        // A missing repeat ends the checks, since there is no rule or weekday list to read.
        if (repeat is null)
        {
            errors.Add(new ScheduledPlanValidationError("schedule.repeat", "A recurring plan needs a repeat rule."));
            return;
        }

        if (string.Equals(repeat.Rule, "weekly", StringComparison.OrdinalIgnoreCase))
        {
            // A weekly rule reports at most one weekday problem: an empty list, or else any entry
            // that is not a DayOfWeek name. Names match in any letter case, so 'Monday' and
            // 'monday' both pass.
            if (repeat.Weekdays.Count == 0)
            {
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.repeat.weekdays",
                    "A weekly plan needs at least one weekday."));
                return;
            }

            if (repeat.Weekdays.Any(day => !Enum.TryParse<DayOfWeek>(day, ignoreCase: true, out _)))
            {
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.repeat.weekdays",
                    "Weekdays must be names such as monday or friday."));
                return;
            }
        }
        else if (!string.Equals(repeat.Rule, "daily", StringComparison.OrdinalIgnoreCase))
        {
            // Any rule other than daily, weekly or interval, in any letter case, is refused. A
            // daily rule needs nothing further.
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.rule",
                "Repeat rule must be 'daily', 'weekly' or 'interval'."));
        }
    }

    /// <summary>
    /// Works in three stages: each field must be present, the fields must relate correctly, and at
    /// least one trigger must remain after now. Each stage runs only if the one before it added no
    /// error.
    /// </summary>
    private static void ValidateInterval(
        PlanRepeat repeat,
        DateTimeOffset now,
        List<ScheduledPlanValidationError> errors)
    {
        if (repeat.WindowStart is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.windowStart",
                "An interval plan needs a window start."));
        }

        if (repeat.WindowEnd is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.windowEnd",
                "An interval plan needs a window end."));
        }

        if (repeat.FirstRunAt is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.firstRunAt",
                "An interval plan needs a first trigger."));
        }

        if (repeat.IntervalMinutes is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.intervalMinutes",
                "An interval plan needs an interval in minutes."));
        }

        // Any missing field ends the check here; each missing one was reported above.
        if (repeat.WindowStart is not { } windowStart
            || repeat.WindowEnd is not { } windowEnd
            || repeat.FirstRunAt is not { } firstRunAt
            || repeat.IntervalMinutes is not { } intervalMinutes)
        {
            return;
        }

        // The relations between the fields are checked only once every field
        // is present.
        var errorsBefore = errors.Count;

        // A start equal to the end is refused, so the window must have positive length.
        if (windowStart >= windowEnd)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.windowEnd",
                "The window end must be after the window start."));
        }

        // The window is half-open: the first run may equal the window start but not the window
        // end.
        if (firstRunAt < windowStart || firstRunAt >= windowEnd)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.firstRunAt",
                "The first trigger must be inside the window: not before the window start and before the window end."));
        }

        // Zero and negative values get the positivity message, 1 to 4 get the minimum message, and
        // 5 or more pass.
        if (intervalMinutes <= 0)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.intervalMinutes",
                "The interval must be a positive number of minutes."));
        }
        else if (intervalMinutes < MinIntervalMinutes)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.intervalMinutes",
                $"The interval must be at least {MinIntervalMinutes} minutes."));
        }

        // The trigger arithmetic below divides by the interval's ticks and assumes an ordered
        // window, so it runs only when none of the checks above failed.
        if (errors.Count != errorsBefore)
        {
            return;
        }

        // A window with no trigger left after now would never run.
        var interval = TimeSpan.FromMinutes(intervalMinutes);
        // Integer division counts whole intervals from the first run to the window end, so the sum
        // below is the last trigger that does not pass the end. Example: first run 09:00, end
        // 10:00, interval 25 minutes gives 60/25 = 2 and a last trigger of 09:50. With now at
        // 09:55 the plan is refused; at 09:45 it passes.
        var triggers = (windowEnd - firstRunAt).Ticks / interval.Ticks;
        if (firstRunAt + TimeSpan.FromTicks(triggers * interval.Ticks) <= now)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.repeat.windowEnd",
                "No trigger is left after the current time: the window has already ended."));
        }
    }

    private static void ValidateQuotaReset(
        PlanQuotaReset? quotaReset,
        List<ScheduledPlanValidationError> errors)
    {
        // A quotaReset schedule without its block gets one combined error and no field checks.
        if (quotaReset is null)
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset",
                "A quota-reset plan needs a window, a minimum remaining percentage and a maximum number of minutes."));
            return;
        }

        // Only one exact window value is accepted. The comparison is ordinal, so letter case
        // matters.
        if (!string.Equals(quotaReset.Window, "claudeFiveHour", StringComparison.Ordinal))
        {
            errors.Add(new ScheduledPlanValidationError(
                "schedule.quotaReset.window",
                "Window must be 'claudeFiveHour'."));
        }

        // A null value and an out-of-range value get different messages. Bounds are inclusive, so
        // 1 and 100 pass.
        switch (quotaReset.MinRemainingPercent)
        {
            case null:
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.quotaReset.minRemainingPercent",
                    "The remaining percentage is required."));
                break;
            case < 1 or > 100:
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.quotaReset.minRemainingPercent",
                    "The remaining percentage must be a whole number from 1 to 100."));
                break;
        }

        // Same pattern as the percentage, with inclusive bounds of 1 to 300 minutes.
        switch (quotaReset.MaxMinutesBeforeReset)
        {
            case null:
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.quotaReset.maxMinutesBeforeReset",
                    "The minutes before the reset are required."));
                break;
            case < 1 or > 300:
                errors.Add(new ScheduledPlanValidationError(
                    "schedule.quotaReset.maxMinutesBeforeReset",
                    "The minutes before the reset must be a whole number from 1 to 300."));
                break;
        }
    }

    private static void ValidateAgentPool(ScheduledPlan plan, List<ScheduledPlanValidationError> errors)
    {
        var pool = plan.AgentPool;
        // A CalreroTask plan must have a non-empty pool. A proposal may omit the pool, but a pool it
        // does give is checked the same way.
        if (plan.Type == "hagitask")
        {
            // For hagitask, an absent or empty pool gives one error and stops, so the general
            // empty-pool message below is not added as well.
            if (pool is null || pool.Agents.Count == 0)
            {
                errors.Add(new ScheduledPlanValidationError(
                    "agentPool",
                    "A CalreroTask plan needs an agent pool with one agent."));
                return;
            }
        }

        if (pool is null)
        {
            return;
        }

        // The strategy matches in any letter case. A null strategy fails and shows as empty quotes
        // in the message.
        if (!string.Equals(pool.Strategy, "random", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add(new ScheduledPlanValidationError(
                "agentPool.strategy",
                $"Unsupported selection strategy '{pool.Strategy}'. Use 'random'."));
        }

        // Exactly one agent passes. Zero agents and two or more get different messages under the
        // same field path.
        if (pool.Agents.Count == 0)
        {
            errors.Add(new ScheduledPlanValidationError("agentPool.agents", "The agent pool needs one agent."));
        }
        else if (pool.Agents.Count > 1)
        {
            errors.Add(new ScheduledPlanValidationError("agentPool.agents", "Only one agent is currently allowed in an agent pool."));
        }

        // Checked whatever the count, so a pool of two with a blank hero id reports both problems.
        if (pool.Agents.Any(agent => string.IsNullOrWhiteSpace(agent.HeroId)))
        {
            errors.Add(new ScheduledPlanValidationError("agentPool.agents", "Each agent needs a hero id."));
        }
    }

    private async Task ValidatePayloadAsync(
        ScheduledPlan plan,
        List<ScheduledPlanValidationError> errors,
        CancellationToken cancellationToken,
        ScheduledPlan? existing)
    {
        // Any payload that is not a JSON object, such as an array or null, stops the payload
        // checks, since there is nothing to deserialize.
        if (plan.Payload.ValueKind != JsonValueKind.Object)
        {
            errors.Add(new ScheduledPlanValidationError("payload", "The plan inputs must be a JSON object."));
            return;
        }

        // Image attachments are not available in plan mode; anything but null
        // or an empty array is rejected.
        if (plan.Payload.TryGetProperty("draftImageRefs", out var draftImageRefs)
            && draftImageRefs.ValueKind != JsonValueKind.Null
            && (draftImageRefs.ValueKind != JsonValueKind.Array || draftImageRefs.GetArrayLength() != 0))
        {
            errors.Add(new ScheduledPlanValidationError(
                "payload.draftImageRefs",
                "Image attachments are not available in plan mode."));
        }

        // The raw JSON is read again into the contract that matches the plan type, so the same
        // payload is judged by different rules per type.
        var rawPayload = plan.Payload.GetRawText();
        // Both are set by whichever branch runs. The default branch returns, so they always hold a
        // value below.
        List<TargetProjectReferenceDto>? targetProjects;
        Guid projectId;

        switch (plan.Type)
        {
            case "proposal":
            {
                // A shape mismatch has already been recorded by TryDeserialize. With no request
                // there is nothing further to check.
                if (TryDeserialize<CreateSessionRequest>(rawPayload, errors) is not { } request)
                {
                    return;
                }

                ValidateDataAnnotations(request, errors);

                // The repository scope is optional. When it is present, its own validator returns
                // a message or null, and a message is reported under the payload path.
                if (request.TargetRepositoryScope is not null)
                {
                    var scopeError = TargetRepositoryScopeDto.Validate(
                        request.TargetRepositoryScope,
                        "targetRepositoryScope");
                    if (scopeError is not null)
                    {
                        errors.Add(new ScheduledPlanValidationError("payload.targetRepositoryScope", scopeError));
                    }
                }

                targetProjects = request.TargetProjects;
                projectId = request.ProjectId;
                break;
            }
            case "hagitask":
            {
                if (TryDeserialize<CreateCalreroTaskSessionRequest>(rawPayload, errors) is not { } request)
                {
                    return;
                }

                ValidateDataAnnotations(request, errors);

                // At least one of the two ids must be non-blank; the error is attached to
                // presetTaskId.
                if (string.IsNullOrWhiteSpace(request.PresetTaskId) && string.IsNullOrWhiteSpace(request.PromptId))
                {
                    errors.Add(new ScheduledPlanValidationError(
                        "payload.presetTaskId",
                        "A CalreroTask plan needs a presetTaskId or a promptId."));
                }

                targetProjects = request.TargetProjects;
                projectId = request.ProjectId;
                break;
            }
            // An unsupported plan type was already reported at the top level, so the payload is
            // not checked further.
            default:
                return;
        }

        // A stored plan never changes project; a new plan has no stored row to
        // disagree with.
        if (existing is not null && projectId != existing.ProjectId)
        {
            errors.Add(new ScheduledPlanValidationError(
                "payload.projectId",
                "A plan cannot move to another project. Create a new plan in that project instead."));
        }

        // Runs even when the project id differs from the stored plan's, so both errors can appear
        // together. A missing project stops the target project check.
        if (!await _projectLookup.ExistsAsync(projectId, cancellationToken))
        {
            errors.Add(new ScheduledPlanValidationError(
                "payload.projectId",
                $"Project '{projectId}' does not exist."));
            return;
        }

        // Skipped for an absent or empty target list, and when no target validator was injected.
        // The validator returns a message, or null when there is no issue.
        if (targetProjects is { Count: > 0 } && _targetProjectValidator is not null)
        {
            var issue = await _targetProjectValidator.ValidateAsync(projectId, targetProjects, cancellationToken);
            if (issue is not null)
            {
                errors.Add(new ScheduledPlanValidationError("payload.targetProjects", issue));
            }
        }
    }

    /// <summary>
    /// Deserializes the stored payload into its owning contract. Returns null
    /// and records the error when the payload does not have that shape.
    /// </summary>
    private static T? TryDeserialize<T>(string rawPayload, List<ScheduledPlanValidationError> errors)
        where T : class
    {
        try
        {
            // Only JsonException becomes a validation error, with the serializer's message
            // appended to show where the shape broke. Other exceptions propagate to the caller.
            return JsonSerializer.Deserialize<T>(rawPayload, PayloadOptions);
        }
        catch (JsonException ex)
        {
            errors.Add(new ScheduledPlanValidationError(
                "payload",
                $"The plan inputs do not match the {typeof(T).Name} shape: {ex.Message}"));
            return null;
        }
    }

    /// <summary>
    /// Runs the contract's data annotations and maps each result onto a
    /// field path under the payload.
    /// </summary>
    private static void ValidateDataAnnotations(object request, List<ScheduledPlanValidationError> errors)
    {
        var results = new List<ValidationResult>();
        // validateAllProperties makes every annotation run, not only Required. This call does not
        // walk into nested objects.
        if (Validator.TryValidateObject(request, new ValidationContext(request), results, validateAllProperties: true))
        {
            return;
        }

        foreach (var result in results)
        {
            // Only the first member name is used. A result on ProjectId maps to
            // 'payload.ProjectId', and a result with no member gives 'payload.', which TrimEnd
            // reduces to 'payload'.
            var member = result.MemberNames.FirstOrDefault() ?? string.Empty;
            errors.Add(new ScheduledPlanValidationError(
                $"payload.{member}".TrimEnd('.'),
                result.ErrorMessage ?? "The plan inputs are invalid."));
        }
    }

    /// <summary>
    /// Accepts only exact yyyy-MM-dd with the invariant culture. Null, empty or any other layout
    /// returns null, which callers report as missing.
    /// </summary>
    private static DateOnly? ParseDate(string? value)
        => DateOnly.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed
            : null;
}
