using Orleans;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Contract for the Project Git Grain that handles Git-related operations for a project.
/// </summary>
public interface IProjectGitGrain : IGrainWithStringKey
{
    /// <summary>
    /// Executes a Git CLI request for the specified project.
    /// </summary>
    /// <param name="request">The Git CLI request containing command details.</param>
    /// <returns>A task that represents the asynchronous operation, containing the Git CLI response.</returns>
    Task<GitCliExecuteResponseDto> ExecuteGitAsync(GitCliExecuteRequestDto request);

    /// <summary>
    /// Gets the status of the Git repository.
    /// </summary>
    /// <param name="refresh">True to refresh the status from the repository; false to use cached status.</param>
    /// <returns>A task that represents the asynchronous operation, containing the Git repository status.</returns>
    Task<GitRepositoryStatusDto> GetStatusAsync(bool refresh);

    /// <summary>
    /// Gets the Git working tree changes for the specified scope.
    /// </summary>
    /// <param name="refresh">True to refresh the changes from the repository; false to use cached changes.</param>
    /// <param name="scope">The change scope. Defaults to all changes.</param>
    /// <returns>A task that represents the asynchronous operation, containing the Git working tree changes.</returns>
    Task<GitWorkingTreeChangesDto> GetChangesAsync(bool refresh, string? scope = null);

    /// <summary>
    /// Resets the grain state.
    /// </summary>
    /// <returns>A task that represents the asynchronous reset operation.</returns>
    Task ResetStateAsync();
}
