/*
 * Normalizes hero names by trimming and upper-casing invariantly for comparison.
 */
namespace CalsaBex.Application;

public static class HeroNames
{
    public static string Normalize(string name)
    {
        return name.Trim().ToUpperInvariant();
    }
}
