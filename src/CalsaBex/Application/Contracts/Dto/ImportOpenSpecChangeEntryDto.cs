/*
 * Outcome of importing one OpenSpec change: its optional name, a status string, an optional
 * session and a message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ImportOpenSpecChangeEntryDto
{
    [Id(0)] public string? Name { get; set; }
    [Id(1)] public string Status { get; set; } = string.Empty;
    [Id(2)] public SessionResponseDto? Session { get; set; }
    [Id(3)] public string Message { get; set; } = string.Empty;
}
