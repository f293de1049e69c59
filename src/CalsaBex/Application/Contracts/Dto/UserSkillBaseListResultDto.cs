/*
 * Reports whether listing skill bases succeeded, with an optional user message and the bases,
 * initially empty.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UserSkillBaseListResultDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? UserMessage { get; set; }
    [Id(2)] public List<UserSkillBaseDto> Bases { get; set; } = [];
}
