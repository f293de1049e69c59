/*
 * Exposes Steam to the application layer. The achievement list pairs each entry of the local
 * catalog with what the platform client reports. Config updates are validated, saved through the
 * store and answered with effective values. A sync request is checked for its mode and handed to
 * the sync service. Input errors throw BusinessException with SteamErrorCodes.Validation.
 */
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

/// <summary>
/// Steam endpoints: the catalog's achievements with the state Steam reports, the stored Steam
/// configuration, and a manual achievement sync.
/// </summary>
public sealed class SteamAppService : ApplicationService, ISteamAppService
{
    private readonly IOptions<SteamOptions> _options;
    private readonly ISteamConfigurationStore _configurationStore;
    private readonly ISteamPlatformClient _platformClient;
    private readonly ISteamAchievementSyncService _syncService;
    private readonly SteamAchievementCatalog _catalog;

    public SteamAppService(
        IOptions<SteamOptions> options,
        ISteamConfigurationStore configurationStore,
        ISteamPlatformClient platformClient,
        ISteamAchievementSyncService syncService,
        SteamAchievementCatalog catalog)
    {
        _options = options;
        _configurationStore = configurationStore;
        _platformClient = platformClient;
        _syncService = syncService;
        _catalog = catalog;
    }

    public async Task<SteamAchievementListResponseDto> ListAchievementsAsync(CancellationToken cancellationToken = default)
    {
        // The platform client throws the Steam error codes (disabled, incomplete, unavailable);
        // the controller maps them to status codes.
        var remoteAchievements = await _platformClient.GetPlayerAchievementsAsync(cancellationToken);
        // Grouping first keeps the first of any ids that differ only in case; ToDictionary alone
        // would throw on such a pair under the case-insensitive comparer.
        var remoteById = remoteAchievements
            .GroupBy(item => item.SteamAchievementId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // The local catalog drives the list. An achievement Steam returns that the catalog lacks
        // is left out. A catalog entry Steam did not return still appears, with ReturnedBySteam
        // and Achieved false. Items are ordered by local id with ordinal comparison.
        return new SteamAchievementListResponseDto
        {
            Items = _catalog.SteamAchievementIds
                .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                .Select(pair =>
                {
                    // On a miss remote stays null, which yields the false and null defaults below.
                    remoteById.TryGetValue(pair.Value, out var remote);
                    return new SteamAchievementDto
                    {
                        LocalAchievementId = pair.Key,
                        SteamAchievementId = pair.Value,
                        ReturnedBySteam = remote is not null,
                        Achieved = remote?.Achieved ?? false,
                        UnlockedAtUtc = remote?.UnlockedAtUtc
                    };
                })
                .ToList()
        };
    }

    public async Task<SteamConfigDto> UpdateConfigAsync(
        UpdateSteamConfigRequestDto input,
        CancellationToken cancellationToken = default)
    {
        if (input is null)
        {
            throw new BusinessException(SteamErrorCodes.Validation, "A Steam configuration body is required.");
        }

        // Zero passes this check; the store keeps only values above zero, so zero clears a stored
        // app id.
        if (input.SteamAppId < 0)
        {
            throw new BusinessException(SteamErrorCodes.Validation, "The Steam app ID cannot be negative.");
        }

        // Null fields leave stored values unchanged; the store decides what a blank value clears.
        var state = await _configurationStore.SaveAsync(
            new SteamConfigurationUpdate(input.SteamAppId, input.SteamUserId, input.ApiKey),
            cancellationToken);

        // Enabled and the sync flag come from options alone; only app id, user id and key presence
        // reflect the store.
        return new SteamConfigDto
        {
            Enabled = _options.Value.Enabled,
            AchievementSyncEnabled = _options.Value.IsAchievementSyncActive(),
            // Stored values win; the configured options fill what the store leaves empty, as in
            // the platform client.
            SteamAppId = state.SteamAppId ?? _options.Value.AppId,
            SteamUserId = state.SteamUserId ?? _options.Value.SteamUserId,
            HasApiKey = !string.IsNullOrWhiteSpace(state.ProtectedApiKey)
        };
    }

    public async Task<SteamSyncResultDto> SyncAsync(
        SteamSyncRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // Normalize trims and lower-cases, so " FULL " runs as full and a null body or blank mode
        // runs incremental.
        var mode = SteamSyncModes.Normalize(input?.Mode);
        if (mode is not (SteamSyncModes.Incremental or SteamSyncModes.Full))
        {
            // The message echoes the raw mode as sent, not the normalized one.
            throw new BusinessException(
                SteamErrorCodes.Validation,
                $"Unknown Steam sync mode '{input?.Mode}'. Use '{SteamSyncModes.Incremental}' or '{SteamSyncModes.Full}'.");
        }

        return await _syncService.SyncAsync(mode, cancellationToken);
    }
}
