using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class HeroCustomAvatarMetadata
{
    [Id(0)] public string AvatarId { get; set; } = string.Empty;
    [Id(1)] public string FileName { get; set; } = string.Empty;
    [Id(2)] public DateTime? UpdatedAtUtc { get; set; }
}
