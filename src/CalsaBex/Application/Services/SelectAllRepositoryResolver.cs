/*
 * Works out which repositories a project's select-all scope covers: for a mono-specs project,
 * every sub-repository except the main one, each tagged with the caller's access type.
 * ResolveAsync first reads the project's mono-specs config and only then lists sub-repositories,
 * wrapping each outcome in a resolution record instead of rethrowing. A null project yields
 * ProjectMissing. A non-mono-specs project, or a missing config, yields Resolved with an empty
 * list. Any other exception is logged and yields QueryFailed carrying its message.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed record SelectAllRepositoryResolution(
    SelectAllRepositoryResolutionStatus Status,
    IReadOnlyList<TargetRepositoryDto> Repositories,
    string? FailureMessage = null);

public sealed class SelectAllRepositoryResolver : ITransientDependency
{
    private readonly IMonoSpecsService monoSpecsService;
    private readonly ILogger<SelectAllRepositoryResolver> logger;

    public SelectAllRepositoryResolver(
        IMonoSpecsService monoSpecsService,
        ILogger<SelectAllRepositoryResolver> logger)
    {
        this.monoSpecsService = monoSpecsService;
        this.logger = logger;
    }

    public async Task<SelectAllRepositoryResolution> ResolveAsync(Project project, string accessType)
    {
        if (project is null)
        {
            return new SelectAllRepositoryResolution(
                SelectAllRepositoryResolutionStatus.ProjectMissing,
                Array.Empty<TargetRepositoryDto>(),
                "Project does not exist.");
        }

        try
        {
            var config = await monoSpecsService.GetConfigAsync(project.Path);
            // A project that is not mono-specs has no sub-repositories to select, so the scope is
            // empty but still counts as resolved.
            if (!config.IsMonoSpecs)
            {
                return Resolved(Array.Empty<TargetRepositoryDto>());
            }

            var repositories = await monoSpecsService.GetSubRepositoriesAsync(project.Path);
            // The main repository is excluded; every remaining entry copies path and names and
            // takes the access type passed in.
            var targets = repositories
                .Where(repository => !IsMainRepository(repository.Path))
                .Select(repository => new TargetRepositoryDto
                {
                    Path = repository.Path,
                    Name = repository.Name,
                    DisplayName = repository.DisplayName,
                    AccessType = accessType,
                })
                .ToList();
            return Resolved(targets);
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            // A missing config is treated like a non-mono-specs project: an empty but resolved
            // scope, not a failure.
            return Resolved(Array.Empty<TargetRepositoryDto>());
        }
        catch (Exception ex)
        {
            // The exception is logged here because the returned record keeps only its message.
            logger.LogError(ex, "Could not resolve the select-all repository scope for project {ProjectId}.", project.Id.Value);
            return new SelectAllRepositoryResolution(
                SelectAllRepositoryResolutionStatus.QueryFailed,
                Array.Empty<TargetRepositoryDto>(),
                ex.Message);
        }
    }

    /// <summary>
    /// A blank path, or one that trims to "." once surrounding whitespace and trailing slashes are
    /// removed (for example " ./" or ".\\"), counts as the main repository.
    /// </summary>
    private static bool IsMainRepository(string? path)
    {
        return string.IsNullOrWhiteSpace(path) ||
               string.Equals(path.Trim().TrimEnd('/', '\\'), ".", StringComparison.Ordinal);
    }

    internal static SelectAllRepositoryResolution Resolved(IReadOnlyList<TargetRepositoryDto> repositories)
    {
        return new SelectAllRepositoryResolution(
            SelectAllRepositoryResolutionStatus.Resolved,
            repositories);
    }
}
