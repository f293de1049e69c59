/*
 * Returns the outcome of steering a queued message as a free-form string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class QueuedMessageSteerResponseDto
{
    [Id(0)] public string Outcome { get; set; } = string.Empty;
}
