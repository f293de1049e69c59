using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// A message was added to a session; the event carries a copy of the whole message.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.DomainServices.MessageCreatedEvent")]
public sealed record MessageCreatedEvent : SessionMessageEvent
{
    [Id(4)]
    public required SessionMessageSnapshot Message { get; init; }
}
