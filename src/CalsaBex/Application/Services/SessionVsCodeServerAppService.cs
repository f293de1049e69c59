/*
 * Session-scoped entry points for opening a path on the host or in Code Server. Both wrap the Guid
 * in a SessionId and forward to ISessionAppService. Opening on the host passes errors through
 * untouched. OpenInCodeServer translates known failures into ApiFailure responses: listed business
 * codes keep their message and code under 404, 409, 503 or 400. Other expected exception types
 * become 400 with the message only, and anything else becomes a logged 500 with a fixed message.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using System;
using System.Threading.Tasks;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public sealed class SessionVsCodeServerAppService : ISessionVsCodeServerAppService
{
    private readonly ISessionAppService _sessionAppService;
    private readonly ILogger<SessionVsCodeServerAppService> _logger;

    public SessionVsCodeServerAppService(
        ISessionAppService sessionAppService,
        ILogger<SessionVsCodeServerAppService> logger)
    {
        _sessionAppService = sessionAppService;
        _logger = logger;
    }

    /// <summary>
    /// No exception translation happens here, so failures from the session service reach the caller
    /// unchanged.
    /// </summary>
    public Task OpenLocalPathOnHost(Guid sessionId, string path, string mode, bool hostLaunchAllowed) =>
        _sessionAppService.OpenLocalPathOnHostAsync(SessionId.New(sessionId), path, mode, hostLaunchAllowed);

    public async Task<VsCodeServerLaunchResponseDto> OpenInCodeServer(
        Guid sessionId,
        string target,
        string path,
        string currentInterfaceLanguage)
    {
        // Catch clauses are tried top to bottom, so the specific business-code filters must stay
        // above the broader type catches.
        try
        {
            return await _sessionAppService.OpenInCodeServerAsync(
                SessionId.New(sessionId),
                target,
                path,
                currentInterfaceLanguage);
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.Session.NotFound", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Session {SessionId} was not found when opening Code Server", sessionId);
            throw ApiFailure.Create(404, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.VsCodeServer.ProposalFolderNotFound", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Proposal folder missing when opening Code Server for session {SessionId}", sessionId);
            throw ApiFailure.Create(404, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.VsCodeServer.Disabled", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "VSCode Server is disabled for session {SessionId}", sessionId);
            throw ApiFailure.Create(409, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.VsCodeServer.Unavailable", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "VSCode Server is unavailable for session {SessionId}", sessionId);
            throw ApiFailure.Create(503, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.VsCodeServer.InvalidLaunchTarget", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Invalid Code Server launch target for session {SessionId}", sessionId);
            throw ApiFailure.Create(400, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (BusinessException exception) when (
            string.Equals(exception.Code, "PCode.VsCodeServer.ChatLocalPathRequired", StringComparison.Ordinal) ||
            string.Equals(exception.Code, "PCode.VsCodeServer.ChatLocalPathNotFound", StringComparison.Ordinal) ||
            string.Equals(exception.Code, "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots", StringComparison.Ordinal))
        {
            _logger.LogWarning(
                exception,
                "Rejected session chat-local-path Code Server request for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(400, new ErrorDto { Error = exception.Message, ErrorCode = exception.Code });
        }
        catch (UserFriendlyException exception)
        {
            _logger.LogWarning(exception, "Rejected session-scoped Code Server request for session {SessionId}", sessionId);
            throw ApiFailure.Create(400, new ErrorDto { Error = exception.Message });
        }
        catch (ArgumentException exception)
        {
            _logger.LogWarning(exception, "Invalid repository-scoped Code Server request for session {SessionId}", sessionId);
            throw ApiFailure.Create(400, new ErrorDto { Error = exception.Message });
        }
        catch (UnauthorizedAccessException exception)
        {
            _logger.LogWarning(exception, "Code Server path escaped the project boundary for session {SessionId}", sessionId);
            throw ApiFailure.Create(400, new ErrorDto { Error = exception.Message });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to open Code Server for session {SessionId}", sessionId);
            throw ApiFailure.Create(500, new ErrorDto { Error = "Failed to open Code Server." });
        }
    }
}
