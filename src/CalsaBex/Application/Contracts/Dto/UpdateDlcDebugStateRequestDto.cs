/*
 * Requests a debug change to one DLC's state: nullable flags may be left unset, and two booleans
 * mark which overrides are active.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateDlcDebugStateRequestDto
{
    [Id(0)] public string? DlcId { get; set; }
    [Id(1)] public bool? IsDisabled { get; set; }
    [Id(2)] public bool? IsEnabled { get; set; }
    [Id(3)] public bool DisableOverrideActive { get; set; }
    [Id(4)] public bool EnableOverrideActive { get; set; }
}
