using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class EnvironmentCapabilitiesDto
{
    [Id(0)] public string Platform { get; set; } = string.Empty;
    [Id(1)] public string? ContainerMountPath { get; set; }
    [Id(2)] public bool? ContainerFirstRunEnabled { get; set; }
    [Id(3)] public bool? HasWriteAccessToProjectRoot { get; set; }
    [Id(4)] public bool? HasGitInstalled { get; set; }
    [Id(5)] public bool? HasVsCodeInstalled { get; set; }
    [Id(6)] public bool CanLaunchHostPaths { get; set; }
    [Id(7)] public string Id { get; set; } = string.Empty;
    [Id(8)] public string? DisplayNameKey { get; set; }
    [Id(9)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(10)] public int SortOrder { get; set; }
    [Id(11)] public List<string> PreviewSlotKeys { get; set; } = [];
    [Id(12)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(13)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(14)] public string RequiredDlcId { get; set; } = string.Empty;
    [Id(15)] public string DlcId { get; set; } = string.Empty;
    [Id(16)] public string DisplayName { get; set; } = string.Empty;
    [Id(17)] public bool IsInstalled { get; set; }
    [Id(18)] public bool IsEnabled { get; set; }
    [Id(19)] public bool IsVerified { get; set; }
    [Id(20)] public string Status { get; set; } = string.Empty;
    [Id(21)] public string LifecycleState { get; set; } = string.Empty;
    [Id(22)] public bool IsActive { get; set; }
    [Id(23)] public string? FailureReason { get; set; }
    [Id(24)] public bool HostIsInstalled { get; set; }
    [Id(25)] public bool HostIsEnabled { get; set; }
    [Id(26)] public bool HostIsVerified { get; set; }
    [Id(27)] public bool HostIsActive { get; set; }
    [Id(28)] public string? HostStatus { get; set; }
    [Id(29)] public string? HostLifecycleState { get; set; }
    [Id(30)] public string? HostFailureReason { get; set; }
    [Id(31)] public bool DisableOverrideApplied { get; set; }
    [Id(32)] public string? OverrideSource { get; set; }
    [Id(33)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(34)] public string PurchaseState { get; set; } = string.Empty;
    [Id(35)] public string StoreUrl { get; set; } = string.Empty;
}
