namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// One metadata entry, flattened: Key is the dotted path and ValueKind tells how Value is typed.
/// </summary>
[GenerateSerializer]
public class MonoSpecsManagementMetadataEntryDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public string? Value { get; set; }
    [Id(2)] public string? ValueKind { get; set; }
}
