using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and saves the Magpie connection settings. The base URL is normalised by the Magpie
/// address rules, which reject an invalid one with a UserFriendlyException; a blank API key keeps
/// the stored one unless ClearApiKey is set.
/// </summary>
public sealed class MagpieServiceSettingsService
{
    private readonly MagpieServiceConfigurationStore _store;

    public MagpieServiceSettingsService(MagpieServiceConfigurationStore store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    public async Task<MagpieServiceConfigurationDto> GetConfigurationAsync(CancellationToken cancellationToken = default)
    {
        return ToDto(await _store.GetAsync(cancellationToken));
    }

    public async Task<MagpieServiceConfigurationDto> SaveConfigurationAsync(
        SaveMagpieServiceConfigurationDto input,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        var current = await _store.GetAsync(cancellationToken);
        var next = new MagpieServiceSettingsSnapshot
        {
            BaseUrl = TokenMonitorMagpieAddressRules.Normalize(input.BaseUrl),
            ApiKey = input.ClearApiKey
                ? null
                : string.IsNullOrWhiteSpace(input.ApiKey) ? current.ApiKey : input.ApiKey.Trim()
        };
        await _store.SaveAsync(next, cancellationToken);
        return ToDto(await _store.GetAsync(cancellationToken));
    }

    private static MagpieServiceConfigurationDto ToDto(MagpieServiceSettingsSnapshot snapshot) => new()
    {
        BaseUrl = snapshot.BaseUrl,
        HasApiKey = !string.IsNullOrWhiteSpace(snapshot.ApiKey),
        UpdatedAtUtc = snapshot.UpdatedAtUtc
    };
}
