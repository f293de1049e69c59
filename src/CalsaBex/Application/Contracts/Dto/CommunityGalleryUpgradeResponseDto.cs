/*
 * Carries the outcome of a community gallery upgrade: success, the task and installation produced,
 * the resulting installation state, any error with its reason, and plugin diagnostics.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CommunityGalleryUpgradeResponseDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? TaskId { get; set; }
    [Id(2)] public CommunityPresetInstallationDto? Installation { get; set; }
    /// <summary>
    /// Starts as an empty state object rather than null.
    /// </summary>
    [Id(3)] public CommunityGalleryInstallationStateDto InstallationState { get; set; } = new();
    [Id(4)] public string? Error { get; set; }
    [Id(5)] public string? ErrorReason { get; set; }
    [Id(6)] public List<PresetTaskPluginDiagnosticDto> Diagnostics { get; set; } = [];
}
