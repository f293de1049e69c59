/*
 * Declares synchronous lookups over soul marketplace catalog entries: list all of them, find one
 * by id, filter by a query and a style type, and list the available style types.
 */
using System.Collections.Generic;

namespace CalsaBex.Application;

public interface ISoulMarketplaceCatalogProvider
{
    IReadOnlyList<SoulMarketplaceCatalogEntry> GetAll();

    SoulMarketplaceCatalogEntry FindById(string soulCatalogId);

    IReadOnlyList<SoulMarketplaceCatalogEntry> Query(string query, string styleType);

    IReadOnlyList<string> GetAvailableStyleTypes();
}
