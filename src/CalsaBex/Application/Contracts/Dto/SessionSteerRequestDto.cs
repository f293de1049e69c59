/*
 * Carries the text content used to steer a session.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionSteerRequestDto
{
    [Id(0)] public string Content { get; set; } = string.Empty;
}
