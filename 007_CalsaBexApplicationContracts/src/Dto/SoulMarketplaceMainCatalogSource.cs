namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SoulMarketplaceMainCatalogSource
{
    [Id(0)] public string Category { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string Core { get; set; } = string.Empty;
    [Id(3)] public int Index { get; set; }
    [Id(4)] public string Signature { get; set; } = string.Empty;
}
