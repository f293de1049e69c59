/*
 * Loads a project's standard words, with an optional refresh. It also loads or saves a separate
 * management document, always by project id and root.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface IProjectStandardWordsStore
    {
        Task<ProjectStandardWordsResponseDto> LoadAsync(
            Guid projectId,
            string projectRoot,
            bool refresh = false,
            CancellationToken cancellationToken = default);

        Task<ProjectStandardWordsManagementDocumentDto> LoadManagementAsync(
            Guid projectId,
            string projectRoot,
            CancellationToken cancellationToken = default);

        Task<ProjectStandardWordsManagementDocumentDto> SaveManagementAsync(
            Guid projectId,
            string projectRoot,
            SaveProjectStandardWordsManagementRequestDto request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Synchronous, and keyed only by the project root, not by the project id.
        /// </summary>
        void Invalidate(string projectRoot);
    }
}
