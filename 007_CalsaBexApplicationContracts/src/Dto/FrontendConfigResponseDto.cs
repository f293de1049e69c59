using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigResponseDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public string Source { get; set; } = string.Empty;
    [Id(2)] public FrontendConfigSnapshotDto Snapshot { get; set; }
    [Id(3)] public List<string> UpdateDiagnostics { get; set; } = [];
}
