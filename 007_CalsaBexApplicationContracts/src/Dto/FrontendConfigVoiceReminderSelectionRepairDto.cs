namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigVoiceReminderSelectionRepairDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public string PreviousSelectionKey { get; set; } = string.Empty;
    [Id(2)] public string RepairedSelectionKey { get; set; } = string.Empty;
}
