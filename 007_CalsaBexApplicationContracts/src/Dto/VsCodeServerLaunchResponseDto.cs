using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class VsCodeServerLaunchResponseDto
{
    [Id(0)] public string LaunchUrl { get; set; } = string.Empty;
    [Id(1)] public string ConnectionToken { get; set; } = string.Empty;
    [Id(2)] public string OpenMode { get; set; } = string.Empty;
    [Id(3)] public string Runtime { get; set; } = string.Empty;
    [Id(4)] public string InstanceId { get; set; } = string.Empty;
    [Id(5)] public DateTime? ExpiresAtUtc { get; set; }
}
