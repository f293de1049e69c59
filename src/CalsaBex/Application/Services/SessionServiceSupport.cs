/*
 * Shared helpers for session services. They load a session snapshot from its grain or the entity
 * from the repository, turn a missing session into a not-found BusinessException, and rebuild a
 * Session domain object from a snapshot.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using System.Threading.Tasks;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public static class SessionServiceSupport
{
    public static async Task<SessionResponseDto?> TryGetSnapshotAsync(
        global::Orleans.IGrainFactory grainFactory,
        SessionId sessionId)
    {
        try
        {
            // Only the grain's session-not-found code becomes null; any other exception propagates
            // to the caller.
            return await grainFactory.GetSessionGrain(sessionId).GetSessionResponseAsync();
        }
        catch (BusinessException exception) when (exception.Code == "PCode.Session.NotFound")
        {
            return null;
        }
    }

    /// <summary>
    /// Both Require helpers share the same not-found exception, so callers see one 404 shape
    /// whether the session came from the grain or the repository.
    /// </summary>
    public static async Task<SessionResponseDto> RequireSnapshotAsync(
        global::Orleans.IGrainFactory grainFactory,
        SessionId sessionId,
        string? notFoundMessage = null) =>
        await TryGetSnapshotAsync(grainFactory, sessionId)
        ?? throw NotFound(notFoundMessage);

    public static async Task<Session> RequireEntityAsync(
        ISessionRepository sessionRepository,
        SessionId sessionId,
        string? notFoundMessage = null) =>
        await sessionRepository.FindAsync(sessionId)
        ?? throw NotFound(notFoundMessage);

    public static Session RehydrateSession(SessionResponseDto snapshot)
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
            WorkingDirectory = snapshot.WorkingDirectory,
            Metadata = snapshot.Metadata,
            LastActiveAt = snapshot.LastActiveAt,
        };

        // Status and active flag are applied through setters after construction, because they are
        // not constructor arguments.
        session.SetStatus(snapshot.Status);
        session.SetIsActive(snapshot.IsActive);
        return session;
    }

    private static BusinessException NotFound(string? message)
    {
        // With a message, the caller's text goes into an ErrorDto; otherwise a generic "Not Found"
        // exception logged at warning level is returned.
        if (!string.IsNullOrWhiteSpace(message))
        {
            return ApiFailure.Create(404, new ErrorDto { Error = message });
        }

        return new BusinessException(
            ApiFailure.CodeFor(404),
            "Not Found",
            logLevel: LogLevel.Warning);
    }
}
