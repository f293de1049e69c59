/*
 * Serializable group of achievement keys under a group key and category key, placed by GroupOrder.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AchievementProductBehaviorGroupDto
{
    [Id(0)] public string GroupKey { get; set; } = string.Empty;
    [Id(1)] public string CategoryKey { get; set; } = string.Empty;
    [Id(2)] public int GroupOrder { get; set; }
    [Id(3)] public List<string> AchievementKeys { get; set; } = [];
}
