/*
 * Serves HTTP endpoints under api/hagitask-sources that list, add, enable or disable, remove,
 * refresh and reorder CalreroTask sources, handing each call to the injected
 * ICalreroTaskSourceService. Every action turns the service result into response DTOs through the
 * Map overloads, which C# picks by argument type for sources, records and diagnostics. Add, enable
 * and remove share ToActionResult and Failure, so success answers 200 and failure answers 400 with
 * the same body shape. The actions handle exceptions differently. The controller keeps no state of
 * its own beyond its two injected dependencies.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/hagitask-sources")]
[Produces("application/json")]
public sealed class CalreroTaskSourcesController : ControllerBase
{
    /// <summary>
    /// The service performs every operation; the controller only converts between request and
    /// response DTOs and the service's own types.
    /// </summary>
    private readonly ICalreroTaskSourceService _sourceService;
    /// <summary>
    /// Used only in AddAsync's catch block, so failures from the other actions are not logged here.
    /// </summary>
    private readonly ILogger<CalreroTaskSourcesController> _logger;

    public CalreroTaskSourcesController(
        ICalreroTaskSourceService sourceService,
        ILogger<CalreroTaskSourcesController> logger)
    {
        _sourceService = sourceService;
        _logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(typeof(CalreroTaskSourceListResponseDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<CalreroTaskSourceListResponseDto>> ListAsync(CancellationToken cancellationToken)
    {
        // Sources and top-level diagnostics are mapped independently, and each Select(Map)
        // resolves to the Map overload that matches its element type.
        var result = await _sourceService.ListSourcesAsync(cancellationToken);
        return Ok(new CalreroTaskSourceListResponseDto
        {
            Items = result.Sources.Select(Map).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        });
    }

    [HttpPost]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CalreroTaskSourceOperationResponseDto>> AddAsync(
        [FromBody] AddCalreroTaskSourceRequestDto request,
        CancellationToken cancellationToken)
    {
        try
        {
            // The body DTO is unpacked into the service's own request type, and only Path and
            // DisplayName are forwarded.
            var result = await _sourceService.AddSourceAsync(
                new AddCalreroTaskSourceRequest(request.Path, request.DisplayName),
                cancellationToken);
            return ToActionResult(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to add CalreroTask source.");
            // Any exception from adding, not only argument errors, becomes a 400 whose message is
            // the exception text; no source id exists yet, so it is null.
            return BadRequest(Failure(null, ex.Message));
        }
    }

    [HttpPost("{sourceId}/enabled")]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CalreroTaskSourceOperationResponseDto>> SetEnabledAsync(
        string sourceId,
        [FromBody] CalreroTaskSourceEnabledRequestDto request,
        CancellationToken cancellationToken)
    {
        // Only ArgumentException is turned into a 400 here; any other exception propagates out of
        // the action.
        try
        {
            // sourceId comes from the route and Enabled from the body, so the same endpoint both
            // enables and disables; the outcome is then shaped by ToActionResult like add and
            // remove.
            var result = await _sourceService.SetEnabledAsync(sourceId, request.Enabled, cancellationToken);
            return ToActionResult(result);
        }
        catch (ArgumentException ex)
        {
            return BadRequest(Failure(sourceId, ex.Message));
        }
    }

    [HttpDelete("{sourceId}")]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CalreroTaskSourceOperationResponseDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CalreroTaskSourceOperationResponseDto>> RemoveAsync(
        string sourceId,
        CancellationToken cancellationToken)
    {
        // Same rule as enabling: ArgumentException gives a 400 carrying the requested id, other
        // exceptions propagate.
        try
        {
            var result = await _sourceService.RemoveSourceAsync(sourceId, cancellationToken);
            return ToActionResult(result);
        }
        catch (ArgumentException ex)
        {
            return BadRequest(Failure(sourceId, ex.Message));
        }
    }

    [HttpPost("refresh")]
    [ProducesResponseType(typeof(CalreroTaskSourceRefreshResponseDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<CalreroTaskSourceRefreshResponseDto>> RefreshAsync(CancellationToken cancellationToken)
    {
        // Uses the same response shape as listing but takes its data from the service's
        // RefreshAsync. No success flag is checked, so this action answers 200 unless an exception
        // escapes.
        var result = await _sourceService.RefreshAsync(cancellationToken);
        return Ok(new CalreroTaskSourceRefreshResponseDto
        {
            Items = result.Sources.Select(Map).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        });
    }

    [HttpPut("order")]
    [ProducesResponseType(typeof(CalreroTaskSourceOrderResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CalreroTaskSourceOrderResponseDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CalreroTaskSourceOrderResponseDto>> UpdateOrderAsync(
        [FromBody] CalreroTaskSourceOrderRequestDto request,
        CancellationToken cancellationToken)
    {
        // Unlike add, enable and remove, this action has no try/catch, so any exception from the
        // service propagates. Failure is reported only through result.Succeeded and result.Error.
        var result = await _sourceService.UpdateOrderAsync(
            new CalreroTaskSourceOrderRequest(request.SourceIds),
            cancellationToken);
        var response = new CalreroTaskSourceOrderResponseDto
        {
            Succeeded = result.Succeeded,
            Error = result.Error,
            Items = result.Sources.Select(Map).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };

        // A failed reorder still returns the current items and diagnostics in the 400 body, so the
        // client can redraw the list it has.
        return result.Succeeded ? Ok(response) : BadRequest(response);
    }

    /// <summary>
    /// Shared shape for add, enable and remove: success gives 200 with the mapped source, failure
    /// gives 400 with the error and any diagnostics.
    /// </summary>
    private ActionResult<CalreroTaskSourceOperationResponseDto> ToActionResult(CalreroTaskSourceOperationResult result)
    {
        // Worked case: a failed result with Error null and a source whose Id is "a" yields
        // Succeeded false, SourceId "a" and Error "Source operation failed.". On success, SourceId
        // and Source are both null when the service returns no source.
        var response = result.Succeeded
            ? new CalreroTaskSourceOperationResponseDto
            {
                Succeeded = true,
                SourceId = result.Source?.Id,
                Source = result.Source is null ? null : Map(result.Source),
                Diagnostics = result.Diagnostics.Select(Map).ToList()
            }
            : Failure(result.Source?.Id, result.Error ?? "Source operation failed.", result.Diagnostics);

        // The status code follows the same Succeeded flag that chose the body, so a 200 never
        // carries Succeeded false.
        return result.Succeeded ? Ok(response) : BadRequest(response);
    }

    /// <summary>
    /// Diagnostics default to an empty list rather than null, so clients can always iterate them.
    /// </summary>
    private static CalreroTaskSourceOperationResponseDto Failure(
        string? sourceId,
        string error,
        IReadOnlyList<PresetTaskPluginDiagnostic>? diagnostics = null)
    {
        // Source is left unset on failure, so clients get only the id, the error text and the
        // diagnostics.
        return new CalreroTaskSourceOperationResponseDto
        {
            Succeeded = false,
            SourceId = sourceId,
            Error = error,
            Diagnostics = (diagnostics ?? []).Select(Map).ToList()
        };
    }

    private static CalreroTaskSourceDto Map(CalreroTaskSourceProjection projection)
    {
        // Status is the enum member's name as text, for example "Loaded". Nested per-source
        // diagnostics go through the diagnostic overload, just like the top-level ones.
        return new CalreroTaskSourceDto
        {
            Id = projection.Id,
            DisplayName = projection.DisplayName,
            Path = projection.Path,
            SourceKind = projection.SourceKind,
            Enabled = projection.Enabled,
            Removable = projection.Removable,
            Status = projection.Status.ToString(),
            TaskCount = projection.TaskCount,
            Position = projection.Position,
            Diagnostics = projection.Diagnostics.Select(Map).ToList()
        };
    }

    /// <summary>
    /// A bare record carries no scan data, so it is reported as a removable folder with zero tasks
    /// and no diagnostics.
    /// </summary>
    private static CalreroTaskSourceDto Map(CalreroTaskSourceRecord record)
    {
        // Status depends only on Enabled: a record with Enabled false maps to "Disabled", and one
        // with Enabled true maps to "Loaded".
        return new CalreroTaskSourceDto
        {
            Id = record.Id,
            DisplayName = record.DisplayName,
            Path = record.Path,
            SourceKind = "folder",
            Enabled = record.Enabled,
            Removable = true,
            Status = record.Enabled ? CalreroTaskSourceStatus.Loaded.ToString() : CalreroTaskSourceStatus.Disabled.ToString(),
            TaskCount = 0,
            Diagnostics = []
        };
    }

    private static CalreroTaskSourceDiagnosticDto Map(PresetTaskPluginDiagnostic diagnostic)
    {
        // Copies code, message and path field for field, with no filtering or reformatting, so
        // diagnostics reach the client exactly as the service produced them.
        return new CalreroTaskSourceDiagnosticDto
        {
            Code = diagnostic.Code,
            Message = diagnostic.Message,
            Path = diagnostic.Path
        };
    }
}
