/*
 * Declares create, read, update and delete for sessions, plus adding user metadata and listing
 * with filters. Session ids are strings here.
 */
using System.Collections.Generic;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts;

public interface ISessionCrudAppService
{
    Task<SessionResponseDto> CreateChatSession(CreateChatSessionRequest request);

    /// <summary>
    /// Unlike CreateChatSession, this creation call also takes the client origin.
    /// </summary>
    Task<SessionResponseDto> CreateSession(CreateSessionRequest request, SessionClientOrigin clientOrigin);

    Task<SessionResponseDto> GetSession(string sessionId);

    Task<SessionResponseDto> UpdateSession(string sessionId, UpdateSessionRequest request);

    Task<SessionResponseDto> AddSessionUserMetadata(
        string sessionId,
        IReadOnlyDictionary<string, string> entries);

    /// <summary>
    /// Every filter is nullable. projectId and projectIds are separate arguments, and userMetadata
    /// defaults to null.
    /// </summary>
    Task<SessionListResponseDto> GetSessions(
        SessionType? type,
        bool? activeOnly,
        bool? includeArchived,
        Guid? projectId,
        List<Guid>? projectIds,
        IReadOnlyDictionary<string, string>? userMetadata = null);

    Task<SimpleMessageResponseDto> DeleteSession(string sessionId, bool deleteFiles);
}
