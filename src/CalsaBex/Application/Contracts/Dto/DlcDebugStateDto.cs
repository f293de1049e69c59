/*
 * Debug view of one DLC: its disabled flag with update time and source, the resulting access
 * state, and whether a disable or enable override is active, with the override's own time and
 * source.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DlcDebugStateDto
{
    [Id(0)] public string DlcId { get; set; } = string.Empty;
    [Id(1)] public bool IsDisabled { get; set; }
    [Id(2)] public DateTimeOffset UpdatedAtUtc { get; set; }
    [Id(3)] public string? Source { get; set; }
    [Id(4)] public DlcInstallationStateDto AccessState { get; set; } = new();
    [Id(5)] public bool IsEnabled { get; set; }
    [Id(6)] public bool DisableOverrideActive { get; set; }
    [Id(7)] public DateTimeOffset? OverrideUpdatedAtUtc { get; set; }
    [Id(8)] public string? OverrideSource { get; set; }
    [Id(9)] public bool EnableOverrideActive { get; set; }
}
