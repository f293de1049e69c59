using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CommunityGalleryInstallResponseDto
{
    [Id(0)] public bool Succeeded { get; set; }
    [Id(1)] public string? TaskId { get; set; }
    [Id(2)] public string? Installation { get; set; }
    [Id(3)] public string InstallationState { get; set; } = string.Empty;
    [Id(4)] public string? Error { get; set; }
    [Id(5)] public string ErrorReason { get; set; } = string.Empty;
    [Id(6)] public List<string> Diagnostics { get; set; } = [];
}
