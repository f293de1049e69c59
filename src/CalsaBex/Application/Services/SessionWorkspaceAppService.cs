using System.Text.RegularExpressions;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Session workspace operations: reading an OpenSpec file below the session's working directory,
/// handing the session a new cession id and correcting a proposal's name. Failures are business
/// errors carrying the HTTP status the older REST endpoints answered with.
/// </summary>
public sealed partial class SessionWorkspaceAppService(
    IGrainFactory grainFactory,
    IOpenSpecService openSpecService,
    IProposalNameValidationService proposalNameValidationService,
    ILogger<SessionWorkspaceAppService> logger) : ISessionWorkspaceAppService
{
    public async Task<OpenSpecFileResponseDto> GetOpenSpecFile(Guid sessionId, string relativePath)
    {
        var snapshot = await SessionServiceSupport.RequireSnapshotAsync(grainFactory, SessionId.New(sessionId));

        // A path that escapes the working directory is reported like a missing file.
        if (!IsContainedRelativePath(relativePath))
        {
            throw ApiFailure.Create(StatusCodes.Status404NotFound, new ErrorDto { Error = "File not found" });
        }

        // Without a working directory the path resolves against the project path.
        var workingDirectory = string.IsNullOrEmpty(snapshot.WorkingDirectory) ? snapshot.ProjectPath : snapshot.WorkingDirectory;
        var content = await openSpecService.ReadFileContentAsync(workingDirectory, relativePath)
            ?? throw ApiFailure.Create(StatusCodes.Status404NotFound, new ErrorDto { Error = "File not found" });

        // An archived change carries its date in the folder name; a name that does not parse
        // leaves the date unset.
        var isArchived = relativePath.Contains("changes/archive/");
        DateTime? archivedDate = null;
        if (isArchived)
        {
            var match = ArchivedChangePattern().Match(relativePath);
            if (match.Success && DateTime.TryParse(match.Groups[1].Value, out var date))
            {
                archivedDate = date;
            }
        }

        return new OpenSpecFileResponseDto
        {
            Content = content,
            IsArchived = isArchived,
            ArchivedDate = archivedDate
        };
    }

    public async Task<CessionIdResponseDto> UpdateCessionId(Guid sessionId)
    {
        var sessionIdValue = SessionId.New(sessionId);
        await SessionServiceSupport.RequireSnapshotAsync(grainFactory, sessionIdValue);

        // The grain mints the new cession id.
        var newCessionId = await grainFactory.GetSessionGrain(sessionIdValue).UpdateCessionIdAsync();
        logger.LogInformation("Updated CessionId for session {SessionId} to {NewCessionId}", sessionId, newCessionId.Value);
        return new CessionIdResponseDto { CessionId = newCessionId.Value };
    }

    public async Task<CorrectProposalNameResponseDto> CorrectProposalName(Guid sessionId, CorrectProposalNameRequestDto request)
    {
        var sessionIdValue = SessionId.New(sessionId);
        var session = await SessionServiceSupport.RequireSnapshotAsync(grainFactory, sessionIdValue, "Session not found");
        if (session.Type != SessionType.Proposal)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new ErrorDto { Error = "Only proposal sessions can have their proposal name corrected" });
        }

        var formatValidation = proposalNameValidationService.ValidateNameFormat(request.NewProposalName);
        if (!formatValidation.IsValid)
        {
            throw ApiFailure.Create(StatusCodes.Status400BadRequest, new ErrorDto { Error = formatValidation.ErrorMessage ?? "Invalid proposal name format" });
        }

        var uniquenessValidation = await proposalNameValidationService.ValidateNameForSessionAsync(
            session.ProjectId,
            request.NewProposalName,
            sessionIdValue);
        if (!uniquenessValidation.IsValid)
        {
            throw ApiFailure.Create(StatusCodes.Status409Conflict, new ErrorDto { Error = uniquenessValidation.ErrorMessage ?? "Proposal name already in use" });
        }

        // The old name comes from the snapshot read at the start of the call.
        var oldName = session.ProposalName;
        await grainFactory.GetSessionGrain(sessionIdValue).SetProposalNameAsync(request.NewProposalName);
        logger.LogInformation("Corrected proposal name for session {SessionId} from '{OldName}' to '{NewName}'",
            sessionId, oldName, request.NewProposalName);

        return new CorrectProposalNameResponseDto
        {
            SessionId = sessionId,
            OldProposalName = oldName,
            NewProposalName = request.NewProposalName,
            CorrectedAt = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Rooted paths and any ".." segment (split on both separators) escape the working directory.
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

        return !relativePath.Split('/', '\\').Any(segment => segment == "..");
    }

    [GeneratedRegex(@"changes/archive/(\d{4}-\d{2}-\d{2})-[^/]+")]
    private static partial Regex ArchivedChangePattern();
}
