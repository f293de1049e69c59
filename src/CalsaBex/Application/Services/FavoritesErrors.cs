/*
 * Snake_case string error codes for favorites failures: a missing favorite, an invalid favorite
 * and an unsupported catalog.
 */
#pragma warning disable CS8618
#nullable disable
using System.Text.Json;

namespace CalsaBex.Application.Services
{
    public static class FavoritesErrors
    {
        public const string FavoriteNotFound = "favorite_not_found";
        public const string FavoriteInvalid = "favorite_invalid";
        public const string CatalogUnsupported = "catalog_unsupported";
    }

}
