using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSnapshotDto
{
    [Id(0)] public FrontendConfigGeneralSettingsDto GeneralSettings { get; set; }
    [Id(1)] public string? ProjectScope { get; set; }
    [Id(2)] public string? UiLanguage { get; set; }
    [Id(3)] public string? Theme { get; set; }
    [Id(4)] public string? MobileTheme { get; set; }
    [Id(5)] public FrontendConfigVoiceRecognitionDto VoiceRecognition { get; set; }
    [Id(6)] public FrontendConfigNotificationsDto Notifications { get; set; }
    [Id(7)] public string? SessionSorting { get; set; }
    [Id(8)] public List<string> QuickActions { get; set; } = [];
    [Id(9)] public string? ConfirmDialog { get; set; }
    [Id(10)] public string? ProjectIconConfig { get; set; }
    [Id(11)] public List<FrontendConfigCommonCommentDto> CommonComments { get; set; } = [];
    [Id(12)] public int SessionCreationOrder { get; set; }
    [Id(13)] public string? ThemeAutoSwitch { get; set; }
    [Id(14)] public string? TokenMonitor { get; set; }
    [Id(15)] public string? StatusBarScroll { get; set; }
}
