/*
 * Forwards avatar library list, delete and reorder requests to the grain returned by
 * GetSharedCustomAvatarLibraryGrain, and returns the list that grain produces.
 */
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Services;

public sealed class HeroAvatarLibraryAppService : IHeroAvatarLibraryAppService
{
    private readonly IGrainFactory grainFactory;

    public HeroAvatarLibraryAppService(IGrainFactory grainFactory)
    {
        this.grainFactory = grainFactory;
    }

    public Task<List<HeroCustomAvatarDto>> GetListAsync()
    {
        return grainFactory.GetSharedCustomAvatarLibraryGrain().GetListAsync();
    }

    public Task<List<HeroCustomAvatarDto>> DeleteAsync(string avatarId, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once before the call. The token is not passed to the grain, so
        // the grain call itself is not cancelled.
        cancellationToken.ThrowIfCancellationRequested();
        return grainFactory.GetSharedCustomAvatarLibraryGrain().DeleteAsync(avatarId);
    }

    public Task<List<HeroCustomAvatarDto>> ReorderAsync(List<string> avatarIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return grainFactory.GetSharedCustomAvatarLibraryGrain().ReorderAsync(avatarIds);
    }
}
