namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigStatusNotificationRuleDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string Title { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
}
