using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Command for scheduling a future message into an existing session.
/// Carries the chat message content together with the target due time.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ScheduleChatMessageCommand")]
public record ScheduleChatMessageCommand
{
    /// <summary>
    /// Gets the user-entered content to deliver later.
    /// </summary>
    [Id(0)]
    public required string Content { get; init; }

    /// <summary>
    /// Gets the runtime mode persisted with the scheduled message.
    /// </summary>
    [Id(1)]
    public required MessageMode Mode { get; init; }

    /// <summary>
    /// Gets optional custom metadata for the scheduled prompt.
    /// </summary>
    [Id(2)]
    public Dictionary<string, string>? Metadata { get; init; }

    /// <summary>
    /// Gets a value indicating whether the scheduled message should run with interactive user input.
    /// </summary>
    [Id(3)]
    public bool InteractiveUserInput { get; init; }

    /// <summary>
    /// Gets the absolute UTC time at which delivery should occur.
    /// </summary>
    [Id(4)]
    public required DateTime DueAtUtc { get; init; }
}
