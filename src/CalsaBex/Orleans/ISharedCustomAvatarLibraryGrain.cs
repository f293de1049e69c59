/*
 * Orleans contract for a shared custom avatar library on a string-keyed grain, where the two read
 * methods may interleave with registering, deleting or reordering.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

[Alias("CalsaBex.Orleans.ISharedCustomAvatarLibraryGrain")]
public interface ISharedCustomAvatarLibraryGrain : IGrainWithStringKey
{
    [Alias("GetListAsync")]
    [AlwaysInterleave]
    Task<List<HeroCustomAvatarDto>> GetListAsync();

    [Alias("GetAsync")]
    [AlwaysInterleave]
    Task<HeroCustomAvatarDto> GetAsync(string avatarId);

    [Alias("RegisterUploadAsync")]
    Task<HeroCustomAvatarDto> RegisterUploadAsync(HeroCustomAvatarDto avatar);

    /// <summary>
    /// Delete and reorder both return a list of avatars, while registering an upload returns the
    /// single registered avatar.
    /// </summary>
    [Alias("DeleteAsync")]
    Task<List<HeroCustomAvatarDto>> DeleteAsync(string avatarId);

    [Alias("ReorderAsync")]
    Task<List<HeroCustomAvatarDto>> ReorderAsync(List<string> avatarIds);
}
