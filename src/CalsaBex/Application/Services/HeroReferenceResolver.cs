/*
 * Resolves a hero given by name into its Id string, while rejecting requests that name a hero both
 * ways. The caller gets a HeroReferenceResolution that says whether no name was given, both were
 * given, the name matched nothing, or a hero was found.
 */
using CalsaBex.DomainServices;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed record HeroReferenceResolution(
    HeroReferenceStatus Status,
    string? HeroId = null,
    string? Error = null)
{
    /// <summary>
    /// NotNamed is not a failure: it means no name was given, and the caller goes on with whatever
    /// heroId it has.
    /// </summary>
    public bool IsFailure => Status is HeroReferenceStatus.NotFound or HeroReferenceStatus.Conflict;
}

public sealed class HeroReferenceResolver(IHeroRepository heroRepository)
    : IHeroReferenceResolver, ITransientDependency
{
    public const string ConflictMessage = "Give either heroId or heroName, not both.";

    public const string InvalidReferenceCode = "PCode.Session.InvalidHeroReference";

    public async Task<HeroReferenceResolution> ResolveAsync(string? heroId, string? heroName)
    {
        if (string.IsNullOrWhiteSpace(heroName))
        {
            // A heroId passed without a heroName is not looked at here; it passes through as
            // NotNamed.
            return new HeroReferenceResolution(HeroReferenceStatus.NotNamed);
        }

        if (!string.IsNullOrWhiteSpace(heroId))
        {
            return new HeroReferenceResolution(
                HeroReferenceStatus.Conflict,
                Error: ConflictMessage);
        }

        // The trimmed name is both the lookup input and the text quoted in the not-found message.
        var requestedName = heroName.Trim();
        var hero = await heroRepository.GetByNameAsync(HeroNames.Normalize(requestedName));
        if (hero == null)
        {
            return new HeroReferenceResolution(
                HeroReferenceStatus.NotFound,
                Error: $"Hero '{requestedName}' was not found.");
        }

        return new HeroReferenceResolution(HeroReferenceStatus.Resolved, hero.Id.Value.ToString());
    }
}
