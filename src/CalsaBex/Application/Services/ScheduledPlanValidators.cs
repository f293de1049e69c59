/*
 * Checks scheduled-plan project references against stored projects through the project repository.
 * The lookup reports whether an id resolves to a stored project, while the target validator runs
 * the shared session target-project normalization and turns its request failure into a message.
 */
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public sealed record ScheduledPlanValidationError(string Field, string Message);

public sealed class ScheduledPlanProjectLookup : IScheduledPlanProjectLookup, ITransientDependency
{
    private readonly IProjectRepository _projectRepository;

    public ScheduledPlanProjectLookup(IProjectRepository projectRepository)
    {
        _projectRepository = projectRepository;
    }

    public async Task<bool> ExistsAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // An empty id counts as missing without querying the repository.
        if (projectId == Guid.Empty)
        {
            return false;
        }

        // The project exists exactly when the direct lookup returns a non-null result.
        return await _projectRepository.GetByIdDirectAsync(ProjectId.New(projectId), cancellationToken) is not null;
    }
}

public sealed class ScheduledPlanTargetProjectValidator : IScheduledPlanTargetProjectValidator, ITransientDependency
{
    private readonly IProjectRepository _projectRepository;
    private readonly IMonoSpecsService _monoSpecsService;

    public ScheduledPlanTargetProjectValidator(
        IProjectRepository projectRepository,
        IMonoSpecsService monoSpecsService)
    {
        _projectRepository = projectRepository;
        _monoSpecsService = monoSpecsService;
    }

    public async Task<string?> ValidateAsync(
        Guid ownerProjectId,
        IReadOnlyList<TargetProjectReferenceDto>? targetProjects,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The normalized result is discarded; only whether normalization throws decides
            // validity.
            await SessionCreationSupport.NormalizeTargetProjectsAsync(
                _projectRepository,
                _monoSpecsService,
                ownerProjectId,
                targetProjects);
            // Null signals that the target projects are valid.
            return null;
        }
        catch (SessionCreationRequestException ex)
        {
            // Only this exception type becomes a message; any other exception propagates to the
            // caller.
            return ex.Message;
        }
    }
}
