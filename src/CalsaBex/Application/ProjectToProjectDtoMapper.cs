/*
 * Converts Project objects into ProjectDto through Mapperly-generated mapping code that
 * deep-clones nested values; Mapperly flags DTO members with no source at build time.
 */
using Riok.Mapperly.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Mapperly;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Application;

[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.Target, UseDeepCloning = true)]
public partial class ProjectToProjectDtoMapper : IAbpMapperlyMapper<Project, ProjectDto>, ITransientDependency
{
    public partial ProjectDto Map(Project source);

    public partial void Map(Project source, ProjectDto destination);

    public void BeforeMap(Project source)
    {
    }

    public void AfterMap(Project source, ProjectDto destination)
    {
    }

    /// <summary>
    /// Mapperly uses this helper wherever a ProjectId must become a Guid, copying only the wrapped
    /// value.
    /// </summary>
    private static Guid MapProjectId(ProjectId id) => id.Value;
}
