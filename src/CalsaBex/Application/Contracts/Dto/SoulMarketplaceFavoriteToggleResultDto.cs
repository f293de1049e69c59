/*
 * Carries a favorite flag and catalog id with an item that starts as a fresh empty instance.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class SoulMarketplaceFavoriteToggleResultDto
{
    public bool IsFavorite { get; set; }

    public string SoulCatalogId { get; set; } = string.Empty;

    public SoulMarketplaceItemDto Item { get; set; } = new();
}
