using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeploymentInfoDto
{
    [Id(0)] public string DeploymentType { get; set; } = string.Empty;
    [Id(1)] public bool IsContainer { get; set; }
    [Id(2)] public EnvironmentCapabilitiesDto Capabilities { get; set; }
    [Id(3)] public string Platform { get; set; } = string.Empty;
    [Id(4)] public string? ContainerMountPath { get; set; }
    [Id(5)] public bool? ContainerFirstRunEnabled { get; set; }
    [Id(6)] public bool? HasWriteAccessToProjectRoot { get; set; }
    [Id(7)] public bool? HasGitInstalled { get; set; }
    [Id(8)] public bool? HasVsCodeInstalled { get; set; }
    [Id(9)] public bool CanLaunchHostPaths { get; set; }
    [Id(10)] public string Id { get; set; } = string.Empty;
    [Id(11)] public string? DisplayNameKey { get; set; }
    [Id(12)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(13)] public int SortOrder { get; set; }
    [Id(14)] public List<string> PreviewSlotKeys { get; set; } = [];
    [Id(15)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(16)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(17)] public string RequiredDlcId { get; set; } = string.Empty;
    [Id(18)] public string DlcId { get; set; } = string.Empty;
    [Id(19)] public string DisplayName { get; set; } = string.Empty;
    [Id(20)] public bool IsInstalled { get; set; }
    [Id(21)] public bool IsEnabled { get; set; }
    [Id(22)] public bool IsVerified { get; set; }
    [Id(23)] public string Status { get; set; } = string.Empty;
    [Id(24)] public string LifecycleState { get; set; } = string.Empty;
    [Id(25)] public bool IsActive { get; set; }
    [Id(26)] public string? FailureReason { get; set; }
    [Id(27)] public bool HostIsInstalled { get; set; }
    [Id(28)] public bool HostIsEnabled { get; set; }
    [Id(29)] public bool HostIsVerified { get; set; }
    [Id(30)] public bool HostIsActive { get; set; }
    [Id(31)] public string? HostStatus { get; set; }
    [Id(32)] public string? HostLifecycleState { get; set; }
    [Id(33)] public string? HostFailureReason { get; set; }
    [Id(34)] public bool DisableOverrideApplied { get; set; }
    [Id(35)] public string? OverrideSource { get; set; }
    [Id(36)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(37)] public string PurchaseState { get; set; } = string.Empty;
    [Id(38)] public string StoreUrl { get; set; } = string.Empty;
}
