namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigAchievementNotificationSettingsDto
{
    [Id(0)] public bool ShowDailyProgressNotifications { get; set; }
}
