/*
 * Provides JSON export and import of the current user's data over HTTP, with the actual data work
 * left to the data management service. Export asks the service for an export object, serializes it
 * with camelCase names and returns it as a downloadable file. Import and validate both check the
 * uploaded file, read it into memory and deserialize it case-insensitively into the same export
 * shape. Validate stops once the service's validation result is returned. Import may go on to
 * apply the data through the service.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using System.Text.Json;
using Volo.Abp.AspNetCore.Mvc;
using Dto = CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for data export and import operations.
/// </summary>
[ApiController]
[Route("api/data-management")]
[ApiExplorerSettings(IgnoreApi = true)]
[AutoConstructor]
public partial class DataManagementController : AbpControllerBase
{
    private readonly IDataManagementService _dataManagementService;
    private readonly ILogger<DataManagementController> _logger;

    /// <summary>
    /// Exports all user data as a JSON file for download.
    /// </summary>
    /// <returns>JSON file containing all user data</returns>
    [HttpPost("export")]
    [ProducesResponseType(typeof(FileContentResult), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(typeof(Dto.ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<IActionResult> ExportDataAsync()
    {
        try
        {
            _logger.LogInformation("Export request received from user: {UserId}", CurrentUser.Id);

            // The service builds the whole export object before anything is written, so a failure
            // there skips serialization and falls through to the 500 handler.
            var exportData = await _dataManagementService.GenerateExportDataAsync();

            // Serialize to JSON
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            // The camelCase names written here are read back by the import and validate actions
            // through case-insensitive matching, so an exported file maps onto the same properties
            // on import.
            var json = JsonSerializer.Serialize(exportData, options);

            // Generate export filename
            var filename = $"tallatia-export-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json";

            // The name has a fixed prefix and a UTC timestamp formatted as yyyyMMdd-HHmmss. Two
            // exports within the same second get the same name.
            _logger.LogInformation("Export completed successfully. File: {FileName}", filename);

            // Return as file download
            return File(
                System.Text.Encoding.UTF8.GetBytes(json),
                "application/json",
                filename);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Export failed for user: {UserId}", CurrentUser.Id);
            // The exception message is copied into the response body, so the client sees the raw
            // failure text.
            return StatusCode(500, new Dto.ErrorDto { Error = $"Export failed: {ex.Message}" });
        }
    }

    /// <summary>
    /// Imports user data from a JSON file.
    /// </summary>
    /// <param name="file">The JSON file to import</param>
    /// <param name="options">Import options (import mode, validation settings)</param>
    /// <returns>Import result summary</returns>
    [HttpPost("import")]
    [RequestSizeLimit(50_000_000)] // 50MB
    [ProducesResponseType(typeof(ImportResultDto), 200)]
    [ProducesResponseType(typeof(ValidationResultDto), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(413)]
    [ProducesResponseType(typeof(Dto.ErrorDto), 500)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<ImportResultDto>> ImportDataAsync(
        [FromForm] IFormFile file,
        [FromForm] ImportOptionsDto options)
    {
        try
        {
            // An empty or missing file is rejected before the size and type checks, so these
            // return 400 rather than 413.
            if (file == null || file.Length == 0)
            {
                _logger.LogWarning("Import request received with no file");
                return BadRequest(new Dto.ErrorDto { Error = "No file provided" });
            }

            // The request size attribute limits the whole multipart body, including form fields
            // and boundaries. This check applies the same 50,000,000-byte cap to the file alone
            // and returns a JSON error body with the 413.
            if (file.Length > 50_000_000)
            {
                _logger.LogWarning("Import file exceeds size limit: {FileSize} bytes", file.Length);
                return StatusCode(413, new Dto.ErrorDto { Error = "File size exceeds 50MB limit" });
            }

            // Validate file type
            if (!file.ContentType.Equals("application/json", StringComparison.OrdinalIgnoreCase) &&
                !file.FileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                // A file passes if either test matches: for example, a text/plain upload named
                // data.json is accepted. Only a file that fails both is rejected.
                _logger.LogWarning("Import file has invalid content type: {ContentType}", file.ContentType);
                return BadRequest(new Dto.ErrorDto { Error = "File must be a JSON file" });
            }

            _logger.LogInformation(
                "Import request received from user: {UserId}, File: {FileName}, Size: {FileSize}",
                CurrentUser.Id,
                file.FileName,
                file.Length);

            // Read and deserialize file
            ExportDataDto? data;
            // The whole file is read into one string before parsing, so memory use grows with the
            // file size, up to the 50 MB cap.
            using (var stream = new StreamReader(file.OpenReadStream()))
            {
                var json = await stream.ReadToEndAsync();
                data = JsonSerializer.Deserialize<ExportDataDto>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }

            // Malformed JSON throws a JsonException, which the catch below turns into a 400. A
            // null result here comes from a document whose root is the JSON literal null.
            if (data == null)
            {
                _logger.LogWarning("Failed to deserialize import file");
                return BadRequest(new Dto.ErrorDto { Error = "Invalid JSON format" });
            }

            // Validate import data
            var validationResult = await _dataManagementService.ValidateImportDataAsync(data);

            // An invalid result blocks the import only when RequireValidation is set. Otherwise
            // the data is applied despite the errors, and the full validation result is the 400
            // body when it is blocked.
            if (!validationResult.IsValid && options.RequireValidation)
            {
                _logger.LogWarning(
                    "Import validation failed: {ErrorCount} errors, {WarningCount} warnings",
                    validationResult.Errors.Count,
                    validationResult.Warnings.Count);
                return BadRequest(validationResult);
            }

            // Apply import
            var result = await _dataManagementService.ApplyImportDataAsync(data, options);

            _logger.LogInformation(
                "Import completed for user: {UserId}. Success: {Success}, Projects: {ProjectsCreated}, Sessions: {SessionsCreated}",
                CurrentUser.Id,
                result.Success,
                result.ProjectsCreated,
                result.SessionsCreated);

            // A 200 is returned whatever result.Success holds, so callers must check that flag to
            // know whether the import worked.
            return Ok(result);
        }
        catch (JsonException ex)
        {
            // This handler catches any JsonException raised inside the try, including from the
            // service calls, not only from the deserialization above.
            _logger.LogError(ex, "Failed to parse import file");
            return BadRequest(new Dto.ErrorDto { Error = $"Invalid JSON format: {ex.Message}" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Import failed for user: {UserId}", CurrentUser.Id);
            return StatusCode(500, new Dto.ErrorDto { Error = $"Import failed: {ex.Message}" });
        }
    }

    /// <summary>
    /// Validates import data without actually importing.
    /// Useful for conflict detection and preview.
    /// </summary>
    /// <param name="file">The JSON file to validate</param>
    /// <returns>Validation result with conflicts and warnings</returns>
    [HttpPost("validate")]
    [RequestSizeLimit(50_000_000)] // 50MB
    [ProducesResponseType(typeof(ValidationResultDto), 200)]
    [ProducesResponseType(typeof(Dto.ErrorDto), 400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(413)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<ValidationResultDto>> ValidateImportDataAsync(
        [FromForm] IFormFile file)
    {
        try
        {
            // Unlike the import action, this one does no content type or extension check and logs
            // nothing for the early rejections.
            if (file == null || file.Length == 0)
            {
                return BadRequest(new Dto.ErrorDto { Error = "No file provided" });
            }

            if (file.Length > 50_000_000)
            {
                return StatusCode(413, new Dto.ErrorDto { Error = "File size exceeds 50MB limit" });
            }

            _logger.LogInformation(
                "Validation request received from user: {UserId}, File: {FileName}",
                CurrentUser.Id,
                file.FileName);

            // Read and deserialize file
            ExportDataDto? data;
            using (var stream = new StreamReader(file.OpenReadStream()))
            {
                var json = await stream.ReadToEndAsync();
                data = JsonSerializer.Deserialize<ExportDataDto>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }

            if (data == null)
            {
                return BadRequest(new Dto.ErrorDto { Error = "Invalid JSON format" });
            }

            // Validate import data
            var validationResult = await _dataManagementService.ValidateImportDataAsync(data);

            _logger.LogInformation(
                "Validation completed for user: {UserId}. IsValid: {IsValid}, Errors: {ErrorCount}, Warnings: {WarningCount}",
                CurrentUser.Id,
                validationResult.IsValid,
                validationResult.Errors.Count,
                validationResult.Warnings.Count);

            // An invalid result still returns 200. The caller decides from IsValid, Errors and
            // Warnings whether to go on to import.
            return Ok(validationResult);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to parse validation file");
            return BadRequest(new Dto.ErrorDto { Error = $"Invalid JSON format: {ex.Message}" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Validation failed for user: {UserId}", CurrentUser.Id);
            return StatusCode(500, new Dto.ErrorDto { Error = $"Validation failed: {ex.Message}" });
        }
    }
}
