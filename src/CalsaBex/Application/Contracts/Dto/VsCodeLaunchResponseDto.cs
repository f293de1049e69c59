/*
 * Reports whether an editor launch succeeded, with a message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeLaunchResponseDto
{
    [Id(0)] public bool Success { get; set; }
    [Id(1)] public string Message { get; set; } = string.Empty;
}
