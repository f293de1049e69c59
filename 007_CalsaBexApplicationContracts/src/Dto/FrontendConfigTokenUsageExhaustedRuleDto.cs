namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigTokenUsageExhaustedRuleDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public FrontendConfigGlobalNotificationChannelsDto Channels { get; set; }
    [Id(2)] public string SoundKey { get; set; } = string.Empty;
}
