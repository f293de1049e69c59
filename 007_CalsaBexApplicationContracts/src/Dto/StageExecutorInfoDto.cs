using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class StageExecutorInfoDto
{
    [Id(0)] public string ProviderType { get; set; } = string.Empty;
    [Id(1)] public DateTime LastUpdated { get; set; }
}
