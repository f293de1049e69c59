/*
 * Returns a steering outcome string and an optional message id.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionSteerResponseDto
{
    [Id(0)] public string Outcome { get; set; } = string.Empty;
    [Id(1)] public Guid? MessageId { get; set; }
}
