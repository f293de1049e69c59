/*
 * Defines four hero reference statuses and an async resolver that takes both a hero id and a hero
 * name.
 */
#pragma warning disable CS8618
#nullable disable
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public enum HeroReferenceStatus
    {
        NotNamed,
        Resolved,
        Conflict,
        NotFound
    }

    public interface IHeroReferenceResolver
    {
        Task<HeroReferenceResolution> ResolveAsync(string heroId, string heroName);
    }
}
