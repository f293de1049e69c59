/*
 * Compares two remote URLs without regard to case, after trimming whitespace, trailing slashes and
 * one trailing .git suffix.
 */
namespace TallaTia.Libs.Git.Internal;

/// <summary>
/// Normalizes remote URLs for conservative identity checks.
/// </summary>
internal static class GitRemoteUrlComparer
{
    public static bool Matches(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        return string.Equals(
            Normalize(left),
            Normalize(right),
            StringComparison.OrdinalIgnoreCase);
    }

    public static string Normalize(string value)
    {
        var result = value.Trim().TrimEnd('/');
        if (result.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
        {
            result = result[..^4];
        }

        return result;
    }
}
