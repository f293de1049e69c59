/*
 * Converts Hero objects into HeroDto through Mapperly-generated mapping code that deep-clones
 * nested values, while the private helpers unwrap strongly typed hero ids into plain Guid values.
 */
using Riok.Mapperly.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Mapperly;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Application;

[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.Target, UseDeepCloning = true)]
public partial class HeroToHeroDtoMapper : IAbpMapperlyMapper<Hero, HeroDto>, ITransientDependency
{
    public partial HeroDto Map(Hero source);

    public partial void Map(Hero source, HeroDto destination);

    public void BeforeMap(Hero source)
    {
    }

    public void AfterMap(Hero source, HeroDto destination)
    {
    }

    private static Guid MapHeroId(HeroId id) => id.Value;

    /// <summary>
    /// A null hero id maps to a null Guid instead of throwing.
    /// </summary>
    private static Guid? MapSourceHeroId(HeroId? id) => id?.Value;
}
