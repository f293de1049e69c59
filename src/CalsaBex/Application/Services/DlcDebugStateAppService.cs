using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Dlc;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and writes the per-add-on program option (the disable switch) of one DLC for the debug
/// panel, next to the access state the DLC check computes. The switch can only turn an add-on off;
/// an enable override is refused, because honouring it would pass the access check (signed grant,
/// hashes, key validity, revocation).
/// </summary>
[AutoConstructor]
public partial class DlcDebugStateAppService : ApplicationService
{
    /// <summary>
    /// A request without an id reads the turbo-engine add-on, the one add-on the program options
    /// name.
    /// </summary>
    private const string DefaultDlcId = "calsabex.turbo-engine";
    private const string DebugSource = "debug";

    private readonly IGrainFactory _grainFactory;
    private readonly IDlcProgramOptionReader _programOptionReader;

    public async Task<DlcDebugStateDto> GetAsync(string? dlcId, CancellationToken cancellationToken = default)
    {
        var normalizedDlcId = DlcIdCanonicalizer.NormalizeCanonical(dlcId, DefaultDlcId);
        var option = await _programOptionReader.GetProgramOptionAsync(normalizedDlcId, cancellationToken);
        var disableOverride = await _grainFactory.GetSystemConfigurationGrain().GetDlcDisableOverrideAsync(normalizedDlcId);
        var accessState = await _grainFactory.GetDlcAccessStateGrain(normalizedDlcId).GetAccessStateAsync();
        return new DlcDebugStateDto
        {
            DlcId = normalizedDlcId,
            IsDisabled = option.IsDisabled,
            IsEnabled = !option.IsDisabled,
            // A switch never written has no time of its own; the state is then as of the access
            // check.
            UpdatedAtUtc = option.UpdatedAtUtc ?? accessState.ResolvedAtUtc,
            Source = option.Source,
            AccessState = accessState.ToInstallationStateDto(),
            DisableOverrideActive = disableOverride.IsDisabled,
            OverrideUpdatedAtUtc = disableOverride.UpdatedAtUtc,
            OverrideSource = disableOverride.Source,
            // No enable override is stored: this reports whether the effective state is active
            // beyond the host's own check, which the access resolution never allows.
            EnableOverrideActive = accessState.IsActive && !accessState.HostIsActive
        };
    }

    public async Task<DlcDebugStateDto> UpdateAsync(UpdateDlcDebugStateRequestDto input, CancellationToken cancellationToken = default)
    {
        if (input.EnableOverrideActive)
        {
            throw new UserFriendlyException(
                "An enable override is not accepted: a DLC is active only when its own access check passes.",
                "PCode.DlcDebugState.EnableOverrideRefused");
        }

        var dlcId = DlcIdCanonicalizer.NormalizeCanonical(input.DlcId, DefaultDlcId);
        var grain = _grainFactory.GetSystemConfigurationGrain();
        var now = DateTimeOffset.UtcNow;
        var requestedDisabled = input.IsDisabled ?? !input.IsEnabled;
        if (input.DisableOverrideActive || requestedDisabled == true)
        {
            await grain.SetDlcDisableOverrideAsync(new DlcDisableOverrideSnapshot { DlcId = dlcId, IsDisabled = true, UpdatedAtUtc = now, Source = DebugSource });
        }
        else if (requestedDisabled == false)
        {
            // Switching the option back on only lifts the switch; the access check still decides.
            await grain.SetDlcProgramOptionAsync(new DlcProgramOptionSnapshot { DlcId = dlcId, IsDisabled = false, UpdatedAtUtc = now, Source = DebugSource });
        }
        else
        {
            // No switch named and no disable override asked for: a stored disable override is cleared.
            await grain.SetDlcDisableOverrideAsync(new DlcDisableOverrideSnapshot { DlcId = dlcId });
        }

        await _grainFactory.GetDlcAccessStateGrain(dlcId).RefreshAccessStateAsync();
        return await GetAsync(dlcId, cancellationToken);
    }
}
