/*
 * Declares the ABP project application service: project CRUD and paging, plus per-project
 * operations for code-server launch, the repository URL, MonoSpecs configuration and checkouts,
 * standard words, design documents and the design site, text files and the prompt library. Most
 * per-project calls take the project Guid first. CreateAsync, GetListAsync,
 * CreateDemoProjectAsync, OpenResolvedPathInCodeServerAsync and the three validation and scan
 * calls at the end take no project id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface IProjectAppService
    : IApplicationService
{
    Task<ProjectDto> GetAsync(Guid id);

    /// <summary>
    /// Uses ABP's standard request with skip count, max result count and sorting string, and
    /// returns a total count with one page of items.
    /// </summary>
    Task<PagedResultDto<ProjectDto>> GetListAsync(PagedAndSortedResultRequestDto input);

    Task<ProjectDto> CreateAsync(CreateProjectDto input);

    Task<ProjectDto> CreateDemoProjectAsync();

    Task<ProjectDto> UpdateAsync(Guid id, UpdateProjectDto input);

    Task DeleteAsync(Guid id);

    Task<VsCodeServerLaunchResponseDto> OpenInCodeServerAsync(Guid id, string? currentInterfaceLanguage = null, string? subPath = null);

    /// <summary>
    /// Takes an already resolved path in place of a project id.
    /// </summary>
    Task<VsCodeServerLaunchResponseDto> OpenResolvedPathInCodeServerAsync(string resolvedPath, string? currentInterfaceLanguage = null);

    Task<RepositoryUrlResponseDto> GetRepositoryUrlAsync(Guid id);

    Task<MonoSpecsManagementDto> GetMonoSpecsManagementAsync(Guid id);

    /// <summary>
    /// Reload, initialize and update all return the same MonoSpecsManagementDto as the read, so a
    /// caller can replace its view with any of their results.
    /// </summary>
    Task<MonoSpecsManagementDto> ReloadMonoSpecsAsync(Guid id);

    Task<MonoSpecsCloneRepositoriesResponseDto> CloneMonoSpecsRepositoriesAsync(
        Guid id,
        MonoSpecsCloneRepositoriesRequestDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// force defaults to false, so a forced removal has to be requested explicitly.
    /// </summary>
    Task<MonoSpecsRemoveCheckoutResponseDto> RemoveMonoSpecsRepositoryCheckoutAsync(
        Guid id,
        string path,
        bool force = false);

    /// <summary>
    /// refresh defaults to false, so a plain call does not ask for a refresh.
    /// </summary>
    Task<ProjectStandardWordsResponseDto> GetStandardWordsAsync(
        Guid id,
        bool refresh = false,
        CancellationToken cancellationToken = default);

    Task<ProjectStandardWordsManagementDocumentDto> GetStandardWordsManagementAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<ProjectStandardWordsManagementDocumentDto> SaveStandardWordsManagementAsync(
        Guid id,
        SaveProjectStandardWordsManagementRequestDto input,
        CancellationToken cancellationToken = default);

    Task<MonoSpecsManagementDto> InitializeMonoSpecsAsync(Guid id);

    Task<MonoSpecsManagementDto> UpdateMonoSpecsManagementAsync(
        Guid id,
        UpdateMonoSpecsManagementRequestDto input);

    Task<ProjectDesignDocumentDto> GetDesignDocumentAsync(Guid id, string? repositoryPath = null);

    Task<SaveProjectDesignDocumentResultDto> SaveDesignDocumentAsync(Guid id, UpdateProjectDesignDocumentRequestDto input);

    Task<ProjectDesignSiteIndexDto> GetDesignSiteIndexAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<ProjectDesignSiteDocumentDto> GetDesignSiteDocumentAsync(
        Guid id,
        string slug,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// When the caller omits theme, it defaults to the string "light".
    /// </summary>
    Task<ProjectDesignSitePreviewResultDto> GetDesignSitePreviewAsync(
        Guid id,
        string slug,
        string theme = "light",
        CancellationToken cancellationToken = default);

    Task<ProjectTextFileListDto> GetTextFilesAsync(
        Guid id,
        string? path = null,
        CancellationToken cancellationToken = default);

    Task<ProjectPromptLibraryDto> GetPromptLibraryAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<ProjectPromptLibraryDto> SavePromptAsync(
        Guid id,
        string fileName,
        SaveProjectPromptRequestDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deleting needs the expected hash as well as the file name. Like every other prompt call
    /// here, it returns the whole library rather than the one prompt.
    /// </summary>
    Task<ProjectPromptLibraryDto> DeletePromptAsync(
        Guid id,
        string fileName,
        string expectedHash,
        CancellationToken cancellationToken = default);

    Task<ProjectPromptLibraryDto> SavePromptCollectionsAsync(
        Guid id,
        ReplaceProjectPromptCollectionsRequestDto input,
        CancellationToken cancellationToken = default);

    Task<ProjectPromptLibraryDto> SyncPromptLibraryAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// These three calls take a path or request DTO and no project id.
    /// </summary>
    Task<PathValidationResponseDto> ValidatePathAsync(string path);

    Task<ScanGitReposResponseDto> ScanGitReposAsync(ScanGitReposRequestDto request);

    Task<ValidateMonoSpecsResponseDto> ValidateMonoSpecsConfigAsync(ValidateMonoSpecsRequestDto request);
}
