namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateDlcDebugStateRequestDto
{
    [Id(0)] public string? DlcId { get; set; }
    [Id(1)] public bool IsDisabled { get; set; }
    [Id(2)] public bool IsEnabled { get; set; }
    [Id(3)] public string DisableOverrideActive { get; set; } = string.Empty;
    [Id(4)] public string EnableOverrideActive { get; set; } = string.Empty;
}
