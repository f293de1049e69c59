namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DlcInstallationState
{
    [Id(0)] public string DlcId { get; set; } = string.Empty;
    [Id(1)] public string DisplayName { get; set; } = string.Empty;
    [Id(2)] public bool IsInstalled { get; set; }
    [Id(3)] public bool IsEnabled { get; set; }
    [Id(4)] public bool IsVerified { get; set; }
    [Id(5)] public string Status { get; set; } = string.Empty;
    [Id(6)] public string LifecycleState { get; set; } = string.Empty;
}
