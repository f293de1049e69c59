/*
 * A response body with a message and a list of unarchived sessions, defaulting to empty values
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

public record ProjectDeletionBlockedResponse
{
    public string Message { get; init; } = string.Empty;

    public IReadOnlyList<UnarchivedSessionDto> UnarchivedSessions { get; init; } =
        Array.Empty<UnarchivedSessionDto>();
}
