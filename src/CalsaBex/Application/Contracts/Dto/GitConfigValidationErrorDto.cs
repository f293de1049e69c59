/*
 * One validation failure: the field it concerns and a message about it.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitConfigValidationErrorDto
{
    [Id(0)] public string Field { get; set; } = string.Empty;
    [Id(1)] public string Message { get; set; } = string.Empty;
}
