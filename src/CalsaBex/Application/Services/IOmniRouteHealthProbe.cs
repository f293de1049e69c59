using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// What the OmniRoute health monitor grain asks of the probe: one forced check, the normalized
/// settings, a placeholder for before the first check, and the response pushed to clients.
/// </summary>
public interface IOmniRouteHealthProbe
{
    Task<OmniRouteHealthSnapshotDto> ProbeAsync(CancellationToken cancellationToken = default);

    Task<OmniRouteSettingsSnapshot> ReadNormalizedSettingsAsync(CancellationToken cancellationToken = default);

    OmniRouteHealthSnapshotDto CreatePendingSnapshot(OmniRouteSettingsSnapshot settings);

    OmniRouteSettingsResponseDto BuildResponse(OmniRouteSettingsSnapshot settingsSnapshot, OmniRouteHealthSnapshotDto healthSnapshot);
}
