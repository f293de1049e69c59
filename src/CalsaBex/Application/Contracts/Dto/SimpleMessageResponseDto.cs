/*
 * Wraps a single message string, empty by default.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SimpleMessageResponseDto
{
    [Id(0)] public string Message { get; set; } = string.Empty;
}
