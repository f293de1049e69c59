using CalsaBex.DomainServices;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

/// <remarks>
/// Keep Git project lookup on a singleton service so the grain does not inject
/// transaction-backed domain repositories. This preserves the hot-start database isolation.
/// </remarks>
[AutoConstructor]
internal partial class ProjectGitGrainDbService : DomainService
{
    private readonly IProjectRepository _projectRepository;

    /// <summary>
    /// Single lookup by id. Callers must handle a null project, as the return type allows.
    /// </summary>
    internal async Task<Project?> GetProjectAsync(ProjectId projectId)
    {
        return await _projectRepository.GetAsync(projectId);
    }
}
