using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateHeroAgentCliEnablementDto
{
    [Id(0)] public bool IsEnabled { get; set; }
    [Id(1)] public bool RemoveCustomAvatar { get; set; }
    [Id(2)] public HeroCustomAvatarDto? CustomAvatar { get; set; }
    [Id(3)] public List<string> GroupKeys { get; set; } = [];
    [Id(4)] public List<HeroAvatarAssignmentDto> Assignments { get; set; } = [];
    [Id(5)] public bool AllowRepeat { get; set; }
}
