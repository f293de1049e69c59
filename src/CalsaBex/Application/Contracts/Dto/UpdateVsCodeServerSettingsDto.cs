/*
 * Carries the editor settings a client submits: language, enablement, and the code-server
 * connection, which starts as an empty object.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateVsCodeServerSettingsDto
{
    [Id(0)] public string? Language { get; set; }
    [Id(1)] public UpdateVsCodeServerImplementationSettingsDto CodeServer { get; set; } = new();
    [Id(2)] public bool Enabled { get; set; }
}
