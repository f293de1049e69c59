/*
 * Exposes admin-console HTTP endpoints under api/App that pass each request to one of two
 * application services. The database cleanup service handles memory-database info and
 * archived-session cleanup. The message database management service handles the shard overview,
 * file listing, file detail, validation and deletion. Every action follows the same shape: await
 * one service call, return its result, and on any exception log it and answer 500 with a generic
 * error object. The controller keeps no state beyond its injected fields, so the actions need no
 * particular call order.
 */
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Application.Services;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using Volo.Abp.Application.Dtos;
using System.Threading.Tasks;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for application-level operations including data management and cleanup
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class AppController : ControllerBase
{
    /// <summary>
    /// Injected dependencies; the [AutoConstructor] attribute on this partial class supplies the
    /// constructor that assigns these readonly fields.
    /// </summary>
    private readonly IDatabaseCleanupAppService _databaseCleanupService;
    private readonly ILogger<AppController> _logger;
    private readonly IMessageDatabaseManagementAppService _messageDatabaseManagementAppService;

    /// <summary>
    /// Gets memory database information and statistics for admin console
    /// </summary>
    [HttpGet("database/info")]
    [ProducesResponseType(typeof(DatabaseInfoDto), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<DatabaseInfoDto>> GetDatabaseInfoAsync()
    {
        // Any exception from the service is caught below, so the client receives a fixed message
        // in a 500 body while the exception itself goes only to the log.
        try
        {
            var result = await _databaseCleanupService.GetDatabaseInfoAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving database information");
            return StatusCode(500, new { Error = "An error occurred while retrieving database information" });
        }
    }

    /// <summary>
    /// Cleans up archived sessions from memory database and Orleans persistence.
    /// Used by admin console to perform cleanup operations.
    /// </summary>
    [HttpPost("database/clean-archived")]
    [ProducesResponseType(typeof(CleanArchivedResultDto), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<CleanArchivedResultDto>> CleanArchivedSessionsAsync()
    {
        try
        {
            // Logged before the call so the request is recorded even when the cleanup then throws.
            _logger.LogInformation("Clean archived sessions requested");

            var result = await _databaseCleanupService.CleanArchivedSessionsAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during archived session cleanup");
            // Same fixed-message pattern as above; the client gets no exception detail.
            return StatusCode(500, new { Error = "An error occurred during cleanup" });
        }
    }

    /// <summary>
    /// Gets the paginated message database shard overview used by the Admin Console DB tab.
    /// </summary>
    [HttpGet("message-database/overview")]
    [ProducesResponseType(typeof(MessageDatabaseOverviewDto), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<MessageDatabaseOverviewDto>> GetMessageDatabaseOverviewAsync()
    {
        try
        {
            // Takes no paging input from the request, so any paging the overview has is decided
            // entirely by the service.
            var result = await _messageDatabaseManagementAppService.GetMessageDatabaseOverviewAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving message database overview");
            return StatusCode(500, new { Error = "An error occurred while retrieving message database overview" });
        }
    }

    /// <summary>
    /// Gets the paginated message database file list used by the Admin Console DB files page.
    /// </summary>
    [HttpGet("message-database/files")]
    [ProducesResponseType(typeof(PagedResultDto<MessageDatabaseFileSummaryDto>), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<PagedResultDto<MessageDatabaseFileSummaryDto>>> GetMessageDatabaseFilesAsync(
        [FromQuery] MessageDatabaseFileQueryRequestDto input)
    {
        try
        {
            // The query object is bound from the query string by [FromQuery] and forwarded
            // unchanged; paging and filtering are left to the service.
            var result = await _messageDatabaseManagementAppService.GetMessageDatabaseFilesAsync(input);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving message database files");
            return StatusCode(500, new { Error = "An error occurred while retrieving message database files" });
        }
    }

    /// <summary>
    /// Gets one message database SQLite file detail used by the detailed file page.
    /// </summary>
    [HttpGet("message-database/files/{shardKey}")]
    [ProducesResponseType(typeof(MessageDatabaseFileDetailDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<MessageDatabaseFileDetailDto>> GetMessageDatabaseFileDetailAsync(string shardKey)
    {
        try
        {
            var result = await _messageDatabaseManagementAppService.GetMessageDatabaseFileDetailAsync(shardKey);
            // A null result means the service found no file for this shard key, and it becomes 404
            // rather than a success response; exceptions still map to 500.
            if (result is null)
            {
                return NotFound();
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            // The shard key is passed as a structured log property so a failure can be traced to
            // the specific file.
            _logger.LogError(ex, "Error retrieving message database file detail for shard {ShardKey}", shardKey);
            return StatusCode(500, new { Error = "An error occurred while retrieving message database file detail" });
        }
    }

    /// <summary>
    /// Validates one message database SQLite file without mutating it.
    /// </summary>
    [HttpPost("message-database/files/{shardKey}/validate")]
    [ProducesResponseType(typeof(MessageDatabaseFileValidationResultDto), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<MessageDatabaseFileValidationResultDto>> ValidateMessageDatabaseFileAsync(string shardKey)
    {
        try
        {
            // Unlike the detail action, there is no null-to-404 mapping here; the service's result
            // is passed through as is.
            var result = await _messageDatabaseManagementAppService.ValidateMessageDatabaseFileAsync(shardKey);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating message database file for shard {ShardKey}", shardKey);
            return StatusCode(500, new { Error = "An error occurred while validating message database file" });
        }
    }

    /// <summary>
    /// Deletes one message database SQLite file while refusing an active shard.
    /// </summary>
    [HttpDelete("message-database/files/{shardKey}")]
    [ProducesResponseType(typeof(MessageDatabaseFileDeleteResultDto), 200)]
    [ProducesResponseType(typeof(object), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<MessageDatabaseFileDeleteResultDto>> DeleteMessageDatabaseFileAsync(string shardKey)
    {
        try
        {
            // The controller does not inspect the delete result, so whatever outcome the service
            // reports is sent back inside the success response; only an exception produces 500.
            var result = await _messageDatabaseManagementAppService.DeleteMessageDatabaseFileAsync(shardKey);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting message database file for shard {ShardKey}", shardKey);
            return StatusCode(500, new { Error = "An error occurred while deleting message database file" });
        }
    }
}
