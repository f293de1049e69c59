/*
 * Persists per-slug on/off flags for built-in skills as a slug-to-bool map. The map can be read
 * asynchronously or synchronously, and writes go one entry at a time.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface IBuiltInSkillAvailabilityStore
    {
        Task<IReadOnlyDictionary<string, bool>> LoadEntriesAsync(CancellationToken cancellationToken = default);
        IReadOnlyDictionary<string, bool> LoadEntries();
        Task SetEntryAsync(string slug, bool enabled, CancellationToken cancellationToken = default);
    }
}
