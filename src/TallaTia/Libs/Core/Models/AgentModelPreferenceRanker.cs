namespace TallaTia.Libs.Core.Models;

/// <summary>A model offered by an agent CLI, as the preference ranker sees it.</summary>
public sealed record AgentModelPreferenceCandidate(string Id, string Name, int SortOrder, string? PreferenceGroup);

/// <summary>
/// Orders the models of one agent CLI family from most to least preferred: models whose preference group is the
/// family itself first, then the catalog's sort order, then models that belong to a preference group before those
/// that do not, then name and id so the order is stable. A repeated id is kept once, at its best place.
/// </summary>
public static class AgentModelPreferenceRanker
{
    public static IReadOnlyList<AgentModelPreferenceCandidate> Order(string family, IEnumerable<AgentModelPreferenceCandidate> candidates)
    {
        ArgumentNullException.ThrowIfNull(candidates);
        var normalizedFamily = family?.Trim() ?? string.Empty;
        return candidates
            .Where(candidate => candidate is not null && !string.IsNullOrWhiteSpace(candidate.Id))
            .OrderBy(candidate => normalizedFamily.Length > 0
                && string.Equals(candidate.PreferenceGroup?.Trim(), normalizedFamily, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(candidate => candidate.SortOrder)
            .ThenBy(candidate => string.IsNullOrWhiteSpace(candidate.PreferenceGroup) ? 1 : 0)
            .ThenBy(candidate => candidate.PreferenceGroup ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(candidate => candidate.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ThenBy(candidate => candidate.Id, StringComparer.Ordinal)
            .DistinctBy(candidate => candidate.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
