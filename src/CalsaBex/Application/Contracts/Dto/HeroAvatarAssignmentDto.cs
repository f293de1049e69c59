/*
 * Pairs a hero id, held as a Guid, with the id of the avatar assigned to it.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarAssignmentDto
{
    [Id(0)] public Guid HeroId { get; set; }
    [Id(1)] public string AvatarId { get; set; } = string.Empty;
}
