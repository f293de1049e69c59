using Orleans;
using System;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.DomainServices;

/// <summary>
/// SessionMessageEvent
/// </summary>
[GenerateSerializer, Alias("PCode.DomainServices.SessionMessageEvent")]
public abstract record SessionMessageEvent
{
    /// <summary>
    /// EventId
    /// </summary>
    [Id(0)]
    public required Guid EventId { get; init; }
    /// <summary>
    /// SessionId
    /// </summary>
    [Id(1)]
    public required CalsaBex.Models.SessionId SessionId { get; init; }
    /// <summary>
    /// MessageId
    /// </summary>
    [Id(2)]
    public required Guid MessageId { get; init; }
    /// <summary>
    /// Timestamp
    /// </summary>
    [Id(3)]
    public required DateTimeOffset Timestamp { get; init; }
}
