/*
 * Pairs the stored editor settings with the current runtime status.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeServerSettingsResponseDto
{
    [Id(0)] public VsCodeServerSettingsDto Settings { get; set; }
    [Id(1)] public VsCodeServerRuntimeStatusDto Runtime { get; set; } = new();
}
