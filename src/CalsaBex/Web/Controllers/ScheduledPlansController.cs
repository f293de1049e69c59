/*
 * Serves the HTTP API for scheduled plans, with the plan store as the only source of the data it
 * reads and writes. Reads fetch plans and map them to responses. Creates and updates first
 * validate the plan, set its next run and mark it scheduled, then save it and notify the scheduler
 * grain and the project's clients. The occurrence listing expands plans into instants one page at
 * a time, using a cursor tied to the query and to a fingerprint of the plans. Occurrence edits and
 * deletes are checked against a snapshot and then checked again inside the store's mutation.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Services;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Backs the scheduled plan editor: the plan store is the authority,
/// this controller is the definition API over it.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public sealed partial class ScheduledPlansController(
    IScheduledPlanStore planStore,
    IScheduledPlanInputFiles inputFiles,
    ScheduledPlanValidator validator,
    IScheduledPlanRunner runner,
    global::Orleans.IGrainFactory grainFactory,
    IScheduledPlanProjectLookup projectLookup,
    IScheduledPlanChangeNotifier changeNotifier,
    TimeProvider timeProvider,
    ILogger<ScheduledPlansController> logger) : AbpControllerBase
{
    /// <summary>
    /// Lists the plans of one project, or the store's unscoped list when no project
    /// is named. An unknown project is not found.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<ScheduledPlanResponse>), StatusCodes.Status200OK)]
    [Produces("application/json")]
    public async Task<ActionResult<List<ScheduledPlanResponse>>> List([FromQuery] Guid? projectId, CancellationToken cancellationToken)
    {
        if (projectId is { } p && !await projectLookup.ExistsAsync(p, cancellationToken))
        {
            return NotFound();
        }

        // The existence check comes first, so an unknown project answers 404 and never reaches the
        // store's listing.
        var plans = projectId is { } id
            ? await planStore.ListAsync(id, cancellationToken)
            : await planStore.ListAsync(cancellationToken);
        return Ok(plans.Select(plan => Application.Services.ScheduledPlanMapper.ToResponse(plan, inputFiles)).ToList());
    }

    /// <summary>
    /// Loads one scheduled plan.
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ScheduledPlanResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanResponse>> Get(string id, CancellationToken cancellationToken)
    {
        var plan = await planStore.FindAsync(id, cancellationToken);
        // A null from the store is the only not-found case; any plan it returns is mapped with the
        // input file service.
        return plan is null ? NotFound() : Ok(Application.Services.ScheduledPlanMapper.ToResponse(plan, inputFiles));
    }

    /// <summary>
    /// Exposes current validation problems for scheduled plan JSON within one project.
    /// </summary>
    [HttpGet("problems")]
    [ProducesResponseType(typeof(List<ScheduledPlanDefinitionProblemDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<List<ScheduledPlanDefinitionProblemDto>>> ListProblems([FromQuery] Guid projectId, CancellationToken cancellationToken)
    {
        // Unlike List, this action takes a non-nullable project id, so problems are only ever
        // listed for one project that exists.
        if (!await projectLookup.ExistsAsync(projectId, cancellationToken))
        {
            return NotFound();
        }

        var problems = await planStore.GetProblemsAsync(projectId, cancellationToken);
        // Only the file path and message of each problem reach the client.
        return Ok(problems.Select(problem => new ScheduledPlanDefinitionProblemDto
        {
            FilePath = problem.FilePath,
            Message = problem.Message
        }).ToList());
    }

    /// <summary>
    /// Projects plans into the concrete instants that fall within a range,
    /// one page at a time.
    /// </summary>
    [HttpGet("occurrences")]
    [ProducesResponseType(typeof(ScheduledPlanOccurrencePageResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ScheduledPlanValidationProblemDto), StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanOccurrencePageResponse>> ListOccurrences(
        [FromQuery] string rangeStart,
        [FromQuery] string rangeEnd,
        [FromQuery] string displayTimeZone,
        [FromQuery] string? cursor,
        [FromQuery] Guid? projectId,
        CancellationToken cancellationToken)
    {
        // Every parse error goes into one list, so a single 400 can report a bad start, a bad end
        // and an unknown time zone together.
        var errors = new List<ScheduledPlanValidationError>();
        var start = ParseInstant(rangeStart, nameof(rangeStart), errors);
        var end = ParseInstant(rangeEnd, nameof(rangeEnd), errors);
        var timeZone = ParseDisplayTimeZone(displayTimeZone, errors);
        // The range checks run only when both ends parsed. A range of exactly 62 days passes, 62
        // days and one second fails, and an end equal to the start fails.
        if (start is { } from && end is { } to)
        {
            if (to <= from)
            {
                errors.Add(new ScheduledPlanValidationError(nameof(rangeEnd), "The range end must be after the range start."));
            }
            else if (to - from > MaxOccurrenceRange)
            {
                errors.Add(new ScheduledPlanValidationError(nameof(rangeEnd), "The range can span at most 62 days."));
            }
        }

        if (errors.Count > 0)
        {
            return ValidationProblem(errors);
        }

        // With no errors recorded, both instants and the time zone parsed, so the null-forgiving
        // unwraps hold.
        var query = new ScheduledPlanOccurrenceQuery(start!.Value, end!.Value, timeZone);
        ScheduledPlanOccurrenceCursorPosition? cursorPosition = null;
        if (!string.IsNullOrEmpty(cursor))
        {
            // A cursor that fails to decode, or whose stored query differs from this one, is
            // rejected. This check runs before the project lookup, so a bad cursor for an unknown
            // project answers 400, not 404.
            if (!ScheduledPlanOccurrenceCursor.TryDecode(cursor!, out cursorPosition) || cursorPosition.Query != query)
            {
                return ValidationProblem(new[]
                {
                    new ScheduledPlanValidationError(nameof(cursor), "The cursor does not belong to this range and time zone.")
                });
            }
        }

        if (projectId is { } p && !await projectLookup.ExistsAsync(p, cancellationToken))
        {
            return NotFound();
        }

        var plans = projectId is { } scopedProjectId
            ? await planStore.ListAsync(scopedProjectId, cancellationToken)
            : await planStore.ListAsync(cancellationToken);
        // The fingerprint covers the plans just listed. A cursor carries the fingerprint of the
        // page it came from, so a mismatch means the plans changed between pages and the positions
        // may have shifted. The client must restart from the first page. The check applies only
        // when a cursor was given.
        var fingerprint = ScheduledPlanOccurrenceProjector.Fingerprint(plans);
        if (cursorPosition is not null && cursorPosition.Fingerprint != fingerprint)
        {
            return ValidationProblem(new[]
            {
                new ScheduledPlanValidationError(nameof(cursor), "The scheduled plans changed after this page was read. Read the range again.")
            });
        }

        // The full range is projected on every request. Paging only picks a slice of the result.
        var occurrences = ScheduledPlanOccurrenceProjector.Project(plans, query.RangeStart, query.RangeEnd);
        // The first page starts at zero. A later page starts after the last (instant, plan id)
        // pair the earlier page returned, found by key rather than by a stored index.
        var skip = cursorPosition is null ? 0 : IndexAfter(occurrences, cursorPosition);
        var page = occurrences.Skip(skip).Take(OccurrencePageSize).ToList();
        // Example with 2500 occurrences and pages of 1000: the first page has 1000 entries and
        // 1000 < 2500, so there is more. The third page skips 2000 and has 500 entries, and 2500 <
        // 2500 is false, so its NextCursor is null.
        var hasMore = skip + page.Count < occurrences.Count;
        var lastOccurrence = page.LastOrDefault();
        return Ok(new ScheduledPlanOccurrencePageResponse
        {
            RangeStart = query.RangeStart,
            RangeEnd = query.RangeEnd,
            DisplayTimeZone = query.DisplayTimeZone,
            Entries = page.Select(Application.Services.ScheduledPlanMapper.ToOccurrenceResponse).ToList(),
            NextCursor = hasMore && lastOccurrence is not null
                ? ScheduledPlanOccurrenceCursor.Encode(new ScheduledPlanOccurrenceCursorPosition(
                    query,
                    lastOccurrence.OccurrenceAt,
                    lastOccurrence.Plan.Id,
                    fingerprint))
                : null
        });
    }

    /// <summary>
    /// Creates a scheduled plan and notifies the scheduler of it.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ScheduledPlanResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ScheduledPlanValidationProblemDto), StatusCodes.Status400BadRequest)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanResponse>> Create([FromBody] ScheduledPlanSaveRequest request, CancellationToken cancellationToken)
    {
        // One clock reading feeds the mapping, the validation and the next-run computation, so all
        // of them agree on "now".
        var now = timeProvider.GetUtcNow();
        // A new plan gets a hyphenated GUID id ("D" format), and no existing record is passed to
        // the mapper.
        var plan = Application.Services.ScheduledPlanMapper.ToDomain(request, Guid.NewGuid().ToString("D"), now, null);
        // On success this sets NextRunAt and State on the plan before it is saved. On failure it
        // returns the 400 to send back.
        var invalid = await ValidateAndScheduleAsync(plan, now, cancellationToken);
        if (invalid is not null)
        {
            return invalid;
        }

        var saved = await planStore.SaveAsync(plan, cancellationToken);
        // Notification uses the saved record's project id, and only after the save has returned.
        await NotifyChangedAsync(saved.ProjectId);
        return Ok(Application.Services.ScheduledPlanMapper.ToResponse(saved, inputFiles));
    }

    /// <summary>
    /// Replaces an existing scheduled plan; its scope is fixed once created.
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType(typeof(ScheduledPlanResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ScheduledPlanValidationProblemDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanResponse>> Update(string id, [FromBody] ScheduledPlanSaveRequest request, CancellationToken cancellationToken)
    {
        var existing = await planStore.FindAsync(id, cancellationToken);
        if (existing is null)
        {
            return NotFound();
        }
        // A null scope keeps the stored one. Otherwise the scopes are compared after trimming and
        // ignoring case, so " abc " matches a stored "ABC".
        if (request.Scope is not null && !string.Equals(request.Scope.Trim(), existing.Scope, StringComparison.OrdinalIgnoreCase))
        {
            return ValidationProblem(new[]
            {
                new ScheduledPlanValidationError("scope", "The scope of an existing plan cannot change. Create a new plan in the other scope instead.")
            });
        }

        var now = timeProvider.GetUtcNow();
        var plan = Application.Services.ScheduledPlanMapper.ToDomain(request, id, now, existing);
        // Scope and project are always copied from the stored record, whatever the mapper
        // produced, so an update can never move a plan to another project.
        plan.Scope = existing.Scope;
        plan.ProjectId = existing.ProjectId;
        // The existing record goes to the validator too, so it can check the new plan against the
        // old one.
        var invalid = await ValidateAndScheduleAsync(plan, now, cancellationToken, existing);
        if (invalid is not null)
        {
            return invalid;
        }

        // A null result means the plan disappeared between the read above and this replace.
        var saved = await planStore.ReplaceAsync(plan, cancellationToken);
        if (saved is null)
        {
            return NotFound();
        }

        await NotifyChangedAsync(saved.ProjectId);
        return Ok(Application.Services.ScheduledPlanMapper.ToResponse(saved, inputFiles));
    }

    /// <summary>
    /// Deletes a plan and tells the scheduler and clients of its project.
    /// </summary>
    [HttpDelete("{id}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(string id, CancellationToken cancellationToken)
    {
        // DeleteAsync returns false when nothing was removed.
        if (!await planStore.DeleteAsync(id, cancellationToken))
        {
            return NotFound();
        }

        // The record is gone, so the project comes from parsing the plan id. If the id does not
        // parse, neither the scheduler nor the clients are notified, because NotifyChangedAsync
        // does both.
        if (ProjectScheduledPlanDefinitionStore.TryParsePlanId(id, out var deletedProjectId, out _))
        {
            await NotifyChangedAsync(deletedProjectId);
        }
        return NoContent();
    }

    /// <summary>
    /// Overrides one occurrence of a plan.
    /// </summary>
    [HttpPut("{id}/occurrences")]
    [ProducesResponseType(typeof(ScheduledPlanResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ScheduledPlanValidationProblemDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanResponse>> EditOccurrence(string id, [FromBody] ScheduledPlanOccurrenceEditRequest request, CancellationToken cancellationToken)
    {
        var existing = await planStore.FindAsync(id, cancellationToken);
        if (existing is null)
        {
            return NotFound();
        }

        var now = timeProvider.GetUtcNow();
        // The occurrence instant is shifted to offset zero before it is validated and stored.
        var occurrenceAt = request.OccurrenceAt.ToUniversalTime();
        // The cheap occurrence check runs first. Only when it passes is the plan materialized with
        // the edit applied and put through the full validator.
        var errors = ScheduledPlanValidator.ValidateOccurrenceEdit(existing, occurrenceAt, request.RunAt, now).ToList();
        if (errors.Count == 0)
        {
            var edited = ScheduledPlanOccurrenceResolver.Normalize(existing, occurrenceAt, Application.Services.ScheduledPlanMapper.ToOverride(request));
            errors.AddRange(await validator.ValidateAsync(ScheduledPlanOccurrenceResolver.Materialize(existing, edited), now, cancellationToken));
        }

        if (errors.Count > 0)
        {
            return ValidationProblem(errors);
        }

        // Validation above ran against a snapshot that may have changed by now;
        // the mutation re-validates the re-read record and applies nothing when
        // the target is no longer an edit candidate.
        var result = await planStore.MutateAsync(id, plan =>
        {
            // Only the occurrence check runs again on the re-read record, not the full validator.
            // Its errors come back in the mutation result.
            var fresh = ScheduledPlanValidator.ValidateOccurrenceEdit(plan, occurrenceAt, request.RunAt, now);
            if (fresh.Count == 0)
            {
                ScheduledPlanOccurrenceResolver.ApplyOccurrenceEdit(plan, occurrenceAt, Application.Services.ScheduledPlanMapper.ToOverride(request));
                // UpdatedAt moves only when the edit was actually applied.
                plan.UpdatedAt = now;
            }
            return fresh;
        }, now, cancellationToken);
        return await OccurrenceChangeResultAsync(result);
    }

    /// <summary>
    /// Deletes one occurrence of a plan; an occurrence that is already deleted
    /// stays as it is.
    /// </summary>
    [HttpDelete("{id}/occurrences")]
    [ProducesResponseType(typeof(ScheduledPlanResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ScheduledPlanValidationProblemDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanResponse>> DeleteOccurrence(string id, [FromQuery] string occurrenceAt, CancellationToken cancellationToken)
    {
        var errors = new List<ScheduledPlanValidationError>();
        // The query value must pass the same offset-required parsing as the range bounds.
        var parsed = ParseInstant(occurrenceAt, nameof(occurrenceAt), errors);
        if (parsed is not { } at)
        {
            return ValidationProblem(errors);
        }

        var originalAt = at.ToUniversalTime();
        var existing = await planStore.FindAsync(id, cancellationToken);
        if (existing is null)
        {
            return NotFound();
        }

        var now = timeProvider.GetUtcNow();
        // The collection expression replaces the empty parse-error list with the validator's
        // errors.
        errors = [.. ScheduledPlanValidator.ValidateOccurrenceDelete(existing, originalAt, now)];
        if (errors.Count > 0)
        {
            return ValidationProblem(errors);
        }

        var result = await planStore.MutateAsync(id, plan =>
        {
            var fresh = ScheduledPlanValidator.ValidateOccurrenceDelete(plan, originalAt, now);
            if (fresh.Count == 0)
            {
                // Deleting an occurrence that is already deleted changes nothing, not even
                // UpdatedAt. The response is still 200, and clients are still notified.
                var current = ScheduledPlanOccurrenceResolver.ExceptionAt(plan, originalAt);
                if (current is not { Kind: "deleted" })
                {
                    ScheduledPlanOccurrenceResolver.ApplyOccurrenceDelete(plan, originalAt);
                    plan.UpdatedAt = now;
                }
            }
            return fresh;
        }, now, cancellationToken);
        return await OccurrenceChangeResultAsync(result);
    }

    /// <summary>
    /// Returns null on success and a 400 otherwise. As side effects it sets NextRunAt and, when a
    /// next run exists, State. If the next-run check fails, NextRunAt has already been set to null
    /// on the plan.
    /// </summary>
    private async Task<ActionResult<ScheduledPlanResponse>?> ValidateAndScheduleAsync(ScheduledPlan plan, DateTimeOffset now, CancellationToken cancellationToken, ScheduledPlan? existing = null)
    {
        var errors = await validator.ValidateAsync(plan, now, cancellationToken, existing);
        if (errors.Count > 0)
        {
            return ValidationProblem(errors);
        }

        // The next run is computed from the same "now". A null means the schedule has no remaining
        // run, and the plan is refused.
        plan.NextRunAt = ScheduledPlanOccurrenceResolver.GetNext(plan, now);
        if (plan.NextRunAt is null)
        {
            return ValidationProblem(new[]
            {
                new ScheduledPlanValidationError("schedule", "The schedule has no run left after now.")
            });
        }
        // Create and update both reset the state to "scheduled", whatever state an updated plan
        // had before.
        plan.State = "scheduled";
        return null;
    }

    private async Task<ActionResult<ScheduledPlanResponse>> OccurrenceChangeResultAsync(ScheduledPlanMutationResult result)
    {
        // The plan is gone: nothing to describe.
        if (result is null)
        {
            return NotFound();
        }

        // Errors here are the ones the mutation callback returned from its re-check against the
        // current record.
        if (result.Errors.Count > 0)
        {
            return ValidationProblem(result.Errors);
        }

        // Notification also fires for the no-op delete of an occurrence that was already deleted.
        await NotifyChangedAsync(result.Plan.ProjectId);
        return Ok(Application.Services.ScheduledPlanMapper.ToResponse(result.Plan, inputFiles));
    }

    /// <summary>
    /// This limit must stay in step with the "62 days" wording in ListOccurrences' error message.
    /// </summary>
    private static readonly TimeSpan MaxOccurrenceRange = TimeSpan.FromDays(62);

    /// <summary>
    /// Index of the first occurrence that sorts after the cursor position.
    /// </summary>
    private static int IndexAfter(IReadOnlyList<ScheduledPlanOccurrence> occurrences, ScheduledPlanOccurrenceCursorPosition position)
    {
        // A linear scan from the start that counts leading entries ordered at or before the
        // cursor's instant and plan id. It uses the projector's Compare, so equal instants are
        // ordered by plan id.
        var i = 0;
        while (i < occurrences.Count && ScheduledPlanOccurrenceProjector.Compare(occurrences[i].OccurrenceAt, occurrences[i].Plan.Id, position.OccurrenceAt, position.PlanId) <= 0)
        {
            i++;
        }
        return i;
    }

    /// <summary>
    /// The maximum number of entries per occurrence page. The last page may be shorter.
    /// </summary>
    private const int OccurrencePageSize = 1000;

    /// <summary>
    /// Requires the text to end in Z or a ±hh:mm or ±hhmm offset, case-insensitive so a lowercase z
    /// also passes. Without it, DateTimeOffset.TryParse would accept text with no offset and assume
    /// the server's local offset.
    /// </summary>
    [GeneratedRegex(@"(Z|[+-]\d{2}:?\d{2})$", RegexOptions.IgnoreCase)]
    private static partial Regex OffsetSuffix();

    private static DateTimeOffset? ParseInstant(string? text, string field, List<ScheduledPlanValidationError> errors)
    {
        // The offset check runs before parsing. Parsing uses the invariant culture, so the
        // server's culture does not change how dates are read.
        if (!string.IsNullOrWhiteSpace(text) && OffsetSuffix().IsMatch(text) && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
        {
            return value;
        }
        errors.Add(new ScheduledPlanValidationError(field, "Must be an ISO 8601 instant with a UTC offset, such as 2026-05-01T00:00:00Z."));
        return null;
    }

    private static string? ParseDisplayTimeZone(string? text, List<ScheduledPlanValidationError> errors)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            try
            {
                // The response carries the resolved zone's Id rather than the raw query text. Only
                // ArgumentException is treated as an unknown zone; other exceptions propagate.
                return ScheduledPlanScheduleCalculator.ResolveTimeZone(text!).Id;
            }
            catch (ArgumentException)
            {
            }
        }
        errors.Add(new ScheduledPlanValidationError("displayTimeZone", "Display time zone must be a known IANA time zone id."));
        return null;
    }

    private BadRequestObjectResult ValidationProblem(IReadOnlyList<ScheduledPlanValidationError> errors)
    {
        // Every error becomes a field/message pair under one fixed headline in a 400 body.
        return BadRequest(new ScheduledPlanValidationProblemDto
        {
            Error = "Scheduled plan is invalid.",
            Errors = errors.Select(error => new ScheduledPlanValidationErrorDto
            {
                Field = error.Field,
                Message = error.Message
            }).ToList()
        });
    }

    /// <summary>
    /// The scheduler is told first, then the clients. Failures in either are logged and swallowed,
    /// because the store has already changed and the request should still succeed.
    /// </summary>
    private async Task NotifyChangedAsync(Guid projectId)
    {
        await NotifySchedulerAsync();
        try
        {
            await changeNotifier.NotifyScheduledPlansChangedAsync(projectId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Clients could not be told that the scheduled plans of project {ProjectId} changed.", projectId);
        }
    }

    private async Task NotifySchedulerAsync()
    {
        try
        {
            // Any exception from the grain call is logged as an error and not rethrown.
            await grainFactory.GetScheduledPlanSchedulerGrain().NotifyPlansChangedAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "Scheduler could not be notified of a plan change; the next tick will pick it up.");
        }
    }

    /// <summary>
    /// Hands a manual run over to the scheduler and answers that it was accepted.
    /// </summary>
    [HttpPost("{id}/start")]
    [ProducesResponseType(typeof(ScheduledPlanRunAcceptedDto), StatusCodes.Status202Accepted)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
    [Produces("application/json")]
    public async Task<ActionResult<ScheduledPlanRunAcceptedDto>> Start(string id, CancellationToken cancellationToken)
    {
        // Start only hands the plan id to the scheduler grain and answers 202. A failed handoff
        // answers 503 instead of throwing.
        var plan = await planStore.FindAsync(id, cancellationToken);
        if (plan is null)
        {
            return NotFound();
        }

        try
        {
            await grainFactory.GetScheduledPlanSchedulerGrain().StartManualRunAsync(plan.Id);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex,
                "Scheduled plan {PlanId} could not be handed to the scheduler for a manual run.", plan.Id);
            return StatusCode(StatusCodes.Status503ServiceUnavailable, new { error = "The scheduler is not available. Try again." });
        }

        // The 202 confirms only that the scheduler accepted the request, not that the run
        // finished.
        return Accepted(new ScheduledPlanRunAcceptedDto { PlanId = plan.Id });
    }

    /// <summary>
    /// Runs one plan now as a session.
    /// </summary>
    [HttpPost("{id}/run")]
    [ProducesResponseType(typeof(SessionResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [Produces("application/json")]
    public async Task<ActionResult<SessionResponseDto>> Run(string id, CancellationToken cancellationToken)
    {
        var plan = await planStore.FindAsync(id, cancellationToken);
        if (plan is null)
        {
            return NotFound();
        }

        try
        {
            // Unlike Start, the run happens inside this request, with the trigger "manual". Only
            // ScheduledPlanRunException becomes a 400; other exceptions propagate.
            var session = await runner.RunAsync(plan, "manual", cancellationToken);
            return Ok(session);
        }
        catch (ScheduledPlanRunException ex)
        {
            return BadRequest(new { error = ex.Message });
        }
    }
}
