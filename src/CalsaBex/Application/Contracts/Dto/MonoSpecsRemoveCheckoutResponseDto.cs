/*
 * Outcome of removing one repository checkout: its path, whether it was removed and a message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsRemoveCheckoutResponseDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public bool Removed { get; set; }
    [Id(2)] public string Message { get; set; } = string.Empty;
}
