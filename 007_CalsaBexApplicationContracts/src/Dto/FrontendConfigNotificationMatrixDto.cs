namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigNotificationMatrixDto
{
    [Id(0)] public bool Toast { get; set; }
    [Id(1)] public bool Browser { get; set; }
    [Id(2)] public bool Speech { get; set; }
}
