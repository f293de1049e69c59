/*
 * A command group: an Id and a display Title.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PresetTaskCommandGroupDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string Title { get; set; } = string.Empty;
}
