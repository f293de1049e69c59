/*
 * Picks a default Git config profile from the stored document. The profile whose Id matches
 * LastSelectedId under ordinal comparison wins; otherwise the first profile with a non-blank Name
 * and Email is chosen; otherwise the result is null. Null entries in the list are skipped.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class DefaultGitProfileResolver(IGitConfigStore gitConfigStore) : IDefaultGitProfileResolver, ITransientDependency
{
    private readonly IGitConfigStore _gitConfigStore = gitConfigStore;

    public async Task<GitConfigProfileDto?> ResolveAsync(CancellationToken cancellationToken = default)
    {
        var document = await _gitConfigStore.LoadAsync(cancellationToken);
        var profiles = document.Profiles.Items;
        var lastSelectedId = document.Profiles.LastSelectedId;

        if (!string.IsNullOrWhiteSpace(lastSelectedId))
        {
            var preferredProfile = profiles.FirstOrDefault(profile =>
                profile is not null &&
                string.Equals(profile.Id, lastSelectedId, StringComparison.Ordinal));

            // A remembered profile is returned even if its Name or Email is blank; only the
            // fallback requires both.
            if (preferredProfile is not null)
            {
                return preferredProfile;
            }
        }

        return profiles.FirstOrDefault(profile =>
            profile is not null &&
            !string.IsNullOrWhiteSpace(profile.Name) &&
            !string.IsNullOrWhiteSpace(profile.Email));
    }
}
