/*
 * Declares asynchronous operations on a project's MonoSpecs setup, each keyed by the project path.
 * They read the configuration, the sub-repositories and their topology, and they load, reload,
 * initialize, validate and save the management document.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// Reads a project's MonoSpecs configuration (the repositories it gathers) and manages its
/// management document.
/// </summary>
public interface IMonoSpecsService
{
    Task<MonoSpecsConfigDto> GetConfigAsync(string projectPath);

    Task<List<RepositoryInfoDto>> GetSubRepositoriesAsync(string projectPath);

    Task<List<RepositoryInfoDto>> GetSubRepositoryTopologyAsync(string projectPath);

    Task<MonoSpecsDataDto> GetMonoSpecsDataAsync(string projectPath);

    Task<MonoSpecsManagementDto> GetManagementDocumentAsync(string projectPath);

    Task<MonoSpecsManagementDto> ReloadManagementDocumentAsync(string projectPath);

    Task<MonoSpecsManagementDto> InitializeManagementDocumentAsync(string projectPath);

    /// <summary>
    /// Takes the same request DTO as SaveManagementDocumentAsync, so an update can be checked
    /// before it is saved.
    /// </summary>
    Task ValidateManagementDocumentAsync(string projectPath, UpdateMonoSpecsManagementRequestDto request);

    Task SaveManagementDocumentAsync(string projectPath, UpdateMonoSpecsManagementRequestDto request);
}
