/*
 * Adapts the task-source service to HTTP-facing DTOs. Each public method forwards its request to
 * the injected source service and maps the returned sources, records and plugin diagnostics into
 * response DTOs. Failures become ApiFailure exceptions that carry status 400 and a response body.
 * Add, enable/disable and remove share ToOperationResponse, which throws whenever the result is
 * not successful. An unsuccessful order update throws its full order response instead. Listing and
 * refreshing do no failure translation and only map what the service returns.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public sealed class CalreroTaskSourcesAppService : ICalreroTaskSourcesAppService
{
    private readonly ICalreroTaskSourceService _sourceService;
    private readonly ILogger<CalreroTaskSourcesAppService> _logger;

    public CalreroTaskSourcesAppService(
        ICalreroTaskSourceService sourceService,
        ILogger<CalreroTaskSourcesAppService> logger)
    {
        _sourceService = sourceService;
        _logger = logger;
    }

    /// <summary>
    /// The Map overload used for each element is picked by the element type of Sources and
    /// Diagnostics.
    /// </summary>
    public async Task<CalreroTaskSourceListResponseDto> ListAsync(CancellationToken cancellationToken)
    {
        var result = await _sourceService.ListSourcesAsync(cancellationToken);
        return new CalreroTaskSourceListResponseDto
        {
            Items = result.Sources.Select(Map).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CalreroTaskSourceOperationResponseDto> AddAsync(
        AddCalreroTaskSourceRequestDto request,
        CancellationToken cancellationToken)
    {
        CalreroTaskSourceOperationResult result;
        try
        {
            result = await _sourceService.AddSourceAsync(
                new AddCalreroTaskSourceRequest(request.Path, request.DisplayName),
                cancellationToken);
        }
        catch (Exception ex)
        {
            // Any exception type is caught here, unlike the other operations, which catch only
            // ArgumentException. The exception is logged, and its message is returned with a null
            // source id.
            _logger.LogWarning(ex, "Failed to add CalreroTask source.");
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, Failure(null, ex.Message));
        }

        return ToOperationResponse(result);
    }

    public async Task<CalreroTaskSourceOperationResponseDto> SetEnabledAsync(
        string sourceId,
        CalreroTaskSourceEnabledRequestDto request,
        CancellationToken cancellationToken)
    {
        CalreroTaskSourceOperationResult result;
        try
        {
            result = await _sourceService.SetEnabledAsync(sourceId, request.Enabled, cancellationToken);
        }
        catch (ArgumentException ex)
        {
            // Only ArgumentException is turned into a 400 response. Any other exception propagates
            // unchanged.
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, Failure(sourceId, ex.Message));
        }

        return ToOperationResponse(result);
    }

    public async Task<CalreroTaskSourceOperationResponseDto> RemoveAsync(string sourceId, CancellationToken cancellationToken)
    {
        CalreroTaskSourceOperationResult result;
        try
        {
            result = await _sourceService.RemoveSourceAsync(sourceId, cancellationToken);
        }
        catch (ArgumentException ex)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, Failure(sourceId, ex.Message));
        }

        return ToOperationResponse(result);
    }

    public async Task<CalreroTaskSourceRefreshResponseDto> RefreshAsync(CancellationToken cancellationToken)
    {
        var result = await _sourceService.RefreshAsync(cancellationToken);
        return new CalreroTaskSourceRefreshResponseDto
        {
            Items = result.Sources.Select(Map).ToList(),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    public async Task<CalreroTaskSourceOrderResponseDto> UpdateOrderAsync(
        CalreroTaskSourceOrderRequestDto request,
        CancellationToken cancellationToken)
    {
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

        // The failure body is built before this check, so a rejected order still returns the error
        // text together with the current items and diagnostics.
        if (!result.Succeeded)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, response);
        }

        return response;
    }

    private static CalreroTaskSourceOperationResponseDto ToOperationResponse(CalreroTaskSourceOperationResult result)
    {
        if (!result.Succeeded)
        {
            // When Error is null, a default message is used. The result's diagnostics are kept in
            // the failure body, and the source id is null if the result has no Source.
            throw ApiFailure.Create(
                StatusCodes.Status400BadRequest,
                Failure(result.Source?.Id, result.Error ?? "Source operation failed.", result.Diagnostics));
        }

        return new CalreroTaskSourceOperationResponseDto
        {
            Succeeded = true,
            SourceId = result.Source?.Id,
            Source = result.Source is null ? null : Map(result.Source),
            Diagnostics = result.Diagnostics.Select(Map).ToList()
        };
    }

    private static CalreroTaskSourceOperationResponseDto Failure(
        string? sourceId,
        string error,
        IReadOnlyList<PresetTaskPluginDiagnostic>? diagnostics = null)
    {
        return new CalreroTaskSourceOperationResponseDto
        {
            Succeeded = false,
            SourceId = sourceId,
            Error = error,
            Diagnostics = (diagnostics ?? Array.Empty<PresetTaskPluginDiagnostic>()).Select(Map).ToList()
        };
    }

    private static CalreroTaskSourceDto Map(CalreroTaskSourceProjection projection)
    {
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
    /// Records carry no load state, so this mapping fills in fixed values: kind "folder", always
    /// removable, TaskCount 0 and no diagnostics, with Position left at its default. Status follows
    /// the Enabled flag: an enabled record maps to "Loaded" and a disabled one to "Disabled".
    /// </summary>
    private static CalreroTaskSourceDto Map(CalreroTaskSourceRecord record)
    {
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
            Diagnostics = new List<CalreroTaskSourceDiagnosticDto>()
        };
    }

    /// <summary>
    /// Code, message and path are copied one to one. No other diagnostic data reaches the DTO.
    /// </summary>
    private static CalreroTaskSourceDiagnosticDto Map(PresetTaskPluginDiagnostic diagnostic)
    {
        return new CalreroTaskSourceDiagnosticDto
        {
            Code = diagnostic.Code,
            Message = diagnostic.Message,
            Path = diagnostic.Path
        };
    }
}
