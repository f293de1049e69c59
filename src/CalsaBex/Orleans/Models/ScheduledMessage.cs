using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans.Models;

/// <summary>
/// A message a user deferred for later delivery.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.ScheduledMessage")]
public sealed record ScheduledMessage
{
    /// <summary>
    /// The numeric Id attributes fix the Orleans wire layout, so an existing number must never be
    /// reused or renumbered once stored state or in-flight calls depend on it.
    /// </summary>
    [Id(0)]
    public required Guid Id { get; init; }

    [Id(1)]
    public required string Content { get; init; }

    [Id(2)]
    public required MessageMode Mode { get; init; }

    [Id(3)]
    public Dictionary<string, string>? Metadata { get; init; }

    [Id(4)]
    public bool InteractiveUserInput { get; init; }

    /// <summary>The UTC instant at which the message is due.</summary>
    [Id(5)]
    public required DateTime DueAtUtc { get; init; }

    [Id(6)]
    public required DateTime CreatedAt { get; init; }
}
