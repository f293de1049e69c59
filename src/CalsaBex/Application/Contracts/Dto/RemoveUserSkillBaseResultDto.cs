/*
 * Reports whether removing a user skill base succeeded, with an optional user-facing message and
 * the base id.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class RemoveUserSkillBaseResultDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? UserMessage { get; set; }
    [Id(2)] public string BaseId { get; set; } = string.Empty;
}
