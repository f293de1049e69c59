namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigNotificationMatrixDto
{
    [Id(0)] public string Toast { get; set; } = string.Empty;
    [Id(1)] public string Browser { get; set; } = string.Empty;
    [Id(2)] public string Speech { get; set; } = string.Empty;
}
