/*
 * Mutable Orleans-serializable steer result: an outcome plus an optional message id, identified on
 * the wire by its Alias.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.Dto.SessionSteerResult")]
public sealed class SessionSteerResult
{
    [Id(0)]
    public SessionSteerOutcome Outcome { get; set; }

    [Id(1)]
    public Guid? MessageId { get; set; }
}
