namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigTokenUsageWarningRuleDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public FrontendConfigGlobalNotificationChannelsDto Channels { get; set; }
    [Id(2)] public int ThresholdPercent { get; set; }
    [Id(3)] public string SoundKey { get; set; } = string.Empty;
}
