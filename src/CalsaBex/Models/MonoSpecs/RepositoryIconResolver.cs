/*
 * Decides whether a configured repository icon value can be used. Resolve trims it and returns
 * null when it is empty, when it has the "cat-" plus four digits shape, or when it starts with the
 * lucide prefix but breaks the strict lucide pattern. Any other value, such as plain text, passes
 * through trimmed.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.Models.MonoSpecs;

public static class RepositoryIconResolver
{
    public const string LucidePrefix = "lucide:";

    private static readonly Regex CatReferencePattern = new("^cat-[0-9]{4}$", RegexOptions.CultureInvariant);
    /// <summary>
    /// Lowercase names separated by single dashes only: "lucide:git-branch" matches, while
    /// "lucide:Git" and "lucide:a--b" do not.
    /// </summary>
    private static readonly Regex LucideReferencePattern = new("^lucide:[a-z0-9]+(-[a-z0-9]+)*$", RegexOptions.CultureInvariant);

    public static bool IsCatReferenceShape(string? value)
    {
        var normalized = value?.Trim();
        return normalized is not null && CatReferencePattern.IsMatch(normalized);
    }

    public static bool IsLucideReferenceShape(string? value)
    {
        var normalized = value?.Trim();
        return normalized is not null && LucideReferencePattern.IsMatch(normalized);
    }

    public static bool IsMalformedLucideReference(string? value)
    {
        var normalized = value?.Trim();
        return normalized is not null &&
               normalized.StartsWith(LucidePrefix, StringComparison.Ordinal) &&
               !IsLucideReferenceShape(normalized);
    }

    public static string? Resolve(string? configured)
    {
        var normalized = configured?.Trim();
        // A well-formed "lucide:" value and any value without that prefix are returned as given,
        // minus surrounding whitespace.
        return string.IsNullOrEmpty(normalized) ||
               IsCatReferenceShape(normalized) ||
               IsMalformedLucideReference(normalized)
            ? null
            : normalized;
    }
}
