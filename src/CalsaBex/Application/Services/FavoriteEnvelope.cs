using System.Text.Json;

namespace CalsaBex.Application.Services;

/// <summary>
/// One stored favorite: where it lives (catalog, optional session) and its JSON payload, as
/// persisted by <see cref="IFavoritesStore"/>.
/// </summary>
public sealed record FavoriteEnvelope(
    string CatalogId,
    string FavoriteId,
    string? SessionId,
    JsonElement Payload);
