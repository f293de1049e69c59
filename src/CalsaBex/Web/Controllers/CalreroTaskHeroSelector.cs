using CalsaBex.Models;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// First-wins strategy for selecting an opt-in Hero member from eligible candidates.
/// </summary>
public static class CalreroTaskHeroSelector
{
    /// <summary>
    /// Tries to parse the selection mode from a request value.
    /// Empty, "first", and unknown values default to First.
    /// </summary>
    public static bool TryParseMode(string? value, out CalreroTaskHeroSelectionMode mode)
    {
        // Whitespace around the value is ignored, so " Random " parses as Random.
        var normalized = value?.Trim();
        if (string.IsNullOrEmpty(normalized) ||
            string.Equals(normalized, "first", StringComparison.OrdinalIgnoreCase))
        {
            mode = CalreroTaskHeroSelectionMode.First;
            return true;
        }

        if (string.Equals(normalized, "random", StringComparison.OrdinalIgnoreCase))
        {
            mode = CalreroTaskHeroSelectionMode.Random;
            return true;
        }

        // Unknown values still yield First so callers can fall back, but the false result lets
        // them reject the request instead.
        mode = CalreroTaskHeroSelectionMode.First;
        return false;
    }

    /// <summary>
    /// Picks a single member from the eligible list using the specified mode.
    /// First mode returns the head of the list; Random mode uses the provided index source.
    /// Returns null when the list is empty.
    /// </summary>
    public static T? Pick<T>(
        IReadOnlyList<T> eligibleMembers,
        CalreroTaskHeroSelectionMode mode,
        Func<int, int>? nextIndex = null)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(eligibleMembers);

        // An empty list yields null rather than throwing; callers must handle having no eligible
        // member.
        if (eligibleMembers.Count == 0)
        {
            return null;
        }

        if (mode == CalreroTaskHeroSelectionMode.First)
        {
            return eligibleMembers[0];
        }

        // The index source is called with the list count and must return a value in [0, count);
        // anything else throws when indexing. With three members, Random.Shared.Next(3) returns 0,
        // 1 or 2.
        var index = (nextIndex ?? RandomIndexSource).Invoke(eligibleMembers.Count);
        return eligibleMembers[index];
    }

    /// <summary>
    /// Seam for random index generation; tests override this to control selection deterministically.
    /// </summary>
    public static Func<int, int> RandomIndexSource { get; set; } = Random.Shared.Next;
}
