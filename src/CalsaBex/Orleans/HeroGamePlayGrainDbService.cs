/*
 * Loads a hero by its id string and maps it into an AdventureHeroContext of name, icon, level and
 * experience figures, returning null instead when the string is not a GUID.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CalsaBex.Application;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
internal partial class HeroGamePlayGrainDbService : DomainService
{
    private readonly IHeroRepository _heroRepository;

    internal async Task<AdventureHeroContext?> LoadHeroContextAsync(string heroId)
    {
        if (!Guid.TryParse(heroId, out var parsedHeroId))
        {
            return null;
        }

        var hero = await _heroRepository.GetAsync(HeroId.From(parsedHeroId));
        return new AdventureHeroContext
        {
            HeroId = hero.Id.ToString(),
            HeroName = hero.Name,
            HeroIcon = hero.Icon,
            CurrentLevel = hero.CurrentLevel,
            TotalExperience = hero.TotalExperience,
            CurrentLevelStartExperience = hero.CurrentLevelStartExperience,
            NextLevelExperience = hero.NextLevelExperience,
            RemainingExperienceToNextLevel = Math.Max(0, hero.NextLevelExperience - hero.TotalExperience)
        };
    }
}
