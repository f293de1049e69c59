/*
 * Manages a list of custom hero avatars: reading it, deleting one by id, and reordering by a list
 * of ids. Delete and reorder both return the resulting list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Services;

public interface IHeroAvatarLibraryAppService
{
    Task<List<CalsaBex.Application.Contracts.Dto.HeroCustomAvatarDto>> GetListAsync();

    Task<List<CalsaBex.Application.Contracts.Dto.HeroCustomAvatarDto>> DeleteAsync(
        string avatarId,
        CancellationToken cancellationToken = default);

    Task<List<CalsaBex.Application.Contracts.Dto.HeroCustomAvatarDto>> ReorderAsync(
        List<string> avatarIds,
        CancellationToken cancellationToken = default);
}
