/*
 * Groups session operations keyed by the SessionId type rather than the Guid or string ids that
 * the focused session services use. It covers building response DTOs, completing, switching a
 * stopped session's agent, deleting, opening in code server or on the host, and reading a local
 * image.
 */
using System.Threading.Tasks;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Backward-compatible aggregate contract for existing callers and contract tests.
/// New runtime wiring should inject the focused session app service contracts.
/// </summary>
public interface ISessionAppService
{
    Task<SessionResponseDto> BuildSessionResponseDtoAsync(Session session);
    /// <summary>
    /// The two overloads build the response from either a loaded Session or its id.
    /// </summary>
    Task<SessionResponseDto> BuildSessionResponseDtoAsync(SessionId sessionId);
    Task<SessionResponseDto> CompleteAsync(SessionId sessionId);
    Task<SessionResponseDto> SwitchStoppedSessionAgentAsync(SessionId sessionId, string heroId);
    /// <summary>
    /// deleteFiles defaults to false, so removing files must be requested explicitly.
    /// </summary>
    Task DeleteSessionAsync(SessionId sessionId, bool deleteFiles = false);
    Task<Application.Contracts.Dto.VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(
        SessionId sessionId,
        string? target = null,
        string? path = null,
        string? currentInterfaceLanguage = null);
    /// <summary>
    /// hostLaunchAllowed has no default and must be passed by every caller.
    /// </summary>
    Task OpenLocalPathOnHostAsync(SessionId sessionId, string path, string mode, bool hostLaunchAllowed);
    Task<Application.Contracts.Dto.SessionLocalImageContent> GetLocalImageContentAsync(
        SessionId sessionId,
        string path,
        CancellationToken cancellationToken = default);
}
