/*
 * Carries the id of a queued execution message to steer, as a string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QueuedMessageSteerRequestDto
{
    [Id(0)] public string ExecutionMessageId { get; set; } = string.Empty;
}
