using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DocumentSubjectThemeDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public string DisplayNameKey { get; set; } = string.Empty;
    [Id(2)] public string DescriptionKey { get; set; } = string.Empty;
    [Id(3)] public int SortOrder { get; set; }
    [Id(4)] public List<string> PreviewSlotKeys { get; set; } = [];
    [Id(5)] public string BaselineThemeId { get; set; } = string.Empty;
    [Id(6)] public bool ExtendedThemesUnlocked { get; set; }
    [Id(7)] public string RequiredDlcId { get; set; } = string.Empty;
    [Id(8)] public string DlcId { get; set; } = string.Empty;
    [Id(9)] public string DisplayName { get; set; } = string.Empty;
    [Id(10)] public bool IsInstalled { get; set; }
    [Id(11)] public bool IsEnabled { get; set; }
    [Id(12)] public bool IsVerified { get; set; }
    [Id(13)] public string Status { get; set; } = string.Empty;
    [Id(14)] public string LifecycleState { get; set; } = string.Empty;
    [Id(15)] public bool IsActive { get; set; }
    [Id(16)] public string? FailureReason { get; set; }
    [Id(17)] public bool HostIsInstalled { get; set; }
    [Id(18)] public bool HostIsEnabled { get; set; }
    [Id(19)] public bool HostIsVerified { get; set; }
    [Id(20)] public bool HostIsActive { get; set; }
    [Id(21)] public string? HostStatus { get; set; }
    [Id(22)] public string? HostLifecycleState { get; set; }
    [Id(23)] public string? HostFailureReason { get; set; }
    [Id(24)] public bool DisableOverrideApplied { get; set; }
    [Id(25)] public string? OverrideSource { get; set; }
    [Id(26)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(27)] public string PurchaseState { get; set; } = string.Empty;
    [Id(28)] public string StoreUrl { get; set; } = string.Empty;
}
