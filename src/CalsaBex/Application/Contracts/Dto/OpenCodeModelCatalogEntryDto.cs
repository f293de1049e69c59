/*
 * One OpenCode model, identified by provider id, model id and a qualified id kept as its own
 * string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class OpenCodeModelCatalogEntryDto
{
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
    [Id(1)] public string ModelId { get; set; } = string.Empty;
    [Id(2)] public string QualifiedModelId { get; set; } = string.Empty;
}
