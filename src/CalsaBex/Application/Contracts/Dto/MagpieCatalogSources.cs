/*
 * Where a catalog entry came from: Magpie or the native source.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieCatalogSources
{
    public const string Magpie = "magpie";
    public const string Native = "native";
}
