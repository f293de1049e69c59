/*
 * The saved git profiles and the id last selected, which may be null.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigProfilesDto
{
    [Id(0)] public List<GitConfigProfileDto> Items { get; set; } = [];
    [Id(1)] public string? LastSelectedId { get; set; }
}
