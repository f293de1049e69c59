/*
 * Community gallery operations for Calrero tasks: fetch the index, fetch one task's detail, or
 * install or upgrade a task by id.
 */
#pragma warning disable CS8618
#nullable disable
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services
{
    public interface ICalreroTaskCommunityGalleryService
    {
        /// <summary>
        /// forceRefresh defaults to false; passing true requests a refreshed index.
        /// </summary>
        Task<CommunityGalleryIndexResult> GetIndexAsync(bool forceRefresh = false, CancellationToken cancellationToken = default);
        Task<CommunityGalleryDetailResult> GetDetailAsync(string taskId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Install and upgrade take the same task id as GetDetailAsync, and each returns its own
        /// result type.
        /// </summary>
        Task<CommunityGalleryInstallResult> InstallAsync(string taskId, CancellationToken cancellationToken = default);
        Task<CommunityGalleryUpgradeResult> UpgradeAsync(string taskId, CancellationToken cancellationToken = default);
    }

}
