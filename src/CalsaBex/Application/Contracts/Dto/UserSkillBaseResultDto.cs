/*
 * Reports one skill base operation: a success flag, an optional user message and the base, if any.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UserSkillBaseResultDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? UserMessage { get; set; }
    [Id(2)] public UserSkillBaseDto? Base { get; set; }
}
