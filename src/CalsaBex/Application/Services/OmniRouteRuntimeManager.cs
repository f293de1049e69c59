using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps the OmniRoute runtime status in the system configuration grain. The program starts no
/// OmniRoute process (managed startup is normalized off): the runtime is the gateway at the
/// configured endpoint, unmanaged, and its state follows the last model-list request.
/// </summary>
public sealed class OmniRouteRuntimeManager
{
    private readonly global::Orleans.IGrainFactory _grainFactory;

    public OmniRouteRuntimeManager(global::Orleans.IGrainFactory grainFactory)
    {
        _grainFactory = grainFactory;
    }

    public async Task<OmniRouteRuntimeStatusSnapshot> MarkDisabledAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = new OmniRouteRuntimeStatusSnapshot
        {
            Status = OmniRouteRuntimeStatusKind.Disabled,
            StatusMessage = "OmniRoute API endpoint is not configured.",
            LastAttemptedAtUtc = DateTimeOffset.UtcNow
        };
        await _grainFactory.GetSystemConfigurationGrain().SetOmniRouteRuntimeStatusAsync(snapshot);
        return snapshot;
    }

    public async Task<OmniRouteRuntimeStatusSnapshot> RefreshUnmanagedStateFromModelsAsync(
        OmniRouteSettingsSnapshot settingsSnapshot,
        OmniRouteRuntimeStatusSnapshot runtimeSnapshot,
        OmniRouteModelsFetchResult fetchResult,
        CancellationToken cancellationToken = default)
    {
        var snapshot = new OmniRouteRuntimeStatusSnapshot
        {
            Status = fetchResult.Success ? OmniRouteRuntimeStatusKind.Unmanaged : OmniRouteRuntimeStatusKind.Unhealthy,
            StatusMessage = fetchResult.Success
                ? $"OmniRoute at {settingsSnapshot.ApiEndpoint} lists {fetchResult.Entries.Count} models."
                : $"OmniRoute at {settingsSnapshot.ApiEndpoint} is not usable.",
            LastAttemptedAtUtc = fetchResult.AttemptedAtUtc,
            LastStartedAtUtc = runtimeSnapshot.LastStartedAtUtc,
            LastHealthyAtUtc = fetchResult.Success ? fetchResult.AttemptedAtUtc : runtimeSnapshot.LastHealthyAtUtc,
            LastError = fetchResult.Error ?? string.Empty,
            BaseUrl = fetchResult.BaseUrl,
            OwnsRuntime = false
        };
        await _grainFactory.GetSystemConfigurationGrain().SetOmniRouteRuntimeStatusAsync(snapshot);
        return snapshot;
    }

    /// <summary>
    /// The status reads as the kind's name in lower case ("unmanaged", "unhealthy", ...); empty
    /// texts become null.
    /// </summary>
    public static OmniRouteRuntimeStatusDto MapRuntime(OmniRouteRuntimeStatusSnapshot snapshot)
    {
        return new OmniRouteRuntimeStatusDto
        {
            Status = snapshot.Status.ToString().ToLowerInvariant(),
            ManagedProcessId = snapshot.ManagedProcessId,
            LastAttemptedAtUtc = snapshot.LastAttemptedAtUtc,
            LastStartedAtUtc = snapshot.LastStartedAtUtc,
            LastHealthyAtUtc = snapshot.LastHealthyAtUtc,
            LastError = string.IsNullOrEmpty(snapshot.LastError) ? null : snapshot.LastError,
            BaseUrl = string.IsNullOrEmpty(snapshot.BaseUrl) ? null : snapshot.BaseUrl,
            OwnsRuntime = snapshot.OwnsRuntime,
            StatusMessage = string.IsNullOrEmpty(snapshot.StatusMessage) ? null : snapshot.StatusMessage
        };
    }
}
