using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateFrontendConfigRequestDto
{
    [Id(0)] public FrontendConfigGeneralSettingsDto GeneralSettings { get; set; }
    [Id(1)] public string ProjectScope { get; set; } = string.Empty;
    [Id(2)] public string UiLanguage { get; set; } = string.Empty;
    [Id(3)] public string Theme { get; set; } = string.Empty;
    [Id(4)] public string MobileTheme { get; set; } = string.Empty;
    [Id(5)] public FrontendConfigVoiceRecognitionDto VoiceRecognition { get; set; }
    [Id(6)] public FrontendConfigNotificationsDto Notifications { get; set; }
    [Id(7)] public string SessionSorting { get; set; } = string.Empty;
    [Id(8)] public List<string> QuickActions { get; set; } = [];
    [Id(9)] public string ConfirmDialog { get; set; } = string.Empty;
    [Id(10)] public string ProjectIconConfig { get; set; } = string.Empty;
    [Id(11)] public List<string> CommonComments { get; set; } = [];
    [Id(12)] public int SessionCreationOrder { get; set; }
    [Id(13)] public string ThemeAutoSwitch { get; set; } = string.Empty;
    [Id(14)] public string TokenMonitor { get; set; } = string.Empty;
    [Id(15)] public string StatusBarScroll { get; set; } = string.Empty;
    [Id(16)] public List<string> ExtraProperties { get; set; } = [];
}
