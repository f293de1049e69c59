/*
 * Echoes the slug and enabled state of a built-in skill change, with a success flag, a message for
 * the user and a separate diagnostic message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SetBuiltInSkillAvailabilityResultDto
{
    [Id(0)] public string Slug { get; set; } = string.Empty;
    [Id(1)] public bool Enabled { get; set; }
    [Id(2)] public bool Succeeded { get; set; }
    [Id(3)] public string? UserMessage { get; set; }
    [Id(4)] public string? DiagnosticMessage { get; set; }
}
