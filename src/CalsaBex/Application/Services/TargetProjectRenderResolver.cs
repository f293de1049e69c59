using CalsaBex.DomainServices;
using CalsaBex.Models;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Turns the normalized target projects of a request into the repositories a prompt shows. A
/// project with a select-all scope gets the repositories its MonoSpecs config lists now; when that
/// query fails it falls back to its explicit list and is flagged. Other projects keep their list.
/// </summary>
public static class TargetProjectRenderResolver
{
    public static async Task<List<RenderedTargetProject>> ResolveAsync(
        IProjectRepository projectRepository,
        SelectAllRepositoryResolver selectAllRepositoryResolver,
        ILogger logger,
        IReadOnlyList<NormalizedTargetProject> projects)
    {
        var rendered = new List<RenderedTargetProject>(projects.Count);
        foreach (var project in projects)
        {
            if (project.RepositoryScope is null)
            {
                rendered.Add(new RenderedTargetProject(project, project.Repositories ?? [], false));
                continue;
            }

            var storedProject = await projectRepository.GetByIdDirectAsync(ProjectId.New(project.ProjectId));
            var resolution = await selectAllRepositoryResolver.ResolveAsync(storedProject!, project.RepositoryScope.AccessType);
            switch (resolution.Status)
            {
                case SelectAllRepositoryResolutionStatus.ProjectMissing:
                    throw new SessionCreationRequestException($"Target project '{project.ProjectId}' does not exist.");
                case SelectAllRepositoryResolutionStatus.QueryFailed:
                    logger.LogWarning(
                        "Select-all scope of target project {ProjectId} fell back to its explicit list: {FailureMessage}",
                        project.ProjectId,
                        resolution.FailureMessage);
                    rendered.Add(new RenderedTargetProject(project, project.Repositories ?? [], true));
                    break;
                default:
                    rendered.Add(new RenderedTargetProject(project, resolution.Repositories, false));
                    break;
            }
        }

        return rendered;
    }
}
