/*
 * Runs once at Orleans silo startup. It looks up the effective catalog entry for the
 * "pcode.turbo-engine" DLC and, only when that entry is active, sends one achievement event to the
 * global achievement grain with a fixed dedupe key and JSON metadata built from the entry. An
 * inactive entry is only logged with its status fields, and no event is sent.
 */
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application;
using CalsaBex.Orleans.Grains;

namespace CalsaBex.Orleans;

internal sealed class TurboEngineDlcAchievementBootstrapTask : IStartupTask
{
    /// <summary>
    /// The same key is sent on every startup, so each run reports the event under one identity.
    /// </summary>
    internal const string GlobalDedupeKey = "turbo-engine-dlc:global";

    private readonly IDlcEffectiveCatalogService _dlcEffectiveCatalogService;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<TurboEngineDlcAchievementBootstrapTask> _logger;

    public TurboEngineDlcAchievementBootstrapTask(
        IDlcEffectiveCatalogService dlcEffectiveCatalogService,
        IGrainFactory grainFactory,
        ILogger<TurboEngineDlcAchievementBootstrapTask> logger)
    {
        _dlcEffectiveCatalogService = dlcEffectiveCatalogService;
        _grainFactory = grainFactory;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running Orleans startup task for Turbo Engine DLC achievement bootstrap");
        await BootstrapAsync(cancellationToken);
    }

    private async Task BootstrapAsync(CancellationToken cancellationToken = default)
    {
        // An exception from this lookup propagates out of Execute without being caught.
        var effectiveEntry = await _dlcEffectiveCatalogService.GetDlcAsync("pcode.turbo-engine", cancellationToken);
        if (!effectiveEntry.IsActive)
        {
            _logger.LogInformation(
                "Turbo Engine achievement bootstrap skipped because effective DLC state is inactive. Status={Status}; Lifecycle={LifecycleState}; Verified={IsVerified}; Enabled={IsEnabled}.",
                effectiveEntry.Status,
                effectiveEntry.LifecycleState,
                effectiveEntry.IsVerified,
                effectiveEntry.IsEnabled);
            return;
        }

        // OccurredAtUtc is the time of this run, not when the DLC became active. The cancellation
        // token is not passed to the grain call.
        await _grainFactory
            .GetGlobalAchievementGrain()
            .ApplyAchievementEventAsync(new AchievementEventRequest
            {
                SourceAction = "turbo-engine.dlc.detected",
                SourceDedupeKey = GlobalDedupeKey,
                OccurredAtUtc = DateTime.UtcNow,
                MetadataJson = BuildMetadataJson(effectiveEntry)
            });

        _logger.LogInformation("Bootstrapped Turbo Engine DLC achievement from effective backend DLC state.");
    }

    /// <summary>
    /// Always writes the source, dlcId, status and lifecycleState keys. matchedDlcId and
    /// programOptionSource are added, trimmed, only when they are not blank. For example, "  x  "
    /// is written as "x", while "   " is left out. The result is a flat JSON object of string
    /// values.
    /// </summary>
    private static string BuildMetadataJson(DlcEffectiveCatalogEntry effectiveEntry)
    {
        var metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["source"] = "dlc-effective-catalog",
            ["dlcId"] = effectiveEntry.DlcId,
            ["status"] = effectiveEntry.Status,
            ["lifecycleState"] = effectiveEntry.LifecycleState
        };

        if (!string.IsNullOrWhiteSpace(effectiveEntry.MatchedDlcId))
        {
            metadata["matchedDlcId"] = effectiveEntry.MatchedDlcId.Trim();
        }

        if (!string.IsNullOrWhiteSpace(effectiveEntry.ProgramOptionSource))
        {
            metadata["programOptionSource"] = effectiveEntry.ProgramOptionSource.Trim();
        }

        return System.Text.Json.JsonSerializer.Serialize(metadata);
    }
}
