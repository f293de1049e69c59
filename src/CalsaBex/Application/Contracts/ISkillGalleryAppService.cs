/*
 * Declares the ABP skill gallery service. It reads the local skill inventory and built-in skill
 * details, and toggles whether a built-in skill is available. It also manages user skill bases,
 * including adding, rescanning, removing and setting excluded folders, and whether a user skill is
 * enabled. Every call takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

public interface ISkillGalleryAppService : IApplicationService
{
    Task<LocalSkillInventoryResponseDto> GetLocalSkillsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Built-in skills are addressed by slug.
    /// </summary>
    Task<BuiltInSkillDetailDto> GetBuiltInSkillDetailAsync(string slug, CancellationToken cancellationToken = default);

    Task<SetBuiltInSkillAvailabilityResultDto> SetBuiltInSkillAvailabilityAsync(
        SetBuiltInSkillAvailabilityRequestDto input,
        CancellationToken cancellationToken = default);

    Task<UserSkillBaseListResultDto> ListUserSkillBasesAsync(CancellationToken cancellationToken = default);

    Task<UserSkillBaseResultDto> AddUserSkillBaseAsync(
        AddUserSkillBaseRequestDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Rescan and remove address a base by its string id, whereas adding a base and setting its
    /// excluded folders pass a request DTO.
    /// </summary>
    Task<UserSkillBaseResultDto> RescanUserSkillBaseAsync(
        string baseId,
        CancellationToken cancellationToken = default);

    Task<RemoveUserSkillBaseResultDto> RemoveUserSkillBaseAsync(
        string baseId,
        CancellationToken cancellationToken = default);

    Task<UserSkillBaseResultDto> SetUserSkillBaseExcludedFoldersAsync(
        SetUserSkillBaseExcludedFoldersRequestDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Enabling a user skill has its own request and result types, apart from the base-level calls.
    /// </summary>
    Task<SetUserSkillEnabledResultDto> SetUserSkillEnabledAsync(
        SetUserSkillEnabledRequestDto input,
        CancellationToken cancellationToken = default);
}
