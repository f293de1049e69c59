using System;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Where to open code-server: LaunchUrl already carries the path; OpenMode tells whether it opens
/// a file, a folder or a workspace.
/// </summary>
[GenerateSerializer]
public class VsCodeServerLaunchResponseDto
{
    [Id(0)] public string LaunchUrl { get; set; } = string.Empty;
    [Id(1)] public string? ConnectionToken { get; set; }
    [Id(2)] public string OpenMode { get; set; } = string.Empty;
    [Id(3)] public VsCodeServerRuntimeStatusDto? Runtime { get; set; }
    [Id(4)] public string? InstanceId { get; set; }
    [Id(5)] public DateTimeOffset? ExpiresAtUtc { get; set; }
}
