using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigResponseDto
{
    [Id(0)] public string SchemaVersion { get; set; } = string.Empty;
    [Id(1)] public string Source { get; set; } = string.Empty;
    [Id(2)] public FrontendConfigSnapshotDto Snapshot { get; set; }
    /// <summary>
    /// Set only by an update: which requested fields were held back and which were stored in
    /// another form.
    /// </summary>
    [Id(3)] public FrontendConfigUpdateDiagnosticsDto? UpdateDiagnostics { get; set; }
}

[GenerateSerializer]
public class FrontendConfigUpdateDiagnosticsDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public List<FrontendConfigBlockedFieldDiagnosticDto> BlockedFields { get; set; } = [];
    [Id(2)] public List<FrontendConfigNormalizedFieldDiagnosticDto> NormalizedFields { get; set; } = [];
}

/// <summary>
/// A requested field that was not stored because the add-on that grants it is inactive.
/// </summary>
[GenerateSerializer]
public class FrontendConfigBlockedFieldDiagnosticDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string Reason { get; set; } = string.Empty;
    [Id(2)] public string DlcId { get; set; } = string.Empty;
    [Id(3)] public string FeatureKey { get; set; } = string.Empty;
}

[GenerateSerializer]
public class FrontendConfigNormalizedFieldDiagnosticDto
{
    [Id(0)] public string Path { get; set; } = string.Empty;
    [Id(1)] public string Reason { get; set; } = string.Empty;
    [Id(2)] public string? FromValue { get; set; }
    [Id(3)] public string? ToValue { get; set; }
}
