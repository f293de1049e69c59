/*
 * Pushes completed global achievements to Steam and records each attempt's outcome on the global
 * achievement grain. There are three paths. A queued single unlock runs in the background. An
 * incremental run unlocks the candidates the grain returns. A full run only reads the player's
 * Steam achievements and records whether each mapped one is unlocked. Every path first checks that
 * sync is active, and batch results are tallied into a SteamSyncResultDto through AddItem.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

public sealed class SteamAchievementSyncService : ISteamAchievementSyncService
{
    /// <summary>
    /// Error messages stored on the grain and returned to callers are cut to this many characters.
    /// </summary>
    private const int MaxErrorSummaryLength = 512;
    private readonly IOptions<SteamOptions> _options;
    private readonly IGrainFactory _grainFactory;
    private readonly SteamAchievementCatalog _catalog;
    private readonly ISteamPlatformClient _steamPlatformClient;
    private readonly ILogger<SteamAchievementSyncService> _logger;

    public SteamAchievementSyncService(
        IOptions<SteamOptions> options,
        IGrainFactory grainFactory,
        SteamAchievementCatalog catalog,
        ISteamPlatformClient steamPlatformClient,
        ILogger<SteamAchievementSyncService> logger)
    {
        _options = options;
        _grainFactory = grainFactory;
        _catalog = catalog;
        _steamPlatformClient = steamPlatformClient;
        _logger = logger;
    }

    public async Task SyncCompletedAchievementsAsync(CancellationToken cancellationToken = default)
    {
        await SyncAsync("incremental", cancellationToken);
    }

    public async Task QueueAchievementSyncAsync(string localAchievementId, CancellationToken cancellationToken = default)
    {
        // When sync is disabled, nothing is queued or recorded; only an information log is
        // written.
        if (!_options.Value.IsAchievementSyncActive())
        {
            _logger.LogInformation(
                "Steam achievement sync skipped for {LocalAchievementId} because Steam integration or achievement sync is disabled.",
                localAchievementId);
            return;
        }

        if (!_catalog.TryGetSteamAchievementId(localAchievementId, out var steamAchievementId))
        {
            _logger.LogInformation(
                "Steam achievement sync skipped for unmapped local achievement {LocalAchievementId}.",
                localAchievementId);
            return;
        }

        var candidate = new GlobalAchievementSteamSyncCandidate
        {
            LocalAchievementId = localAchievementId,
            SteamAchievementId = steamAchievementId
        };

        // The unlock runs detached with no cancellation, so the returned task completes before
        // Steam is contacted and the caller's token cannot stop it; SyncCandidateAsync catches
        // unlock errors and records them as failures.
        _ = Task.Run(() => SyncCandidateAsync(candidate, CancellationToken.None));
        await Task.CompletedTask;
    }

    public async Task<SteamSyncResultDto> SyncAsync(string mode, CancellationToken cancellationToken = default)
    {
        var normalizedMode = SteamSyncModes.Normalize(mode);
        // Disabled sync returns an unconfigured result without touching the grain or Steam.
        if (!_options.Value.IsAchievementSyncActive())
        {
            _logger.LogInformation("Steam achievement sync skipped because Steam integration or achievement sync is disabled.");
            return new SteamSyncResultDto
            {
                Mode = normalizedMode,
                Enabled = _options.Value.Enabled,
                Configured = false,
                ErrorSummary = "Steam integration or achievement sync is disabled."
            };
        }

        // Any normalized mode other than full, compared ignoring case, runs incrementally.
        return string.Equals(normalizedMode, "full", StringComparison.OrdinalIgnoreCase)
            ? await SyncFullAsync(cancellationToken)
            : await SyncIncrementalAsync(cancellationToken);
    }

    private async Task<SteamSyncResultDto> SyncIncrementalAsync(CancellationToken cancellationToken)
    {
        // The grain chooses candidates from the full local-to-Steam map; they are unlocked one at
        // a time in the order returned.
        var candidates = await _grainFactory
            .GetGlobalAchievementGrain()
            .GetSteamSyncCandidatesAsync(_catalog.SteamAchievementIds);

        var result = new SteamSyncResultDto
        {
            Mode = "incremental",
            Enabled = true,
            Configured = true
        };

        foreach (var candidate in candidates)
        {
            // Cancellation is checked between candidates; a cancellation raised inside an unlock
            // is caught and recorded as a failure, and then the next check throws.
            cancellationToken.ThrowIfCancellationRequested();
            AddItem(result, await SyncCandidateAsync(candidate, cancellationToken));
        }

        return result;
    }

    private async Task<SteamSyncResultDto> SyncFullAsync(CancellationToken cancellationToken)
    {
        var result = new SteamSyncResultDto
        {
            Mode = "full",
            Enabled = true,
            Configured = true
        };

        IReadOnlyList<SteamRemoteAchievement> remoteAchievements;
        try
        {
            // Full mode never unlocks anything; it only compares Steam's reported state with the
            // map.
            remoteAchievements = await _steamPlatformClient.GetPlayerAchievementsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // If the fetch fails, every mapped achievement is recorded as failed with the same
            // summary, which also becomes the run's ErrorSummary.
            var errorSummary = BoundErrorSummary(ex.Message);
            result.ErrorSummary = errorSummary;
            foreach (var mapping in _catalog.SteamAchievementIds)
            {
                AddItem(result, await RecordSyncResultAsync(mapping.Key, mapping.Value, false, false, errorSummary, cancellationToken));
            }

            return result;
        }

        // Remote ids match ignoring case; duplicate ids in the response make this throw, outside
        // the catch above.
        var remoteById = remoteAchievements
            .ToDictionary(item => item.SteamAchievementId, StringComparer.OrdinalIgnoreCase);

        foreach (var mapping in _catalog.SteamAchievementIds)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Achievements that Steam did not return count as skipped and are not recorded on the
            // grain.
            if (!remoteById.TryGetValue(mapping.Value, out var remote))
            {
                AddItem(result, new SteamAchievementSyncItemDto
                {
                    LocalAchievementId = mapping.Key,
                    SteamAchievementId = mapping.Value,
                    Skipped = true,
                    ErrorSummary = "Steam achievement was not returned by the configured app."
                });
                continue;
            }

            // Locked achievements are recorded as failures, so in full mode Failed includes
            // achievements the user has not earned on Steam.
            AddItem(result, await RecordSyncResultAsync(
                mapping.Key,
                mapping.Value,
                remote.Achieved,
                false,
                remote.Achieved ? null : "Steam achievement is not unlocked for the configured user.",
                cancellationToken));
        }

        return result;
    }

    private async Task<SteamAchievementSyncItemDto> SyncCandidateAsync(
        GlobalAchievementSteamSyncCandidate candidate,
        CancellationToken cancellationToken)
    {
        try
        {
            await _steamPlatformClient.UnlockAchievementAsync(candidate.SteamAchievementId, cancellationToken);
            return await RecordSyncResultAsync(
                candidate.LocalAchievementId,
                candidate.SteamAchievementId,
                true,
                false,
                null,
                cancellationToken);
        }
        catch (Exception ex)
        {
            // The warning log keeps the full exception, while the grain gets only the bounded
            // message; if recording itself throws, that exception leaves this method.
            _logger.LogWarning(ex,
                "Steam achievement sync failed for {LocalAchievementId} -> {SteamAchievementId}",
                candidate.LocalAchievementId,
                candidate.SteamAchievementId);
            return await RecordSyncResultAsync(
                candidate.LocalAchievementId,
                candidate.SteamAchievementId,
                false,
                false,
                BoundErrorSummary(ex.Message),
                cancellationToken);
        }
    }

    private async Task<SteamAchievementSyncItemDto> RecordSyncResultAsync(
        string localAchievementId,
        string steamAchievementId,
        bool succeeded,
        bool skipped,
        string? errorSummary,
        CancellationToken cancellationToken)
    {
        // The attempt time is taken here, after the Steam call has finished or failed.
        await _grainFactory.GetGlobalAchievementGrain().RecordSteamSyncResultAsync(new GlobalAchievementSteamSyncResultRequest
        {
            LocalAchievementId = localAchievementId,
            SteamAchievementId = steamAchievementId,
            Succeeded = succeeded,
            AttemptedAtUtc = DateTime.UtcNow,
            ErrorSummary = errorSummary
        });

        return new SteamAchievementSyncItemDto
        {
            LocalAchievementId = localAchievementId,
            SteamAchievementId = steamAchievementId,
            Succeeded = succeeded,
            Skipped = skipped,
            ErrorSummary = errorSummary
        };
    }

    /// <summary>
    /// Skipped items are not counted as attempted, so AddItem keeps Attempted equal to Succeeded
    /// plus Failed; e.g. 3 succeeded, 1 failed and 2 skipped give Attempted 4 and Skipped 2.
    /// </summary>
    private static void AddItem(SteamSyncResultDto result, SteamAchievementSyncItemDto item)
    {
        result.Items.Add(item);
        if (item.Skipped)
        {
            result.Skipped++;
            return;
        }

        result.Attempted++;
        if (item.Succeeded)
        {
            result.Succeeded++;
            return;
        }

        result.Failed++;
    }

    private static string BoundErrorSummary(string? message)
    {
        // A null or blank message gets generic text; otherwise the trimmed message is kept, and a
        // 600-character one is cut to its first 512.
        var summary = string.IsNullOrWhiteSpace(message)
            ? "Steam achievement sync failed."
            : message.Trim();
        return summary.Length <= MaxErrorSummaryLength
            ? summary
            : summary[..MaxErrorSummaryLength];
    }
}
