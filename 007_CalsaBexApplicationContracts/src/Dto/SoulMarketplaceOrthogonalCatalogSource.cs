namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SoulMarketplaceOrthogonalCatalogSource
{
    [Id(0)] public string Name { get; set; } = string.Empty;
    [Id(1)] public string Core { get; set; } = string.Empty;
    [Id(2)] public int Index { get; set; }
    [Id(3)] public string Signature { get; set; } = string.Empty;
}
