using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Exceptions;

namespace CalsaBex.Web.Filters;

/// <summary>
/// Exception filter that intercepts <see cref="SddNotInitializedException"/> thrown by the proposal pipeline
/// and converts it to a structured 400 Bad Request response, preventing the propose flow from proceeding
/// when a project lacks required SDD openspec initialization.
/// </summary>
public class SddNotInitializedExceptionFilter : IExceptionFilter
{
    private readonly ILogger<SddNotInitializedExceptionFilter> _logger;

    public SddNotInitializedExceptionFilter(ILogger<SddNotInitializedExceptionFilter> logger)
    {
        _logger = logger;
    }

    public void OnException(ExceptionContext context)
    {
        // Any other exception type is left unhandled, so other filters and middleware still see
        // it.
        if (context.Exception is SddNotInitializedException sddEx)
        {
            _logger.LogWarning(
                "SDD not initialized for project {ProjectId}. Rejecting proposal session creation.",
                sddEx.ProjectId);

            // The body carries the project id and name so the client can point the user at the
            // project that needs openspec setup.
            context.Result = new ObjectResult(new
            {
                errorCode = "SDD_NOT_INITIALIZED",
                message = sddEx.Message,
                projectId = sddEx.ProjectId,
                projectName = sddEx.ProjectName
            })
            {
                StatusCode = 400
            };
            // Without this flag the exception keeps propagating and the 400 result is discarded.
            context.ExceptionHandled = true;
        }
    }
}
