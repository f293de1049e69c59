using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>A frontend config update: each group that is present replaces the stored group whole; null groups stay as stored.</summary>
public sealed class UpdateFrontendConfigRequestDto
{
    public FrontendConfigGeneralSettingsDto? GeneralSettings { get; set; }
    public FrontendConfigProjectScopeDto? ProjectScope { get; set; }
    public string? UiLanguage { get; set; }
    public string? Theme { get; set; }
    public string? MobileTheme { get; set; }
    public FrontendConfigVoiceRecognitionDto? VoiceRecognition { get; set; }
    public FrontendConfigNotificationsDto? Notifications { get; set; }
    public FrontendConfigSessionSortingDto? SessionSorting { get; set; }
    public FrontendConfigQuickActionsDto? QuickActions { get; set; }
    public FrontendConfigConfirmDialogDto? ConfirmDialog { get; set; }
    public FrontendConfigProjectIconConfigDto? ProjectIconConfig { get; set; }
    public FrontendConfigCommonCommentsDto? CommonComments { get; set; }
    public FrontendConfigSessionCreationOrderDto? SessionCreationOrder { get; set; }
    public FrontendConfigThemeAutoSwitchDto? ThemeAutoSwitch { get; set; }
    public FrontendConfigTokenMonitorDto? TokenMonitor { get; set; }
    public FrontendConfigStatusBarScrollDto? StatusBarScroll { get; set; }

    /// <summary>Unknown JSON properties, kept so that an update can reject them.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? ExtraProperties { get; set; }
}
