using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSnapshotDto
{
    [Id(0)] public FrontendConfigGeneralSettingsDto GeneralSettings { get; set; }
    [Id(1)] public FrontendConfigProjectScopeDto ProjectScope { get; set; }
    [Id(2)] public string? UiLanguage { get; set; }
    [Id(3)] public string? Theme { get; set; }
    [Id(4)] public string? MobileTheme { get; set; }
    [Id(5)] public FrontendConfigVoiceRecognitionDto VoiceRecognition { get; set; }
    [Id(6)] public FrontendConfigNotificationsDto Notifications { get; set; }
    [Id(7)] public FrontendConfigSessionSortingDto SessionSorting { get; set; }
    [Id(8)] public FrontendConfigQuickActionsDto QuickActions { get; set; }
    [Id(9)] public FrontendConfigConfirmDialogDto ConfirmDialog { get; set; }
    [Id(10)] public FrontendConfigProjectIconConfigDto ProjectIconConfig { get; set; }
    [Id(11)] public FrontendConfigCommonCommentsDto CommonComments { get; set; }
    [Id(12)] public FrontendConfigSessionCreationOrderDto? SessionCreationOrder { get; set; }
    [Id(13)] public FrontendConfigThemeAutoSwitchDto ThemeAutoSwitch { get; set; }
    [Id(14)] public FrontendConfigTokenMonitorDto TokenMonitor { get; set; }
    [Id(15)] public FrontendConfigStatusBarScrollDto StatusBarScroll { get; set; }
}
