/*
 * Carries the folders to exclude for one user skill base, identified by BaseId.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetUserSkillBaseExcludedFoldersRequestDto
{
    [Id(0)] public string BaseId { get; set; } = string.Empty;
    [Id(1)] public List<string> Folders { get; set; } = [];
}
