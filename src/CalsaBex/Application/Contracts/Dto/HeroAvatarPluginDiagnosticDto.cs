/*
 * One diagnostic about a plugin package: a code and a message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroAvatarPluginDiagnosticDto
{
    [Id(0)] public string Code { get; set; } = string.Empty;
    [Id(1)] public string Message { get; set; } = string.Empty;
}
