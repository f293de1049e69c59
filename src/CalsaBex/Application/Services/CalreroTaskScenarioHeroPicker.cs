/*
 * Chooses one hero to run a task scenario by trying three pools in turn: eligible non-default
 * scenario members, then eligible default members, then an emergency team fetched through a
 * callback. Each pool is filtered by IsEligible and passed to CalreroTaskHeroSelector.Pick with
 * the same mode and index function. The first non-null pick is returned with a label naming its
 * pool, and null comes back only when all three pools yield nothing.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;
using CalsaBex.Web.Controllers;

namespace CalsaBex.Application.Services;

public sealed record CalreroTaskScenarioHeroPick(
    string HeroId,
    string HeroName,
    AIProviderType ExecutorType,
    string SelectionSource);

public static class CalreroTaskScenarioHeroPicker
{
    public static async Task<CalreroTaskScenarioHeroPick?> PickAsync(
        IReadOnlyList<HeroScenarioMemberDto>? scenarioMembers,
        Func<Task<IReadOnlyList<HeroScenarioMemberDto>>> loadEmergencyTeamMembers,
        CalreroTaskHeroSelectionMode selectionMode,
        Func<int, int>? nextIndex = null)
    {
        // Checked up front, so a null loader throws even when a scenario tier would have supplied
        // a hero.
        ArgumentNullException.ThrowIfNull(loadEmergencyTeamMembers);

        // A null scenario list counts as empty, so both scenario tiers find nothing and control
        // reaches the emergency loader.
        var resolvedScenarioMembers = scenarioMembers ?? Array.Empty<HeroScenarioMemberDto>();
        var scenarioTeamMember = CalreroTaskHeroSelector.Pick(
            resolvedScenarioMembers
                .Where(member => member.IsDefault is false && IsEligible(member))
                .ToList(),
            selectionMode,
            nextIndex);
        if (scenarioTeamMember is not null)
        {
            return new CalreroTaskScenarioHeroPick(
                scenarioTeamMember.HeroId,
                scenarioTeamMember.Name,
                scenarioTeamMember.ExecutorType,
                selectionMode == CalreroTaskHeroSelectionMode.Random
                    ? "scenario-random-member"
                    : "scenario-captain");
        }

        var defaultTeamFallback = CalreroTaskHeroSelector.Pick(
            resolvedScenarioMembers
                .Where(member => member.IsDefault && IsEligible(member))
                .ToList(),
            selectionMode,
            nextIndex);
        if (defaultTeamFallback is not null)
        {
            return new CalreroTaskScenarioHeroPick(
                defaultTeamFallback.HeroId,
                defaultTeamFallback.Name,
                defaultTeamFallback.ExecutorType,
                ResolveFallbackSelectionSource(defaultTeamFallback));
        }

        // Awaited only after both scenario tiers return null, so the emergency list is loaded
        // lazily; a null result counts as empty.
        var emergencyTeamMembers = await loadEmergencyTeamMembers();
        var emergencySelectableMembers = (emergencyTeamMembers ?? Array.Empty<HeroScenarioMemberDto>())
            .Where(IsEligible)
            .ToList();
        var emergencyTeamFallback = CalreroTaskHeroSelector.Pick(
            emergencySelectableMembers,
            selectionMode,
            nextIndex);

        return emergencyTeamFallback is null
            ? null
            : new CalreroTaskScenarioHeroPick(
                emergencyTeamFallback.HeroId,
                emergencyTeamFallback.Name,
                emergencyTeamFallback.ExecutorType,
                "special-emergency-team");
    }

    /// <summary>
    /// Null members and those with a blank HeroId are rejected, as are members that are disabled,
    /// marked missing, or on a compatibility-only provider type.
    /// </summary>
    public static bool IsEligible(HeroScenarioMemberDto? member)
    {
        return member is not null
               && member.IsEnabled
               && member.IsMissing is false
               && member.ExecutorType.IsCompatibilityOnlyProviderType() is false
               && string.IsNullOrWhiteSpace(member.HeroId) is false;
    }

    /// <summary>
    /// A FallbackSource of "special-emergency-team" in any letter case keeps that label; any other
    /// value, including null, gives "system-default-hero".
    /// </summary>
    private static string ResolveFallbackSelectionSource(HeroScenarioMemberDto member)
    {
        return string.Equals(
            member.FallbackSource,
            "special-emergency-team",
            StringComparison.OrdinalIgnoreCase)
            ? "special-emergency-team"
            : "system-default-hero";
    }
}
