/*
 * Gathers every section of the frontend config into one object that the client reads. Most
 * sections are initialized to new objects, so they are present even when not set.
 * SessionCreationOrder, TokenMonitor and StatusBarScroll are nullable and start as null, as do the
 * UI language and both theme strings.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The whole frontend config as the client reads it.</summary>
public sealed class FrontendConfigSnapshotDto
{
    public FrontendConfigGeneralSettingsDto GeneralSettings { get; set; } = new();
    public FrontendConfigProjectScopeDto ProjectScope { get; set; } = new();
    /// <summary>
    /// Null leaves the language unset; no default value is supplied here.
    /// </summary>
    public string? UiLanguage { get; set; }
    public string? Theme { get; set; }
    public string? MobileTheme { get; set; }
    public FrontendConfigVoiceRecognitionDto VoiceRecognition { get; set; } = new();
    public FrontendConfigNotificationsDto Notifications { get; set; } = new();
    public FrontendConfigSessionSortingDto SessionSorting { get; set; } = new();
    public FrontendConfigQuickActionsDto QuickActions { get; set; } = new();
    public FrontendConfigConfirmDialogDto ConfirmDialog { get; set; } = new();
    public FrontendConfigProjectIconConfigDto ProjectIconConfig { get; set; } = new();
    public FrontendConfigCommonCommentsDto CommonComments { get; set; } = new();
    /// <summary>
    /// Unlike the sections above, this one has no initializer, so readers must handle null.
    /// </summary>
    public FrontendConfigSessionCreationOrderDto? SessionCreationOrder { get; set; }
    public FrontendConfigThemeAutoSwitchDto ThemeAutoSwitch { get; set; } = new();
    public FrontendConfigTokenMonitorDto? TokenMonitor { get; set; }
    public FrontendConfigStatusBarScrollDto? StatusBarScroll { get; set; }
}
