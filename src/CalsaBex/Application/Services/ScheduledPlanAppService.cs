using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Local UI surface for configured scheduled plans. Reads and stores plans
/// through <see cref="IScheduledPlanStore"/>, validates them via
/// <see cref="ScheduledPlanValidator"/>, and starts manual runs through
/// <see cref="IScheduledPlanRunner"/>.
/// </summary>
public sealed partial class ScheduledPlanAppService : IScheduledPlanAppService
{
    // The range may span at most 62 days. 62 days covers a month view with the
    // days bleeding in from the neighbouring months.
    private static readonly TimeSpan MaxOccurrenceRange = TimeSpan.FromDays(62);

    // One page is at most this many occurrence entries.
    private const int OccurrencePageSize = 1000;

    private readonly IScheduledPlanStore _planStore;
    private readonly IScheduledPlanInputFiles _inputFiles;
    private readonly ScheduledPlanValidator _validator;
    private readonly IScheduledPlanRunner _runner;
    private readonly IGrainFactory _grainFactory;
    private readonly IScheduledPlanProjectLookup _projectLookup;
    private readonly IScheduledPlanChangeNotifier _changeNotifier;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ScheduledPlanAppService> _logger;

    public ScheduledPlanAppService(
        IScheduledPlanStore planStore,
        IScheduledPlanInputFiles inputFiles,
        ScheduledPlanValidator validator,
        IScheduledPlanRunner runner,
        IGrainFactory grainFactory,
        IScheduledPlanProjectLookup projectLookup,
        IScheduledPlanChangeNotifier changeNotifier,
        TimeProvider timeProvider,
        ILogger<ScheduledPlanAppService> logger)
    {
        _planStore = planStore;
        _inputFiles = inputFiles;
        _validator = validator;
        _runner = runner;
        _grainFactory = grainFactory;
        _projectLookup = projectLookup;
        _changeNotifier = changeNotifier;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public async Task<List<ScheduledPlanResponse>> List(Guid? projectId, CancellationToken cancellationToken)
    {
        // A requested project that no longer exists (or is not launched in the
        // lobby) is a 404 rather than an empty list that looks like "no plans".
        if (projectId is { } requested && !await _projectLookup.ExistsAsync(requested, cancellationToken))
        {
            throw NotFound();
        }

        var plans = projectId is { } project
            ? await _planStore.ListAsync(project, cancellationToken)
            : await _planStore.ListAsync(cancellationToken);
        return plans.Select(plan => ScheduledPlanMapper.ToResponse(plan, _inputFiles)).ToList();
    }

    public async Task<ScheduledPlanResponse> Get(string id, CancellationToken cancellationToken)
    {
        var plan = await _planStore.FindAsync(id, cancellationToken);
        if (plan == null)
        {
            throw NotFound();
        }

        return ScheduledPlanMapper.ToResponse(plan, _inputFiles);
    }

    public async Task<List<ScheduledPlanDefinitionProblemDto>> ListProblems(
        Guid projectId,
        CancellationToken cancellationToken)
    {
        if (!await _projectLookup.ExistsAsync(projectId, cancellationToken))
        {
            throw NotFound();
        }

        var problems = await _planStore.GetProblemsAsync(projectId, cancellationToken);
        return problems.Select(problem => new ScheduledPlanDefinitionProblemDto
        {
            FilePath = problem.FilePath,
            Message = problem.Message,
        }).ToList();
    }

    public async Task<ScheduledPlanOccurrencePageResponse> ListOccurrences(
        string rangeStart,
        string rangeEnd,
        string displayTimeZone,
        string? cursor,
        Guid? projectId,
        bool? collapseDaily,
        string? asOf,
        CancellationToken cancellationToken)
    {
        var errors = new List<ScheduledPlanValidationError>();

        // The whole query is checked before the position is decoded, so a
        // cursor problem is never hidden behind an unrelated query problem.
        var start = ParseInstant(rangeStart, "rangeStart", errors);
        var end = ParseInstant(rangeEnd, "rangeEnd", errors);
        var zone = ParseDisplayTimeZone(displayTimeZone, errors);
        var asOfInstant = asOf != null ? ParseInstant(asOf, "asOf", errors) : null;

        if (start is { } from && end is { } to)
        {
            // An empty range (end equal to start) is rejected as well as a reversed one.
            if (to <= from)
            {
                errors.Add(new ScheduledPlanValidationError("rangeEnd", "The range end must be after the range start."));
            }
            else if (to - from > MaxOccurrenceRange)
            {
                errors.Add(new ScheduledPlanValidationError("rangeEnd", "The range can span at most 62 days."));
            }
        }

        if (errors.Count > 0)
        {
            throw ValidationProblem(errors);
        }

        ScheduledPlanOccurrenceCursorPosition? position = null;
        // An empty or null cursor means a first page; only a non-empty cursor that fails to decode
        // is an error.
        if (!string.IsNullOrEmpty(cursor) && !ScheduledPlanOccurrenceCursor.TryDecode(cursor, out position))
        {
            throw ValidationProblem(new[] { new ScheduledPlanValidationError("cursor", "The cursor does not belong to this range and time zone.") });
        }

        // The collapse fold is a pure function of (plans, start, end, zone,
        // asOf). Stamping asOf into the query is what keeps a Next page
        // coherent: a second /occurrences call cannot see the days its own
        // request collapsed away. A page without an explicit asOf keeps the
        // one the cursor carries forward; a first page stamps "now" once.
        var collapse = collapseDaily == true;
        // When collapsing, an explicit asOf wins over the cursor's, and "now" is read only when
        // neither exists; without collapsing, asOf stays null so it has no part in the query's
        // equality.
        var queryAsOf = collapse
            ? (asOfInstant ?? position?.Query.AsOf) ?? _timeProvider.GetUtcNow()
            : null as DateTimeOffset?;
        // The earlier error check guarantees start, end and zone are non-null here, since any
        // failed parse adds an error and throws.
        var query = new ScheduledPlanOccurrenceQuery(start!.Value, end!.Value, zone!, collapse, queryAsOf);
        // The rebuilt query must equal the one sealed in the cursor; a different range, zone,
        // collapse flag or asOf means the position indexes a different list.
        if (position != null && position.Query != query)
        {
            throw ValidationProblem(new[] { new ScheduledPlanValidationError("cursor", "The cursor does not belong to this range and time zone.") });
        }

        // The project check comes after query validation, so a malformed query is reported as 400
        // even for a project that does not exist.
        if (projectId is { } requested && !await _projectLookup.ExistsAsync(requested, cancellationToken))
        {
            throw NotFound();
        }

        var plans = projectId is { } project
            ? await _planStore.ListAsync(project, cancellationToken)
            : await _planStore.ListAsync(cancellationToken);

        // The fingerprint is taken over the same filtered plan list that is projected, so a cursor
        // from a project-scoped read only matches another read of that same scope.
        var fingerprint = ScheduledPlanOccurrenceProjector.Fingerprint(plans);
        if (position != null && position.Fingerprint != fingerprint)
        {
            // The plans changed under the cursor – the position no longer
            // means the same thing, so the client re-reads from the start.
            throw ValidationProblem(new[] { new ScheduledPlanValidationError("cursor", "The scheduled plans changed after this page was read. Read the range again.") });
        }

        var occurrences = ScheduledPlanOccurrenceProjector.Project(plans, query.RangeStart, query.RangeEnd);
        if (query.CollapseDaily)
        {
            occurrences = ScheduledPlanOccurrenceProjector.CollapseByPlanAndDay(occurrences, query.DisplayTimeZone, query.AsOf!.Value);
        }

        // Resuming starts after the cursor's exact entry, not at a fixed count, so a page boundary
        // stays put even though the list is re-projected on every call.
        var index = position != null ? IndexAfter(occurrences, position) : 0;
        var page = occurrences.Skip(index).Take(OccurrencePageSize).ToList();
        // hasMore compares against the full projected count, so a range of exactly 1000 entries
        // returns no NextCursor on its first page rather than an empty second page.
        var hasMore = index + page.Count < occurrences.Count;
        var last = page.LastOrDefault();

        return new ScheduledPlanOccurrencePageResponse
        {
            RangeStart = query.RangeStart,
            RangeEnd = query.RangeEnd,
            DisplayTimeZone = query.DisplayTimeZone,
            Entries = page.Select(ScheduledPlanMapper.ToOccurrenceResponse).ToList(),
            NextCursor = hasMore && last != null
                ? ScheduledPlanOccurrenceCursor.Encode(new ScheduledPlanOccurrenceCursorPosition(query, last.OccurrenceAt, last.Plan.Id, fingerprint))
                : null,
        };
    }

    public async Task<ScheduledPlanResponse> Create(ScheduledPlanSaveRequest request, CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow();
        var plan = ScheduledPlanMapper.ToDomain(request, Guid.NewGuid().ToString("D"), now);
        await ValidateAndScheduleAsync(plan, now, cancellationToken);

        // Validation and scheduling run before the save, so an invalid plan never reaches the
        // store and no notification goes out for it.
        var saved = await _planStore.SaveAsync(plan, cancellationToken);
        await NotifyChangedAsync(saved.ProjectId);
        return ScheduledPlanMapper.ToResponse(saved, _inputFiles);
    }

    public async Task<ScheduledPlanResponse> Update(
        string id,
        ScheduledPlanSaveRequest request,
        CancellationToken cancellationToken)
    {
        var existing = await _planStore.FindAsync(id, cancellationToken);
        if (existing == null)
        {
            throw NotFound();
        }
        // The scope decides where the plan's files live and whether it is
        // visible in the global section or under a project. Moving an existing
        // plan between those would orphan its files and not even clean them up,
        // so the scope is fixed at creation.
        if (request.Scope is { } requested
            && !string.Equals(requested.Trim(), existing.Scope, StringComparison.OrdinalIgnoreCase))
        {
            throw ValidationProblem(
            [
                new ScheduledPlanValidationError(
                    "scope",
                    "The scope of an existing plan cannot change. Create a new plan in the other scope instead."),
            ]);
        }

        var now = _timeProvider.GetUtcNow();
        // The existing plan is passed into the mapper so fields the request omits can come from
        // it; scope and project are then forced back regardless of the body.
        var plan = ScheduledPlanMapper.ToDomain(request, id, now, existing);
        // Scope belongs to the RESOURCE, not the body: a client cannot move a
        // project plan out of its project, or move a file outside its own scope
        // subtree, by sending different scopeProjectId/filePath values.
        plan.Scope = existing.Scope;
        plan.ProjectId = existing.ProjectId;
        // Validation sees the existing plan so it can judge the edit against the persisted state.
        await ValidateAndScheduleAsync(plan, now, cancellationToken, existing);

        // ReplaceAsync returns null when the plan vanished between the read above and this write,
        // which maps to the same 404 as a missing id.
        var saved = await _planStore.ReplaceAsync(plan, cancellationToken);
        if (saved == null)
        {
            throw NotFound();
        }
        await NotifyChangedAsync(saved.ProjectId);
        return ScheduledPlanMapper.ToResponse(saved, _inputFiles);
    }

    public async Task Delete(string id, CancellationToken cancellationToken)
    {
        if (!await _planStore.DeleteAsync(id, cancellationToken))
        {
            throw NotFound();
        }

        // Delete gives back no plan, so the project to notify is recovered from the id; ids that
        // do not parse as project plan ids change nothing for any project and send no
        // notification.
        if (ProjectScheduledPlanDefinitionStore.TryParsePlanId(id, out var projectId, out _))
        {
            await NotifyChangedAsync(projectId);
        }
    }

    public async Task<ScheduledPlanResponse> EditOccurrence(
        string id,
        ScheduledPlanOccurrenceEditRequest request,
        CancellationToken cancellationToken)
    {
        var existing = await _planStore.FindAsync(id, cancellationToken);
        if (existing == null)
        {
            throw NotFound();
        }

        var now = _timeProvider.GetUtcNow();
        // The instant is converted to UTC so it matches the stored occurrence keys regardless of
        // the offset the client sent.
        var occurrenceAt = request.OccurrenceAt.ToUniversalTime();
        var errors = ScheduledPlanValidator.ValidateOccurrenceEdit(existing, occurrenceAt, request.RunAt, now).ToList();

        // The materialized occurrence is only validated when the cheap edit checks pass, so a
        // request never gets errors from both stages for the same cause.
        if (errors.Count == 0)
        {
            // Normalize is applied to the plan as read before the mutation; the mutation itself
            // applies the raw override again against the fresh plan.
            var candidateOverride = ScheduledPlanOccurrenceResolver.Normalize(existing, occurrenceAt, ScheduledPlanMapper.ToOverride(request));
            errors.AddRange(
                await _validator.ValidateAsync(
                    ScheduledPlanOccurrenceResolver.Materialize(existing, candidateOverride),
                    now,
                    cancellationToken));
        }

        if (errors.Count > 0)
        {
            throw ValidationProblem(errors);
        }

        // Re-validated inside the mutation: the plan can change between the
        // check above and the write, and an occurrence must never reach the
        // store with a time of day the plan's mode does not place.
        var result = await _planStore.MutateAsync(
            id,
            plan =>
            {
                var fresh = ScheduledPlanValidator.ValidateOccurrenceEdit(plan, occurrenceAt, request.RunAt, now);
                if (fresh.Count == 0)
                {
                    ScheduledPlanOccurrenceResolver.ApplyOccurrenceEdit(plan, occurrenceAt, ScheduledPlanMapper.ToOverride(request));
                    plan.UpdatedAt = now;
                }

                return fresh;
            },
            now,
            cancellationToken);

        return await OccurrenceChangeResultAsync(result);
    }

    public async Task<ScheduledPlanResponse> DeleteOccurrence(
        string id,
        string occurrenceAt,
        CancellationToken cancellationToken)
    {
        var errors = new List<ScheduledPlanValidationError>();
        if (ParseInstant(occurrenceAt, "occurrenceAt", errors) is not { } parsedOriginal)
        {
            throw ValidationProblem(errors);
        }

        // ParseInstant accepts any offset; converting to UTC makes "+02:00" and "Z" forms of the
        // same instant address the same occurrence.
        var originalAt = parsedOriginal.ToUniversalTime();

        var existing = await _planStore.FindAsync(id, cancellationToken);
        if (existing == null)
        {
            throw NotFound();
        }

        var now = _timeProvider.GetUtcNow();
        errors = ScheduledPlanValidator.ValidateOccurrenceDelete(existing, originalAt, now).ToList();
        if (errors.Count > 0)
        {
            throw ValidationProblem(errors);
        }

        var result = await _planStore.MutateAsync(
            id,
            plan =>
            {
                var fresh = ScheduledPlanValidator.ValidateOccurrenceDelete(plan, originalAt, now);
                if (fresh.Count == 0)
                {
                    // Comparing with the pattern keeps the call idempotent: only a missing
                    // exception or one of another kind leads to a write and a new UpdatedAt.
                    var existingException = ScheduledPlanOccurrenceResolver.ExceptionAt(plan, originalAt);
                    // Already deleted: the requested state exists, so the call
                    // succeeds without writing anything.
                    if (existingException is not { Kind: "deleted" })
                    {
                        ScheduledPlanOccurrenceResolver.ApplyOccurrenceDelete(plan, originalAt);
                        plan.UpdatedAt = now;
                    }
                }

                return fresh;
            },
            now,
            cancellationToken);

        return await OccurrenceChangeResultAsync(result);
    }

    public async Task<SessionResponseDto> Run(string id, CancellationToken cancellationToken)
    {
        var plan = await _planStore.FindAsync(id, cancellationToken);
        if (plan == null)
        {
            throw NotFound();
        }

        // Fresh prompt read and rendering (validation included) happen inside
        // the runner, so a broken definition surfaces here as a 400 rather than
        // as a queued session that goes straight to Error with no record.
        try
        {
            return await _runner.RunAsync(plan, trigger: "manual", cancellationToken);
        }
        catch (ScheduledPlanRunException error)
        {
            throw BadRequest(error.Message);
        }
    }

    public async Task<ScheduledPlanRunAcceptedDto> Start(string id, CancellationToken cancellationToken)
    {
        // The plan must be visible right now; a deleted or out-of-scope id is a
        // 404 before anything is scheduled or written.
        var plan = await _planStore.FindAsync(id, cancellationToken);
        if (plan == null)
        {
            throw NotFound();
        }

        try
        {
            // The actual run belongs to the scheduler grain, which renders the
            // plan fresh and writes its sessions. This call only schedules a
            // timer, so it is answered immediately and a request that times out
            // while a model is still running never tears it down.
            await _grainFactory.GetScheduledPlanSchedulerGrain().StartManualRunAsync(plan.Id);
        }
        catch (Exception error)
        {
            _logger.LogError(error, "Scheduled plan {PlanId} could not be handed to the scheduler for a manual run.", plan.Id);
            throw Unavailable("The scheduler is not available. Try again.");
        }

        return new ScheduledPlanRunAcceptedDto
        {
            PlanId = plan.Id,
        };
    }

    public async Task<ScheduledPlanRunAcceptedDto> ConfirmQuotaTrigger(string id, CancellationToken cancellationToken)
    {
        if (await _planStore.FindAsync(id, cancellationToken) == null)
        {
            throw NotFound();
        }

        // TAKE the pending record and schedule the confirmed run ourselves:
        // writing it back for the scheduler's next tick raced both the tick and
        // a persistence-change reload into a duplicate run.
        var record = await _planStore.TakePendingQuotaTriggerAsync(id, _timeProvider.GetUtcNow(), cancellationToken);
        if (record == null)
        {
            // Missing, still unconfirmed, or superseded since the record was
            // read – the client must not be told a run is coming.
            throw Conflict("The quota trigger is no longer waiting for an answer.");
        }

        // Clients are told before the grain call, because the pending record is already gone from
        // the store even if starting the run fails below.
        await NotifyChangedAsync(record.ProjectId);
        try
        {
            await _grainFactory.GetScheduledPlanSchedulerGrain().StartConfirmedRunAsync(record.Id);
        }
        catch (Exception error)
        {
            _logger.LogError(error, "Confirmed quota trigger of scheduled plan {PlanId} could not be handed to the scheduler.", record.Id);
            throw Unavailable("The scheduler is not available. Try again.");
        }

        return new ScheduledPlanRunAcceptedDto
        {
            PlanId = record.Id,
        };
    }

    public async Task<ScheduledPlanResponse> CancelQuotaTrigger(string id, CancellationToken cancellationToken)
    {
        var plan = await _planStore.FindAsync(id, cancellationToken);
        if (plan == null)
        {
            throw NotFound();
        }

        // The plan is read again after clearing so the response shows the cleared state; a delete
        // in between yields a 404.
        await _planStore.ClearPendingQuotaTriggerAsync(id, cancellationToken);
        await NotifyChangedAsync(plan.ProjectId);
        var updated = await _planStore.FindAsync(id, cancellationToken);
        if (updated == null)
        {
            throw NotFound();
        }

        return ScheduledPlanMapper.ToResponse(updated, _inputFiles);
    }

    /// <summary>
    /// Validates <paramref name="plan"/> against its own persisted state (so
    /// edits of a plan whose prompt file predates them are still allowed) and
    /// computes its next run, failing with a 400 when it cannot run.
    /// </summary>
    private async Task ValidateAndScheduleAsync(
        ScheduledPlan plan,
        DateTimeOffset now,
        CancellationToken cancellationToken,
        ScheduledPlan? existing = null)
    {
        var errors = await _validator.ValidateAsync(plan, now, cancellationToken, existing);
        if (errors.Count > 0)
        {
            throw ValidationProblem(errors);
        }

        // Scheduling uses the same "now" the validator saw, so both agree on which runs lie in the
        // past.
        plan.NextRunAt = ScheduledPlanOccurrenceResolver.GetNext(plan, now);

        // A date range can end before now; such a plan has nothing left to run
        // and is rejected rather than persisted as 'scheduled' with no run. A
        // quotaReset plan has no fixed next run (it waits for a window reset
        // signal), so it is exempt.
        if (!plan.NextRunAt.HasValue && plan.Schedule.Mode != "quotaReset")
        {
            throw ValidationProblem(
            [
                new ScheduledPlanValidationError("schedule", "The schedule has no run left after now."),
            ]);
        }

        // Everything the UI creates is live at once.
        plan.State = "scheduled";
    }

    private async Task<ScheduledPlanResponse> OccurrenceChangeResultAsync(ScheduledPlanMutationResult? result)
    {
        if (result == null)
        {
            throw NotFound();
        }

        if (result.Errors.Count > 0)
        {
            throw ValidationProblem(result.Errors);
        }

        await NotifyChangedAsync(result.Plan.ProjectId);
        return ScheduledPlanMapper.ToResponse(result.Plan, _inputFiles);
    }

    /// <summary>
    /// How many occurrences are already behind the position, so the next page
    /// starts right after it. "Behind" is the projector's own total order, and
    /// the cursor is checked against the plans' fingerprint before this runs:
    /// a position that survived that check is always inside some plan's
    /// occurrence set, so the walk always stops at it.
    /// </summary>
    private static int IndexAfter(
        IReadOnlyList<ScheduledPlanOccurrence> occurrences,
        ScheduledPlanOccurrenceCursorPosition position)
    {
        // Linear walk from the start; with Compare as a total order on (instant, plan id), entries
        // equal to the position count as already delivered, so no entry repeats across pages.
        var index = 0;
        while (index < occurrences.Count
               && ScheduledPlanOccurrenceProjector.Compare(
                   occurrences[index].OccurrenceAt,
                   occurrences[index].Plan.Id,
                   position.OccurrenceAt,
                   position.PlanId) <= 0)
        {
            index += 1;
        }

        return index;
    }

    private static DateTimeOffset? ParseInstant(string? text, string field, List<ScheduledPlanValidationError> errors)
    {
        // The regex requires a trailing Z or numeric offset before parsing, because TryParse alone
        // would accept a local time and silently apply the server's zone.
        if (!string.IsNullOrWhiteSpace(text) && OffsetSuffix().IsMatch(text)
            && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var instant))
        {
            return instant;
        }

        errors.Add(new ScheduledPlanValidationError(
            field,
            "Must be an ISO 8601 instant with a UTC offset, such as 2026-05-01T00:00:00Z."));
        return null;
    }

    private static string? ParseDisplayTimeZone(string? text, List<ScheduledPlanValidationError> errors)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            try
            {
                // Canonical id, so the same zone always addresses the same
                // cursor.
                return ScheduledPlanScheduleCalculator.ResolveTimeZone(text).Id;
            }
            catch (ArgumentException)
            {
                // Fall through to the validation error.
            }
        }

        errors.Add(new ScheduledPlanValidationError(
            "displayTimeZone",
            "Display time zone must be a known IANA time zone id."));
        return null;
    }

    private static BusinessException NotFound()
        => new BusinessException("CalsaBex.Grpc.Http404", "Not Found", null, null, LogLevel.Warning);

    private static BusinessException BadRequest(string message)
    {
        // The message is stored both as the exception text and as the "error" data entry the
        // client reads.
        return new BusinessException("CalsaBex.Grpc.Http400", message, null, null, LogLevel.Warning)
            .WithData("error", message);
    }

    /// <summary>
    /// For transient internal failures the client should retry: the scheduler
    /// is unavailable, so the accepted run could not be started. The message is
    /// operational guidance and never carries secret or raw exception text.
    /// </summary>
    private static BusinessException Unavailable(string message)
    {
        return new BusinessException("CalsaBex.Grpc.Http503", message, null, null, LogLevel.Warning)
            .WithData("error", message);
    }

    /// <summary>
    /// For an action that cannot happen in the resource's CURRENT state while
    /// the request itself is well formed – confirming a quota trigger that is
    /// not waiting any more is a lost race, not a bad field.
    /// </summary>
    private static BusinessException Conflict(string message)
    {
        return new BusinessException("CalsaBex.Grpc.Http409", message, null, null, LogLevel.Warning)
            .WithData("error", message);
    }

    private static BusinessException ValidationProblem(IReadOnlyList<ScheduledPlanValidationError> errors)
    {
        // Every field error is returned together under "errors", so the client can mark all bad
        // fields from one response.
        return new BusinessException("CalsaBex.Grpc.Http400", "Scheduled plan is invalid.", null, null, LogLevel.Warning)
            .WithData("error", "Scheduled plan is invalid.")
            .WithData("errors", errors.Select(error => new ScheduledPlanValidationErrorDto
            {
                Field = error.Field,
                Message = error.Message,
            }).ToList());
    }

    /// <summary>
    /// Broadcasts every successful plan change; live clients re-read on receipt.
    /// Also wakes the scheduler grain so a changed schedule is recomputed at
    /// once instead of on its next tick. Both are best-effort: the stored change
    /// is already durable and every client refreshes on its own cadence.
    /// </summary>
    private async Task NotifyChangedAsync(Guid projectId)
    {
        // The scheduler wake-up handles its own failure, so the client notification below is
        // always attempted.
        await NotifySchedulerAsync();
        try
        {
            await _changeNotifier.NotifyScheduledPlansChangedAsync(projectId);
        }
        catch (Exception notificationError)
        {
            _logger.LogWarning(notificationError, "Clients could not be told that the scheduled plans of project {ProjectId} changed.", projectId);
        }
    }

    private async Task NotifySchedulerAsync()
    {
        try
        {
            await _grainFactory.GetScheduledPlanSchedulerGrain().NotifyPlansChangedAsync();
        }
        catch (Exception wakeError)
        {
            // The grain recomputes against the store on its next tick anyway;
            // the wake-up only makes the change take effect without waiting.
            _logger.LogWarning(wakeError, "Scheduler could not be notified of a plan change; the next tick will pick it up.");
        }
    }

    /// <summary>
    /// Accepts "Z", "+02:00" and "+0200"; the match is anchored at the end, so an offset-looking
    /// fragment elsewhere in the text does not count.
    /// </summary>
    [GeneratedRegex("(Z|[+-]\\d{2}:?\\d{2})$", RegexOptions.IgnoreCase)]
    private static partial Regex OffsetSuffix();
}
