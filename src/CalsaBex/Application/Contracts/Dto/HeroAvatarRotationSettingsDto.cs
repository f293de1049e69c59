/*
 * Rotation settings: the group keys to rotate through and whether repeats are allowed.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarRotationSettingsDto
{
    [Id(0)] public List<string> GroupKeys { get; set; } = [];
    [Id(1)] public bool AllowRepeat { get; set; }
}
