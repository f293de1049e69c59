/*
 * Asynchronously provides hero agent CLI presets as a single snapshot, not as individual lookups.
 */
#pragma warning disable CS8618
#nullable disable
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public interface IHeroAgentCliPresetProvider
    {
        Task<HeroAgentCliPresetSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
    }
}
