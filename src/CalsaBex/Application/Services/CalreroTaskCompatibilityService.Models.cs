/*
 * Defines the error raised for a bad session-creation request and the result record returned when
 * creating a task session. A result holds either a created session or a failure payload with an
 * HTTP status code, and it counts as successful only when a session is present.
 */
using Microsoft.AspNetCore.Http;
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

/// <summary>
/// Exception for session creation request errors (400 Bad Request).
/// </summary>
public sealed class SessionCreationRequestException : Exception
{
    public SessionCreationRequestException(string message) : base(message)
    {
    }
}

/// <summary>
/// Record for task session creation result.
/// </summary>
public sealed record CalreroTaskSessionCreationResult(
    SessionResponseDto? Session,
    IReadOnlyDictionary<string, object?>? FailurePayload,
    int FailureStatusCode = StatusCodes.Status400BadRequest)
{
    public bool Succeeded => Session is not null;

    public static CalreroTaskSessionCreationResult Created(SessionResponseDto session)
    {
        return new CalreroTaskSessionCreationResult(session, null);
    }

    public static CalreroTaskSessionCreationResult Failed(IReadOnlyDictionary<string, object?> payload)
    {
        return new CalreroTaskSessionCreationResult(null, payload);
    }

    public static CalreroTaskSessionCreationResult NotFound(IReadOnlyDictionary<string, object?> payload)
    {
        // Only this factory sets 404; Failed keeps the 400 default from the record's constructor.
        return new CalreroTaskSessionCreationResult(null, payload, StatusCodes.Status404NotFound);
    }
}
