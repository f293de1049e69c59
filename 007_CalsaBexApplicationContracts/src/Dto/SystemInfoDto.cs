using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SystemInfoDto
{
    [Id(0)] public bool IsContainer { get; set; }
    [Id(1)] public string? DiscordLink { get; set; }
    [Id(2)] public string ServerVersion { get; set; } = string.Empty;
    [Id(3)] public DeploymentInfoDto DeploymentInfo { get; set; }
    [Id(4)] public string DefaultExecutorType { get; set; } = string.Empty;
    [Id(5)] public string DefaultDocumentSubjectThemeId { get; set; } = string.Empty;
    [Id(6)] public List<DocumentSubjectThemeDto> DocumentSubjectThemes { get; set; } = [];
    [Id(7)] public DocumentSubjectThemeAccessDto DocumentSubjectThemeAccess { get; set; }
    [Id(8)] public List<DlcInstallationStateDto> DlcInstallationStates { get; set; } = [];
    [Id(9)] public TurboEnginePurchaseGuidanceDto TurboEnginePurchaseGuidance { get; set; }
    [Id(10)] public string DeploymentType { get; set; } = string.Empty;
    [Id(11)] public List<string> Capabilities { get; set; } = [];
    [Id(12)] public string Platform { get; set; } = string.Empty;
    [Id(13)] public string? ContainerMountPath { get; set; }
    [Id(14)] public bool? ContainerFirstRunEnabled { get; set; }
    [Id(15)] public bool? HasWriteAccessToProjectRoot { get; set; }
    [Id(16)] public bool? HasGitInstalled { get; set; }
    [Id(17)] public bool? HasVsCodeInstalled { get; set; }
    [Id(18)] public bool CanLaunchHostPaths { get; set; }
    [Id(19)] public string Id { get; set; } = string.Empty;
    [Id(20)] public string? DisplayNameKey { get; set; }
    [Id(21)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(22)] public int SortOrder { get; set; }
    [Id(23)] public List<string> PreviewSlotKeys { get; set; } = [];
    [Id(24)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(25)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(26)] public string RequiredDlcId { get; set; } = string.Empty;
    [Id(27)] public string DlcId { get; set; } = string.Empty;
    [Id(28)] public string DisplayName { get; set; } = string.Empty;
    [Id(29)] public bool IsInstalled { get; set; }
    [Id(30)] public bool IsEnabled { get; set; }
    [Id(31)] public bool IsVerified { get; set; }
    [Id(32)] public string Status { get; set; } = string.Empty;
    [Id(33)] public string LifecycleState { get; set; } = string.Empty;
    [Id(34)] public bool IsActive { get; set; }
    [Id(35)] public string? FailureReason { get; set; }
    [Id(36)] public bool HostIsInstalled { get; set; }
    [Id(37)] public bool HostIsEnabled { get; set; }
    [Id(38)] public bool HostIsVerified { get; set; }
    [Id(39)] public bool HostIsActive { get; set; }
    [Id(40)] public string? HostStatus { get; set; }
    [Id(41)] public string? HostLifecycleState { get; set; }
    [Id(42)] public string? HostFailureReason { get; set; }
    [Id(43)] public bool DisableOverrideApplied { get; set; }
    [Id(44)] public string? OverrideSource { get; set; }
    [Id(45)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(46)] public string PurchaseState { get; set; } = string.Empty;
    [Id(47)] public string StoreUrl { get; set; } = string.Empty;
    [Id(48)] public string GitHubClientId { get; set; } = string.Empty;
    [Id(49)] public string FeedbackLink { get; set; } = string.Empty;
    [Id(50)] public bool FeedbackEnabled { get; set; }
}
