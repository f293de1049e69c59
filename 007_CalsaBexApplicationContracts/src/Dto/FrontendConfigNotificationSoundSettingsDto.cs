using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigNotificationSoundSettingsDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public string Volume { get; set; } = string.Empty;
    [Id(2)] public List<string> Sounds { get; set; } = [];
    [Id(3)] public List<FrontendConfigVoiceReminderSelectionRepairDto> Repairs { get; set; } = [];
}
