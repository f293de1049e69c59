/*
 * Two records turn a target project and its optional repository selection into string-keyed
 * dictionaries. NormalizedTargetProject.ToMetadata emits only the parts that are present.
 * RenderedTargetProject.ToTemplateModel wraps such a project with a resolved repository list and
 * always emits every key for a template.
 */
using CalsaBex.Models;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.Services;

public sealed record NormalizedTargetProject(
    Guid ProjectId,
    string Name,
    string PhysicalPath,
    string AccessType,
    IReadOnlyList<TargetRepositoryDto>? Repositories,
    TargetRepositoryScopeDto? RepositoryScope)
{
    /// <summary>
    /// True only when both are null; an empty, non-null list does not count as whole project.
    /// </summary>
    public bool IsWholeProject => Repositories is null && RepositoryScope is null;

    public Dictionary<string, object> ToMetadata(bool repositoryScopeFallback = false)
    {
        var metadata = new Dictionary<string, object>
        {
            ["projectId"] = ProjectId,
            ["name"] = Name,
            ["physicalPath"] = PhysicalPath,
            ["accessType"] = AccessType
        };

        // An empty list is left out, so metadata cannot tell empty from absent.
        if (Repositories is { Count: > 0 })
        {
            // Entry values are copied as they stand, nulls included.
            metadata["repositories"] = Repositories
                .Select(repository => new Dictionary<string, object?>
                {
                    ["path"] = repository.Path,
                    ["name"] = repository.Name,
                    ["displayName"] = repository.DisplayName,
                    ["accessType"] = repository.AccessType
                })
                .ToList();
        }

        if (RepositoryScope is not null)
        {
            metadata["repositoryScope"] = new Dictionary<string, object>
            {
                ["mode"] = RepositoryScope.Mode,
                ["accessType"] = RepositoryScope.AccessType
            };
        }

        // Added only when true, so a missing key means no fallback.
        if (repositoryScopeFallback)
        {
            metadata["repositoryScopeFallback"] = true;
        }

        return metadata;
    }
}

public sealed record RenderedTargetProject(
    NormalizedTargetProject Project,
    IReadOnlyList<TargetRepositoryDto> Repositories,
    bool RepositoryScopeFallback)
{
    public Dictionary<string, object> ToTemplateModel()
    {
        // Unlike ToMetadata, every key is always present here; selectAllAccess is null when there
        // is no scope.
        return new Dictionary<string, object>
        {
            ["projectId"] = Project.ProjectId,
            ["name"] = Project.Name,
            ["physicalPath"] = Project.PhysicalPath,
            ["accessType"] = Project.AccessType,
            ["isWholeProject"] = Project.IsWholeProject,
            ["isSelectAll"] = Project.RepositoryScope is not null,
            ["selectAllAccess"] = Project.RepositoryScope?.AccessType,
            ["repositories"] = Repositories
                .Select(repository => new Dictionary<string, object?>
                {
                    ["path"] = repository.Path,
                    ["name"] = repository.Name,
                    ["displayName"] = repository.DisplayName,
                    ["accessType"] = repository.AccessType ?? "write"
                })
                .ToList(),
            ["repositoryScopeFallback"] = RepositoryScopeFallback
        };
    }
}
