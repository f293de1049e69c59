/*
 * Serializable request to add a task source by path under a display name.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AddCalreroTaskSourceRequestDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
}
