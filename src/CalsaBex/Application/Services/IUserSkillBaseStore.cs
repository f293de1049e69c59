/*
 * Persists user skill base settings through both a synchronous Load and an async LoadAsync.
 * AddBaseAsync writes a whole record. Remove and the two update methods return a bool. Per-skill
 * global state is keyed by base id plus slug.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public interface IUserSkillBaseStore
{
    UserSkillBaseSettings Load();

    Task<UserSkillBaseSettings> LoadAsync(CancellationToken cancellationToken = default);

    Task AddBaseAsync(UserSkillBaseRecord record, CancellationToken cancellationToken = default);

    Task<bool> RemoveBaseAsync(string baseId, CancellationToken cancellationToken = default);

    Task<bool> SetGlobalStateAsync(
        string baseId,
        string slug,
        bool enabled,
        CancellationToken cancellationToken = default);

    Task<bool> SetExcludedFoldersAsync(
        string baseId,
        IReadOnlyList<string> folders,
        CancellationToken cancellationToken = default);
}
