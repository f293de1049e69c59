/*
 * Immutable input message: Id, Content and CreatedAtUtc must be set when it is built, while the
 * source context and client timestamp may stay null.
 */
using System;

namespace CalsaBex.DomainServices;

public sealed class CalreroInputMessage
{
    public required Guid Id { get; init; }
    public required string Content { get; init; }
    public string? SourceContext { get; init; }
    public DateTime? ClientTimestampUtc { get; init; }
    public required DateTime CreatedAtUtc { get; init; }
}
