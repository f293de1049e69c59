/*
 * Adds soul, example and provenance text to the item DTO, each initialised empty rather than null.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class SoulMarketplaceDetailDto : SoulMarketplaceItemDto
{
    public string Soul { get; set; } = string.Empty;

    public string Example { get; set; } = string.Empty;

    public string Provenance { get; set; } = string.Empty;
}
