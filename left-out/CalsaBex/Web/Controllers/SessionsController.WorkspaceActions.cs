/*
 * Holds the session-scoped workspace endpoints: rotating a session's CessionId, opening the
 * session's folder in VS Code, renaming the proposal of an OpenSpecCli session, and deleting a
 * session's independent workspace. Each endpoint first calls RequireSessionSnapshotAsync to get a
 * read-only session snapshot or a ready-made not-found result. It then checks inputs against that
 * snapshot and hands the change to either the session grain or an injected service. Failures
 * inside each action's try block become ErrorDto responses with 400, 403, 409 or 500, and an error
 * is logged. ValidateSubPathAsync turns a client-supplied sub-path into an absolute directory for
 * the VS Code action.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using CalsaBex.Application.Contracts;
using Volo.Abp.DependencyInjection;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.MonoSpecs;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Data.EntityFrameworkCore.Migrations;
using CalsaBex.Models;
using CalsaBex.SignalR;
using Microsoft.AspNetCore.Mvc;
using Orleans;
using CalsaBex.Application.Contracts.Configuration;
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Orleans;
using System.Text.Json;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// API controller for managing AI coding sessions.
/// Provides endpoints for session CRUD operations and status management.
/// </summary>
public partial class SessionsController : AbpControllerBase
{
    #region Cession ID Management

    /// <summary>
    /// Updates the CessionId for a session when handoff occurs.
    /// </summary>
    /// <param name="sessionId">The session ID.</param>
    /// <returns>The updated CessionId.</returns>
    [HttpPost("{sessionId:guid}/update-cession-id")]
    [ProducesResponseType(typeof(CessionIdResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<CessionIdResponseDto>> UpdateCessionId(Guid sessionId)
    {
        // The same SessionId value is used for the snapshot lookup and for the grain call, so both
        // refer to one session.
        var sessionIdValue = SessionId.New(sessionId);
        // The snapshot itself is discarded here; only the existence flag and the not-found result
        // matter, and the code relies on notFound being set whenever exists is false.
        var (exists, _, notFound) = await RequireSessionSnapshotAsync(sessionIdValue);
        if (!exists)
        {
            return notFound!;
        }

        // The existence check sits outside the try block, so a missing session gives the not-found
        // result rather than a 500.
        try
        {
            var grain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The grain produces the new CessionId, and the controller only reports it; any
            // exception from the grain becomes a 500 with a generic message.
            var newCessionId = await grain.UpdateCessionIdAsync();

            _logger.LogInformation("Successfully updated CessionId for session {SessionId} to {NewCessionId}",
                sessionId, newCessionId.Value);

            return Ok(new CessionIdResponseDto { CessionId = newCessionId.Value });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update CessionId for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to update CessionId" });
        }
    }

    /// <summary>
    /// Opens the project directory in VS Code with optional sub-path parameter.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="subPath">Optional sub-path within the project (e.g., repos/gitea/PCode).</param>
    /// <returns>The result of opening VS Code.</returns>
    [HttpPost("{sessionId:guid}/open-in-vscode")]
    [ProducesResponseType(typeof(OpenInVsCodeResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 403)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<OpenInVsCodeResponseDto>> OpenInVsCode(Guid sessionId, [FromQuery] string? subPath = null)
    {
        var id = SessionId.New(sessionId);
        // The snapshot supplies both ProjectPath and WorkingDirectory, which are used below to
        // choose the folder.
        var (exists, session, notFound) = await RequireSessionSnapshotAsync(id);
        if (!exists)
        {
            return notFound!;
        }

        // Folder choice, for example: with no subPath and an empty WorkingDirectory the
        // ProjectPath is opened; with subPath "repos/a" the validated absolute path under
        // ProjectPath is opened, and a rejected sub-path throws into the catch blocks below.
        try
        {
            // Without a sub-path: WorkingDirectory (stored working directory) > ProjectPath (project root)
            var workingDirectory = string.IsNullOrEmpty(subPath)
                ? (string.IsNullOrEmpty(session!.WorkingDirectory) ? session.ProjectPath : session.WorkingDirectory)
                : await ValidateSubPathAsync(session!.ProjectPath, subPath);

            // This check covers all three sources, including stored directories that never passed
            // through ValidateSubPathAsync.
            if (!_vsCodeLauncherService.IsValidWorkingDirectory(workingDirectory))
            {
                _logger.LogWarning("Invalid project path for session {SessionId}: {ProjectPath}", sessionId, workingDirectory);
                return BadRequest(new ErrorDto { Error = "Project path is invalid or does not exist" });
            }

            // The launcher reports failure through its return value instead of throwing, so a
            // false result is mapped to 500 here.
            var success = await _vsCodeLauncherService.OpenInVsCodeAsync(workingDirectory);

            if (!success)
            {
                _logger.LogWarning("Failed to launch VS Code for session {SessionId}, path: {ProjectPath}", sessionId, workingDirectory);
                return StatusCode(500, new ErrorDto { Error = "Failed to launch VS Code. Please ensure VS Code is installed and in your PATH." });
            }

            return Ok(new OpenInVsCodeResponseDto
            {
                Message = "VS Code opened successfully",
                ProjectPath = workingDirectory
            });
        }
        catch (UnauthorizedAccessException ex)
        {
            // The specific catches must stay ahead of the general one. They match the exceptions
            // ValidateSubPathAsync throws and map them to 403, 400 and 400, passing the exception
            // message to the client unchanged.
            _logger.LogWarning(ex, "Access denied when opening VS Code for session {SessionId} with subPath {SubPath}", sessionId, subPath);
            return StatusCode(403, new ErrorDto { Error = ex.Message });
        }
        catch (ArgumentException ex)
        {
            _logger.LogWarning(ex, "Invalid sub-path for session {SessionId}: {SubPath}", sessionId, subPath);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (DirectoryNotFoundException ex)
        {
            _logger.LogWarning(ex, "Sub-path not found for session {SessionId}: {SubPath}", sessionId, subPath);
            return BadRequest(new ErrorDto { Error = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open VS Code for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to open VS Code" });
        }
    }

    /// <summary>
    /// Validates a sub-path for VS Code opening, checking for security and existence.
    /// </summary>
    /// <param name="projectPath">The base project path.</param>
    /// <param name="subPath">The sub-path to validate.</param>
    /// <returns>The validated full path.</returns>
    private async Task<string> ValidateSubPathAsync(string projectPath, string subPath)
    {
        // Security: Prevent directory traversal attacks
        if (subPath.Contains(".."))
        {
            // A sub-path is rejected if it contains ".." anywhere, and this happens before any
            // path is resolved.
            throw new ArgumentException("子仓库路径格式无效：路径不能包含父目录引用");
        }

        // Must be within repos directory
        if (!subPath.StartsWith("repos/", StringComparison.OrdinalIgnoreCase))
        {
            // The prefix is compared case-insensitively, so "Repos/x" also passes.
            throw new ArgumentException("子仓库路径必须在 repos 目录下");
        }

        // Combine and normalize paths
        var fullPath = Path.GetFullPath(Path.Combine(projectPath, subPath));
        // Both sides are made absolute with GetFullPath before comparing; for projectPath "/p" and
        // subPath "repos/a" the full path is "/p/repos/a", which starts with "/p" and passes.
        var normalizedProjectPath = Path.GetFullPath(projectPath);

        // Security: Ensure resolved path is within project directory
        if (!fullPath.StartsWith(normalizedProjectPath, StringComparison.OrdinalIgnoreCase))
        {
            // The caller maps this exception type to 403, unlike the 400 it returns for format
            // errors.
            throw new UnauthorizedAccessException("无权限访问该路径：子路径在项目目录之外");
        }

        // Check if sub-path exists
        if (!Directory.Exists(fullPath))
        {
            // Existence is tested only after the containment check, so a path outside the project
            // gets 403 even if it does not exist.
            throw new DirectoryNotFoundException($"子仓库路径不存在：{subPath}");
        }

        // The caller returns this absolute, normalized path as ProjectPath in its response.
        return fullPath;
    }

    #endregion

    #region Proposal Name Management

    /// <summary>
    /// Corrects the proposal name for a session.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="request">The correction request containing the new proposal name.</param>
    /// <returns>The correction result.</returns>
    [HttpPost("{sessionId:guid}/correct-proposal-name")]
    [ProducesResponseType(typeof(CorrectProposalNameResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<CorrectProposalNameResponseDto>> CorrectProposalName(
        Guid sessionId,
        [FromBody] CorrectProposalNameRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        // A custom not-found message is passed here, unlike the other endpoints in this class.
        var (exists, session, notFound) = await RequireSessionSnapshotAsync(
            sessionIdValue,
            notFoundMessage: "Session not found");
        if (!exists)
        {
            return notFound!;
        }

        // Verify it's a proposal session
        if (session!.Type != SessionType.OpenSpecCli)
        {
            // The session type is checked before the try block, so other session types get 400
            // without any name validation.
            return BadRequest(new ErrorDto { Error = "Only proposal sessions can have their proposal name corrected" });
        }

        try
        {
            // Validate the new name format
            var formatValidation = _proposalNameValidationService.ValidateNameFormat(request.NewProposalName);
            // The synchronous format check runs before the asynchronous uniqueness check, and a
            // generic message is used when the validator gives none.
            if (!formatValidation.IsValid)
            {
                return BadRequest(new ErrorDto { Error = formatValidation.ErrorMessage ?? "Invalid proposal name format" });
            }

            // Validate uniqueness
            var uniquenessValidation = await _proposalNameValidationService.ValidateNameForSessionAsync(
                session!.ProjectId,
                request.NewProposalName,
                sessionIdValue);

            // Uniqueness is checked within the session's project and also receives this session's
            // own id. A failure maps to 409 Conflict instead of 400.
            if (!uniquenessValidation.IsValid)
            {
                return Conflict(new ErrorDto { Error = uniquenessValidation.ErrorMessage ?? "Proposal name already in use" });
            }

            // The old name is read from the snapshot before the grain update, so the log and
            // response show the value from before the change.
            var oldName = session.ProposalName;

            // Update the proposal name
            var grain = _grainFactory.GetSessionGrain(sessionIdValue);
            // The grain stores the new name; nothing is written by the controller itself.
            await grain.SetProposalNameAsync(request.NewProposalName);

            _logger.LogInformation("Corrected proposal name for session {SessionId} from '{OldName}' to '{NewName}'",
                sessionId, oldName, request.NewProposalName);

            // CorrectedAt is set by the controller in UTC after the grain call returns.
            return Ok(new CorrectProposalNameResponseDto
            {
                SessionId = sessionId,
                OldProposalName = oldName,
                NewProposalName = request.NewProposalName,
                CorrectedAt = DateTime.UtcNow
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to correct proposal name for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to correct proposal name" });
        }
    }

    #endregion

    #region Workspace Management

    /// <summary>
    /// The pattern matches "changes/archive/", then digits in 4-2-2 groups joined by hyphens, then
    /// a hyphen and one path segment without slashes. Group 1 captures only the hyphenated digit
    /// groups.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"changes/archive/(\d{4}-\d{2}-\d{2})-[^/]+")]
    private static partial Regex MyRegex();

    /// <summary>
    /// Deletes an independent workspace for a session.
    /// </summary>
    /// <param name="sessionId">The session ID.</param>
    /// <returns>The result of the deletion operation.</returns>
    [HttpDelete("{sessionId:guid}/workspace")]
    [ProducesResponseType(typeof(WorkspaceDeletionResponseDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    [Produces("application/json")]
    public async Task<ActionResult<WorkspaceDeletionResponseDto>> DeleteWorkspace(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var (exists, session, notFound) = await RequireSessionSnapshotAsync(id);
        if (!exists)
        {
            return notFound!;
        }

        // Both conditions are needed: the independent-workspace flag must be on and a working
        // directory must be recorded.
        if (!session!.EnableIndependentWorkspace || string.IsNullOrEmpty(session.WorkingDirectory))
        {
            return BadRequest(new ErrorDto { Error = "Session does not have an independent workspace" });
        }

        // The path is captured before deletion so the response can still report it afterwards.
        var worktreePath = session.WorkingDirectory;

        // Prevent deletion of project root directory
        if (worktreePath == session.ProjectPath)
        {
            // This is an exact string comparison, so the project root is protected only when the
            // stored paths are written identically.
            return BadRequest(new ErrorDto { Error = "Cannot delete workspace for project root directory" });
        }

        try
        {
            // Delete the worktree via WorkspaceService (handles git worktree removal)
            await _workspaceService.DeleteWorkspaceAsync(RehydrateSession(session));
            // RehydrateSession rebuilds a session object from the snapshot for the workspace
            // service, which does the actual removal.
            return Ok(new WorkspaceDeletionResponseDto
            {
                Message = "Workspace deleted successfully",
                WorktreePath = worktreePath
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete workspace for session {SessionId}", sessionId);
            return StatusCode(500, new ErrorDto { Error = "Failed to delete workspace" });
        }
    }

    #endregion

    /// <summary>
    /// Pairs two stage-keyed maps, one of executor info and one of hero selections, under a single
    /// record.
    /// </summary>
    private sealed record ProposalHeroMetadata(
        Dictionary<string, StageExecutorInfoDto> StageExecutorMap,
        Dictionary<string, StageHeroSelectionDto> StageHeroSelectionMap);
}
