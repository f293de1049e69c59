using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using System.Threading.Tasks;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Controller for aggregated data endpoints
/// Provides hierarchical data including projects and repositories
/// </summary>
[ApiController]
[Route("api/[controller]")]
[AutoConstructor]
public partial class DataAggregationController : AbpControllerBase
{
    /// <summary>
    /// The only dependency. The controller adds no logic of its own beyond passing the result
    /// through.
    /// </summary>
    private readonly IDataAggregationAppService _dataAggregationAppService;

    /// <summary>
    /// Get aggregated data with configurable subtask depth
    /// </summary>
    /// <returns>Aggregated data including all projects</returns>
    /// <response code="200">Returns aggregated data successfully</response>
    /// <response code="400">Depth parameter is no longer supported</response>
    [HttpGet]
    [SwaggerOperation(
        Summary = "Get aggregated data",
        Description = "Retrieves hierarchical data including projects and repositories."
    )]
    [SwaggerResponse(200, "Returns aggregated data successfully", typeof(DataAggregationResponseDto))]
    [SwaggerResponse(400, "Depth parameter is no longer supported", typeof(ErrorResponse))]
    [Produces("application/json")]
    public async Task<ActionResult<DataAggregationResponseDto>> GetAggregatedData()
    {
        // Exceptions are not caught here. Unlike the other controllers, they propagate out of the
        // action instead of being turned into a 500 body in this method.
        var result = await _dataAggregationAppService.GetAggregatedDataAsync();
        // Takes no parameters, so every call returns the full aggregate of all projects and
        // repositories.
        return Ok(result);
    }
}

/// <summary>
/// Error response model for API errors
/// </summary>
public class ErrorResponse
{
    /// <summary>
    /// Error type or category
    /// </summary>
    public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable error message
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
