namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigNotificationSpeechSettingsDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string VoiceURI { get; set; } = string.Empty;
    [Id(2)] public string Rate { get; set; } = string.Empty;
    [Id(3)] public string Pitch { get; set; } = string.Empty;
    [Id(4)] public string Volume { get; set; } = string.Empty;
    [Id(5)] public string Lang { get; set; } = string.Empty;
}
