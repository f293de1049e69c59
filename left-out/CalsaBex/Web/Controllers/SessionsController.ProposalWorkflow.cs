/*
 * Exposes the HTTP endpoints that move a proposal session through its workflow (generate, archive,
 * execute, complete), along with pre-flight validation endpoints and a reader for OpenSpec files.
 * Every action first calls RequireSessionSnapshotAsync, which asks the session grain for its
 * response DTO and turns the grain's not-found error into a 404 result. The action then checks
 * type, status or proposal name against that snapshot before calling the grain, the session app
 * service or the OpenSpec validation service. Failures after those checks are logged and answered
 * with a 500 ErrorDto. The validation endpoints rebuild a domain Session from the snapshot with
 * RehydrateSession.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Dto.DataManagement;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// Sessions controller for managing conversational sessions.
/// </summary>
public partial class SessionsController : AbpControllerBase
{
    /// <summary>
    /// Generate or regenerate a proposal for a session.
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <param name="request">Optional request with ExploreMode toggle</param>
    /// <returns>Message indicating proposal generation started</returns>
    [HttpPost("{sessionId:guid}/generate-proposal")]
    [ProducesResponseType(typeof(SimpleMessageResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SimpleMessageResponseDto>> GenerateProposal(
        Guid sessionId,
        [FromBody] GenerateProposalRequestDto request)
    {
        // The same SessionId value is used both for the snapshot lookup and for addressing the
        // grain that performs the operation.
        var sessionIdValue = SessionId.New(sessionId);
        // When found is false, notFound already holds the 404 result to return. When found is
        // true, session is non-null, which is why the checks below use the null-forgiving
        // operator.
        var (found, session, notFound) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return notFound!;
        }

        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new ErrorDto { Error = "Proposal can only be generated for proposal sessions" });
        }

        // Null and empty names both fail here, but a whitespace-only name passes, because
        // IsNullOrEmpty rather than IsNullOrWhiteSpace is used.
        if (string.IsNullOrEmpty(session.ProposalName))
        {
            return BadRequest(new ErrorDto { Error = "Proposal name must be generated first" });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The body may be null; the null-conditional access then sets both options to null
            // instead of throwing.
            var operationOptions = new GenerateProposalOperationOptions
            {
                EnableExploreMode = request?.EnableExploreMode,
                HeroId = request?.HeroId
            };

            // Any exception from this call, including a not-found business error raised by the
            // grain at this point, lands in the catch and becomes a 500, not a 404.
            await sessionGrain.GenerateProposalAsync(sessionIdValue, operationOptions);

            return Ok(new SimpleMessageResponseDto { Message = "Proposal generation started" });
        }
        catch (Exception ex)
        {
            // The log entry keeps the exception and the raw Guid, while the client only receives a
            // fixed message with no exception details.
            _logger.LogError(ex, "Failed to generate proposal for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to generate proposal" });
        }
    }

    /// <summary>
    /// Archive and finalize a proposal session.
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <param name="request">Archive proposal request</param>
    /// <returns>Updated session</returns>
    [HttpPost("{sessionId:guid}/archive")]
    [ProducesResponseType(typeof(SessionResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SessionResponseDto>> ArchiveSession(
        Guid sessionId,
        [FromBody] ArchiveSessionRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var (found, session, notFound) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return notFound!;
        }

        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new ErrorDto { Error = "Only proposal sessions can be archived" });
        }

        // Archiving checks type and proposal name but not status, so a proposal session in any
        // status reaches the grain.
        if (string.IsNullOrEmpty(session.ProposalName))
        {
            return BadRequest(new ErrorDto { Error = "Proposal name is required before archiving" });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var operationOptions = new ArchiveProposalOperationOptions
            {
                HeroId = request?.HeroId
            };

            await sessionGrain.ArchiveProposalAsync(sessionIdValue, operationOptions);

            // The snapshot is read again after archiving so the response shows the post-archive
            // state rather than the snapshot checked above.
            var updatedSession = await sessionGrain.GetSessionResponseAsync();
            return Ok(updatedSession);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to archive session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to archive session" });
        }
    }

    /// <summary>
    /// Execute a proposal session.
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <param name="request">Execute proposal request</param>
    /// <returns>Message indicating proposal execution started</returns>
    [HttpPost("{sessionId:guid}/execute-proposal")]
    [ProducesResponseType(typeof(SimpleMessageResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SimpleMessageResponseDto>> ExecuteProposal(
        Guid sessionId,
        [FromBody] ExecuteProposalRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var (found, session, notFound) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return notFound!;
        }

        if (session!.Type != SessionType.Proposal)
        {
            return BadRequest(new ErrorDto { Error = "Only proposal sessions can be executed" });
        }

        // Only ProposalArchived is accepted, so archive must succeed before execute. With generate
        // and complete this gives the order generate, archive, execute, complete. The current
        // status is written into the error text through the enum's string form.
        if (session.Status != SessionStatus.ProposalArchived)
        {
            return BadRequest(new ErrorDto { Error = $"Proposal must be in a valid state to execute. Current state: {session.Status}" });
        }

        if (string.IsNullOrEmpty(session.ProposalName))
        {
            return BadRequest(new ErrorDto { Error = "Proposal name is required before executing" });
        }

        try
        {
            var sessionGrain = _grainFactory.GetSessionGrain(sessionIdValue);
            var operationOptions = new ExecuteProposalOperationOptions
            {
                HeroId = request?.HeroId
            };

            await sessionGrain.ExecuteProposalAsync(sessionIdValue, operationOptions);

            return Ok(new SimpleMessageResponseDto { Message = "Proposal execution started" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to execute proposal for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to execute proposal" });
        }
    }

    /// <summary>
    /// Mark a session as completed (ExecutionCompleted → Completed transition).
    /// Only allowed when session is in ExecutionCompleted status.
    /// </summary>
    /// <param name="sessionId">Session ID</param>
    /// <returns>Updated session</returns>
    [HttpPost("{sessionId:guid}/complete")]
    [ProducesResponseType(typeof(SessionResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<SessionResponseDto>> CompleteSession(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var (found, session, notFound) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!found)
        {
            return notFound!;
        }

        // Completion checks only status, not session type, and goes through the session app
        // service instead of the grain. Its returned DTO is sent back as is.
        if (session!.Status != SessionStatus.ExecutionCompleted)
        {
            return BadRequest(new ErrorDto { Error = $"Session must be in ExecutionCompleted status to mark as completed. Current status: {session.Status}" });
        }

        try
        {
            var result = await _sessionAppService.CompleteAsync(sessionIdValue);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to complete session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to complete session" });
        }
    }

    /// <summary>
    /// Only a BusinessException with the code PCode.Session.NotFound is turned into null. Every
    /// other exception propagates, and because the actions perform this lookup before their own try
    /// blocks, such errors are not converted by their catch clauses.
    /// </summary>
    private async Task<SessionResponseDto?> TryGetSessionSnapshotAsync(SessionId sessionId)
    {
        try
        {
            return await _grainFactory.GetSessionGrain(sessionId).GetSessionResponseAsync();
        }
        catch (BusinessException ex) when (ex.Code == "PCode.Session.NotFound")
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a tuple so callers can branch on Found and return NotFound directly. A null or
    /// whitespace message yields a bare 404, and any other message yields a 404 with an ErrorDto
    /// body. None of the actions here pass a message, so they all get the bare 404.
    /// </summary>
    private async Task<(bool Found, SessionResponseDto? Session, ActionResult? NotFound)> RequireSessionSnapshotAsync(
    SessionId sessionId,
    string? notFoundMessage = null)
    {
        var session = await TryGetSessionSnapshotAsync(sessionId);
        if (session != null)
        {
            return (true, session, null);
        }

        return string.IsNullOrWhiteSpace(notFoundMessage)
            ? (false, null, NotFound())
            : (false, null, NotFound(new ErrorDto { Error = notFoundMessage }));
    }

    /// <summary>
    /// Builds a domain Session from the DTO so the validation service can work on it. Only the
    /// constructor arguments and the properties listed in the initializer are copied; other
    /// snapshot fields, such as ProjectPath, are not carried over. The code string is converted
    /// back with SessionCode.From.
    /// </summary>
    private static Session RehydrateSession(SessionResponseDto snapshot)
    {
        var session = new Session(
            snapshot.SessionId,
            snapshot.ProjectId,
            SessionCode.From(snapshot.Code),
            snapshot.Title,
            snapshot.Type,
            snapshot.Description,
            snapshot.ChiefComplaint)
        {
            ProposalName = snapshot.ProposalName,
            EnableIndependentWorkspace = snapshot.EnableIndependentWorkspace,
            WorkingDirectory = snapshot.WorkingDirectory,
            BaseBranch = snapshot.BaseBranch,
            Metadata = snapshot.Metadata,
            LastActiveAt = snapshot.LastActiveAt
        };
        // Status and the active flag are applied through setter methods after construction rather
        // than in the object initializer.
        session.SetStatus(snapshot.Status);
        session.SetIsActive(snapshot.IsActive);
        return session;
    }

    internal static MessageResponseDto ToMessagePayload(SessionMessage message) => MessagePayloadMapper.ToMessageResponseDto(message);

    /// <summary>
    /// Decides whether a client-supplied path stays inside the working directory. Empty counts as
    /// contained, and a rooted path fails. Otherwise the path is split on both slash kinds and
    /// rejected if any segment is exactly "..". For example, "changes/../x" fails, while
    /// "changes/a..b/x" passes because its segment is "a..b".
    /// </summary>
    private static bool IsContainedRelativePath(string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            return true;
        }

        if (Path.IsPathRooted(relativePath))
        {
            return false;
        }

        // Splitting on both separators catches traversal written with Windows backslashes as well
        // as forward slashes.
        return !relativePath.Split('/', '\\').Any(segment => segment == "..");
    }


    /// <summary>
    /// Validates session for execute action (requires OpenSpec to be valid).
    /// </summary>
    [HttpPost("{sessionId:guid}/validate-execute")]
    [ProducesResponseType(typeof(ValidationResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ValidationResultDto>> ValidateExecute(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var (found, snapshot, notFound) = await RequireSessionSnapshotAsync(id);
        if (!found)
        {
            return notFound!;
        }

        try
        {
            // An empty WorkingDirectory falls back to the project path; GetOpenSpecFile applies
            // the same rule. Only execute validation is given a directory.
            var workingDirectory = string.IsNullOrEmpty(snapshot!.WorkingDirectory) ? snapshot.ProjectPath : snapshot.WorkingDirectory;
            var result = await _openSpecValidationService.ValidateExecuteAsync(RehydrateSession(snapshot), workingDirectory);
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate execute for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to validate session" });
        }
    }

    /// <summary>
    /// Validates session for start action (requires working directory to exist).
    /// </summary>
    [HttpPost("{sessionId:guid}/validate-start")]
    [ProducesResponseType(typeof(ValidationResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ValidationResultDto>> ValidateStart(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var (found, snapshot, notFound) = await RequireSessionSnapshotAsync(id);
        if (!found)
        {
            return notFound!;
        }

        try
        {
            // Start validation receives only the rehydrated session, so any directory it checks
            // must come from the session's own WorkingDirectory.
            var result = await _openSpecValidationService.ValidateStartAsync(RehydrateSession(snapshot!));
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate start for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to validate session" });
        }
    }

    /// <summary>
    /// Validates session for archive action (lightweight validation).
    /// </summary>
    [HttpPost("{sessionId:guid}/validate-archive")]
    [ProducesResponseType(typeof(ValidationResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<ValidationResultDto>> ValidateArchive(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var (found, snapshot, notFound) = await RequireSessionSnapshotAsync(id);
        if (!found)
        {
            return notFound!;
        }

        try
        {
            // Archive validation likewise gets just the rehydrated session, with no directory
            // argument.
            var result = await _openSpecValidationService.ValidateArchiveAsync(RehydrateSession(snapshot!));
            return Ok(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate archive for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to validate session" });
        }
    }

    /// <summary>
    /// Gets the content of an OpenSpec file for a session.
    /// </summary>
    [HttpGet("{sessionId:guid}/openspec-file")]
    [ProducesResponseType(typeof(OpenSpecFileResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OpenSpecFileResponseDto>> GetOpenSpecFile(Guid sessionId, [FromQuery] string relativePath)
    {
        var id = SessionId.New(sessionId);
        var (found, snapshot, notFound) = await RequireSessionSnapshotAsync(id);
        if (!found)
        {
            return notFound!;
        }

        // A path that escapes the working directory gets the same bare 404 as a missing file, so
        // the two cases look identical to the client.
        if (!IsContainedRelativePath(relativePath))
        {
            return NotFound();
        }

        try
        {
            var workingDirectory = string.IsNullOrEmpty(snapshot!.WorkingDirectory) ? snapshot.ProjectPath : snapshot.WorkingDirectory;
            // The file service is resolved from the request's service provider at call time;
            // GetRequiredService throws if it is not registered, and that exception lands in the
            // catch as a 500.
            var openSpecService = HttpContext.RequestServices.GetRequiredService<IOpenSpecService>();
            // A null result means the file could not be read and is reported as 404.
            var content = await openSpecService.ReadFileContentAsync(workingDirectory, relativePath);
            if (content == null)
            {
                return NotFound();
            }

            // Check if it's an archived file and extract date
            bool isArchived = relativePath.Contains("changes/archive/");
            DateTime? archivedDate = null;
            if (isArchived)
            {
                // The first capture group of MyRegex is parsed with DateTime.TryParse using the
                // current culture. If there is no match or the text does not parse, IsArchived
                // stays true while ArchivedDate stays null. The archive test above is
                // case-sensitive and looks only for forward slashes, so a path like
                // changes\archive\x reports IsArchived false.
                var match = MyRegex().Match(relativePath);
                if (match.Success && DateTime.TryParse(match.Groups[1].Value, out var date))
                {
                    archivedDate = date;
                }
            }

            return Ok(new OpenSpecFileResponseDto
            {
                Content = content,
                IsArchived = isArchived,
                ArchivedDate = archivedDate
            });
        }
        catch (Exception ex)
        {
            // The log records the requested relative path next to the session id, so a failed read
            // can be traced to the exact file asked for.
            _logger.LogError(ex, "Failed to read openspec file {Path} for session {SessionId}", relativePath, sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to read file" });
        }
    }
}
