using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DocumentSubjectThemeAccessDto
{
    [Id(0)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(1)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(2)] public string RequiredDlcId { get; set; } = string.Empty;
    [Id(3)] public string DlcId { get; set; } = string.Empty;
    [Id(4)] public string DisplayName { get; set; } = string.Empty;
    [Id(5)] public bool IsInstalled { get; set; }
    [Id(6)] public bool IsEnabled { get; set; }
    [Id(7)] public bool IsVerified { get; set; }
    [Id(8)] public string Status { get; set; } = string.Empty;
    [Id(9)] public string LifecycleState { get; set; } = string.Empty;
    [Id(10)] public bool IsActive { get; set; }
    [Id(11)] public string? FailureReason { get; set; }
    [Id(12)] public bool HostIsInstalled { get; set; }
    [Id(13)] public bool HostIsEnabled { get; set; }
    [Id(14)] public bool HostIsVerified { get; set; }
    [Id(15)] public bool HostIsActive { get; set; }
    [Id(16)] public string? HostStatus { get; set; }
    [Id(17)] public string? HostLifecycleState { get; set; }
    [Id(18)] public string? HostFailureReason { get; set; }
    [Id(19)] public bool DisableOverrideApplied { get; set; }
    [Id(20)] public string? OverrideSource { get; set; }
    [Id(21)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(22)] public string PurchaseState { get; set; } = string.Empty;
    [Id(23)] public string StoreUrl { get; set; } = string.Empty;
}
