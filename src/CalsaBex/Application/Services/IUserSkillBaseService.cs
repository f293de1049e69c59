/*
 * Application contract for user skill bases. It lists, adds, rescans and removes bases, sets
 * excluded folders, and enables or disables single skills, each returning a result DTO. Rescan and
 * remove take a bare base id, while the other edits take request DTOs.
 */
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IUserSkillBaseService
{
    Task<UserSkillBaseListResultDto> ListAsync(CancellationToken cancellationToken = default);

    Task<UserSkillBaseResultDto> AddAsync(
        AddUserSkillBaseRequestDto request,
        CancellationToken cancellationToken = default);

    Task<UserSkillBaseResultDto> RescanAsync(string baseId, CancellationToken cancellationToken = default);

    Task<RemoveUserSkillBaseResultDto> RemoveAsync(string baseId, CancellationToken cancellationToken = default);

    Task<UserSkillBaseResultDto> SetExcludedFoldersAsync(
        SetUserSkillBaseExcludedFoldersRequestDto request,
        CancellationToken cancellationToken = default);

    Task<SetUserSkillEnabledResultDto> SetEnabledAsync(
        SetUserSkillEnabledRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// These two reads are synchronous, unlike the rest, and take only a cancellation token.
    /// </summary>
    UserSkillLaunchSnapshot GetLaunchSnapshot(CancellationToken cancellationToken = default);

    IReadOnlyList<UserSkillLaunchSkillState> GetReadySkills(CancellationToken cancellationToken = default);
}
