/*
 * Exposes a debug override for the game driver's probe interval. GetAsync reads the stored
 * override from the system configuration grain. UpdateAsync validates the requested value, stores
 * it with the current UTC time, then asks the game driver grain to refresh its configuration. Both
 * methods return a DTO that combines the stored override with the static driver options.
 */
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

[AutoConstructor]
public partial class QuavazoGameDriverDebugAppService : ApplicationService
{
    /// <summary>
    /// Inclusive bounds for an override. They are also reported in the DTO so a client can show the
    /// allowed range.
    /// </summary>
    internal const int MinimumProbeIntervalSeconds = 5;
    internal const int MaximumProbeIntervalSeconds = 3600;

    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<QuavazoGameDriverConfiguration> _configuration;

    public async Task<QuavazoGameDriverDebugSettingsDto> GetAsync()
    {
        var snapshot = await _grainFactory
            .GetSystemConfigurationGrain()
            .GetQuavazoGameDriverDebugSettingsAsync();

        return MapToDto(snapshot);
    }

    public async Task<QuavazoGameDriverDebugSettingsDto> UpdateAsync(
        UpdateQuavazoGameDriverDebugSettingsRequestDto request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // A null request value clears the override. An out-of-range value throws before anything
        // is stored or refreshed.
        var normalizedProbeIntervalSeconds = NormalizeProbeIntervalSeconds(request.ProbeIntervalSeconds);
        var snapshot = new QuavazoGameDriverDebugSettingsSnapshot
        {
            ProbeIntervalSecondsOverride = normalizedProbeIntervalSeconds,
            UpdatedAtUtc = DateTime.UtcNow
        };

        await _grainFactory
            .GetSystemConfigurationGrain()
            .SetQuavazoGameDriverDebugSettingsAsync(snapshot);

        // The refresh is requested only after the settings write has completed.
        await _grainFactory
            .GetGameDriverGrain()
            .RefreshConfigurationAsync();

        // Returns the snapshot just written instead of reading it back from the grain.
        return MapToDto(snapshot);
    }

    private QuavazoGameDriverDebugSettingsDto MapToDto(
        QuavazoGameDriverDebugSettingsSnapshot snapshot)
    {
        // The configured default is floored at 1, e.g. a configured 0 reports 1. The effective
        // interval is the override when one is set and this default otherwise: an override of 60
        // gives 60, and no override with a configured 30 gives 30.
        var defaultProbeIntervalSeconds = Math.Max(
            1,
            _configuration.Value.ProbeIntervalSeconds);
        var effectiveProbeIntervalSeconds = snapshot.ProbeIntervalSecondsOverride
            ?? defaultProbeIntervalSeconds;

        return new QuavazoGameDriverDebugSettingsDto
        {
            Enabled = _configuration.Value.Enabled,
            DefaultProbeIntervalSeconds = defaultProbeIntervalSeconds,
            ConfiguredProbeIntervalSeconds = snapshot.ProbeIntervalSecondsOverride,
            EffectiveProbeIntervalSeconds = effectiveProbeIntervalSeconds,
            AckWindowSeconds = _configuration.Value.AckWindowSeconds,
            MinimumAllowedProbeIntervalSeconds = MinimumProbeIntervalSeconds,
            MaximumAllowedProbeIntervalSeconds = MaximumProbeIntervalSeconds,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }

    private static int? NormalizeProbeIntervalSeconds(int? probeIntervalSeconds)
    {
        if (!probeIntervalSeconds.HasValue)
        {
            return null;
        }

        // Because the bounds are inclusive, 4 and 3601 are rejected while 5 and 3600 are accepted.
        if (probeIntervalSeconds.Value is < MinimumProbeIntervalSeconds or > MaximumProbeIntervalSeconds)
        {
            throw new UserFriendlyException(
                $"Probe interval must be between {MinimumProbeIntervalSeconds} and {MaximumProbeIntervalSeconds} seconds.");
        }

        return probeIntervalSeconds.Value;
    }
}
