/*
 * Wraps the list of achievements with their Steam state, empty by default.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SteamAchievementListResponseDto
{
    [Id(0)] public List<SteamAchievementDto> Items { get; set; } = [];
}
