namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsManagementMetadataEntryDto
{
    [Id(0)] public string Key { get; set; } = string.Empty;
    [Id(1)] public string Value { get; set; } = string.Empty;
    [Id(2)] public string ValueKind { get; set; } = string.Empty;
}
