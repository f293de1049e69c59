/*
 * One git identity profile, with an id and the name and email it uses.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigProfileDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Email { get; set; } = string.Empty;
}
