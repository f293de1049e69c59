/*
 * Exposes three POST endpoints under api/data-management, hidden from API explorer output, that
 * move a user's data out as a JSON file and back in. Export asks IDataManagementService for an
 * export object, serializes it to indented camelCase JSON and returns it as a UTF-8 file download.
 * Import and validate both take a multipart file, read it whole, deserialize it case-insensitively
 * into ExportDataDto and pass it to the service's validation. Only import then calls the service
 * to apply the data. Failures become 400, 413 or 500 responses, most of them carrying an ErrorDto
 * with a message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for data management operations (export/import).
/// </summary>
[ApiController]
[Route("api/data-management")]
[ApiExplorerSettings(IgnoreApi = true)]
public class DataManagementController : AbpControllerBase
{
    /// <summary>
    /// Does all the data work: building the export object, validating an ExportDataDto and applying
    /// it with the caller's import options.
    /// </summary>
    private readonly IDataManagementService _dataManagementService;
    private readonly ILogger<DataManagementController> _logger;

    /// <summary>
    /// Both dependencies come from dependency injection and are stored unchanged.
    /// </summary>
    public DataManagementController(
        IDataManagementService dataManagementService,
        ILogger<DataManagementController> logger)
    {
        _dataManagementService = dataManagementService;
        _logger = logger;
    }

    /// <summary>
    /// Export all data for the current user.
    /// </summary>
    /// <returns>Export data as JSON file download</returns>
    /// <response code="200">Data exported successfully</response>
    /// <response code="401">User not authenticated</response>
    /// <response code="500">Export failed</response>
    [HttpPost("export")]
    [ProducesResponseType(typeof(FileContentResult), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> ExportDataAsync()
    {
        // Any exception from the service, serialization or encoding falls to the catch below and
        // becomes a 500 whose body carries the exception message.
        try
        {
            _logger.LogInformation("Export request received from user: {UserId}", CurrentUser.Id);

            var exportData = await _dataManagementService.GenerateExportDataAsync();

            // Writes camelCase names, while the import and validate actions read with
            // case-insensitive matching, so a file produced here can be fed back to them without a
            // casing mismatch.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };

            var json = JsonSerializer.Serialize(exportData, options);
            // UTC timestamp to the second, for example tallatia-export-20240101-093000.json; two
            // exports in the same second get the same name.
            var fileName = $"tallatia-export-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json";

            _logger.LogInformation("Export completed successfully. File: {FileName}", fileName);

            // Return file download
            return File(
                Encoding.UTF8.GetBytes(json),
                "application/json",
                fileName
            );
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Export failed for user: {UserId}", CurrentUser.Id);

            return StatusCode(500, new ErrorDto
            {
                Error = $"Export failed: {ex.Message}"
            });
        }
    }

    /// <summary>
    /// Import data from uploaded file.
    /// </summary>
    /// <param name="file">JSON file containing exported data</param>
    /// <param name="options">Import options</param>
    /// <returns>Import result</returns>
    /// <response code="200">Import completed</response>
    /// <response code="400">Invalid file or validation failed</response>
    /// <response code="401">User not authenticated</response>
    /// <response code="413">File too large</response>
    /// <response code="500">Import failed</response>
    [HttpPost("import")]
    [RequestSizeLimit(50_000_000)] // 50MB limit
    [ProducesResponseType(typeof(ImportResultDto), 200)]
    [ProducesResponseType(typeof(ValidationResultDto), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(413)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<ImportResultDto>> ImportDataAsync(
        [FromForm] IFormFile file,
        [FromForm] ImportOptionsDto options)
    {
        // The catches run in order: a JsonException anywhere in this block, mostly from
        // deserialization, gives 400, and anything else gives 500.
        try
        {
            // Validate file
            if (file == null || file.Length == 0)
            {
                // A missing form field or an empty upload is rejected before any reading.
                _logger.LogWarning("Import request received with no file");
                return BadRequest(new ErrorDto { Error = "No file provided" });
            }

            // RequestSizeLimit caps the whole request body, which can stop an oversized request
            // before this runs; this check looks at the file's own Length, so exactly 50,000,000
            // bytes passes and 50,000,001 gets 413.
            if (file.Length > 50_000_000)
            {
                _logger.LogWarning("Import file exceeds size limit: {FileSize} bytes", file.Length);
                return StatusCode(413, new ErrorDto { Error = "File size exceeds 50MB limit" });
            }

            // The file is refused only when both tests fail: data.json sent as text/plain passes
            // on its name, and data.txt sent as application/json passes on its type. The warning
            // logs only the content type.
            if (!file.ContentType.Equals("application/json", StringComparison.OrdinalIgnoreCase)
                && !file.FileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("Import file has invalid content type: {ContentType}", file.ContentType);
                return BadRequest(new ErrorDto { Error = "File must be a JSON file" });
            }

            _logger.LogInformation("Import request received from user: {UserId}, File: {FileName}, Size: {FileSize}",
                CurrentUser.Id, file.FileName, file.Length);

            // Read and parse file
            ExportDataDto? importData;
            // The whole file is read into one string, and disposing the StreamReader also disposes
            // the upload stream.
            using (var stream = new StreamReader(file.OpenReadStream()))
            {
                var jsonContent = await stream.ReadToEndAsync();
                // Malformed JSON throws JsonException, which is caught below; a body that is just
                // the JSON literal null deserializes to null instead and is handled next.
                importData = JsonSerializer.Deserialize<ExportDataDto>(jsonContent, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }

            if (importData == null)
            {
                _logger.LogWarning("Failed to deserialize import file");
                return BadRequest(new ErrorDto { Error = "Invalid JSON format" });
            }

            // Validate, and reject invalid data if required
            var validation = await _dataManagementService.ValidateImportDataAsync(importData);
            // Validation always runs, but it blocks the import only when the data is invalid and
            // the caller set RequireValidation; with RequireValidation false, invalid data still
            // goes on to ApplyImportDataAsync, and valid data is applied either way.
            if (!validation.IsValid && options.RequireValidation)
            {
                _logger.LogWarning("Import validation failed: {ErrorCount} errors, {WarningCount} warnings",
                    validation.Errors.Count, validation.Warnings.Count);

                // Here the 400 body is the ValidationResultDto with its errors and warnings, not
                // an ErrorDto.
                return BadRequest(validation);
            }

            // Apply import
            var result = await _dataManagementService.ApplyImportDataAsync(importData, options);

            _logger.LogInformation(
                "Import completed for user: {UserId}. Success: {Success}, Projects: {ProjectsCreated}, Sessions: {SessionsCreated}",
                CurrentUser.Id, result.Success, result.ProjectsCreated, result.SessionsCreated);

            // A 200 is returned whatever result.Success says, so callers must read Success from
            // the body.
            return Ok(result);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to parse import file");
            return BadRequest(new ErrorDto { Error = $"Invalid JSON format: {ex.Message}" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Import failed for user: {UserId}", CurrentUser.Id);

            return StatusCode(500, new ErrorDto
            {
                Error = $"Import failed: {ex.Message}"
            });
        }
    }

    /// <summary>
    /// Validate import file without applying changes.
    /// </summary>
    /// <param name="file">JSON file containing exported data</param>
    /// <returns>Validation result</returns>
    /// <response code="200">Validation completed</response>
    /// <response code="400">Invalid file</response>
    /// <response code="401">User not authenticated</response>
    /// <response code="413">File too large</response>
    [HttpPost("validate")]
    [RequestSizeLimit(50_000_000)] // 50MB limit
    [ProducesResponseType(typeof(ValidationResultDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(413)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<ValidationResultDto>> ValidateImportDataAsync(
        [FromForm] IFormFile file)
    {
        // Same null, empty and size checks as import, but no content-type or file-name test, no
        // warnings logged for early rejections, and no call that applies data.
        try
        {
            // Validate file
            if (file == null || file.Length == 0)
            {
                return BadRequest(new ErrorDto { Error = "No file provided" });
            }

            if (file.Length > 50_000_000)
            {
                return StatusCode(413, new ErrorDto { Error = "File size exceeds 50MB limit" });
            }

            _logger.LogInformation("Validation request received from user: {UserId}, File: {FileName}",
                CurrentUser.Id, file.FileName);

            // Read and parse file
            ExportDataDto? importData;
            using (var stream = new StreamReader(file.OpenReadStream()))
            {
                var jsonContent = await stream.ReadToEndAsync();
                importData = JsonSerializer.Deserialize<ExportDataDto>(jsonContent, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }

            if (importData == null)
            {
                return BadRequest(new ErrorDto { Error = "Invalid JSON format" });
            }

            // Validate
            var validation = await _dataManagementService.ValidateImportDataAsync(importData);

            _logger.LogInformation(
                "Validation completed for user: {UserId}. IsValid: {IsValid}, Errors: {ErrorCount}, Warnings: {WarningCount}",
                CurrentUser.Id, validation.IsValid, validation.Errors.Count, validation.Warnings.Count);

            // Returns 200 even when IsValid is false, so the verdict is in the body; import
            // instead turns a failed required validation into 400.
            return Ok(validation);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to parse validation file");
            return BadRequest(new ErrorDto { Error = $"Invalid JSON format: {ex.Message}" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Validation failed for user: {UserId}", CurrentUser.Id);

            // Unexpected failures, including those from the service, become 500 with the exception
            // message.
            return StatusCode(500, new ErrorDto
            {
                Error = $"Validation failed: {ex.Message}"
            });
        }
    }
}
