/*
 * Reacts on startup to desktop-supplied Microsoft Store sponsor options by recording a sponsor
 * achievement on the global achievement grain. Options pass through a fixed chain of gates in
 * BootstrapAsync: all-blank input, an untrusted source, a malformed state, or any state other than
 * active each end the run with a log entry and no grain call. Only when every gate passes is one
 * achievement event sent. Its dedupe key is built from the store id, and its metadata is a JSON
 * object of the sponsor details.
 */
using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Options;
using CalsaBex.Orleans;

namespace CalsaBex.Application;

/// <summary>
/// Consumes desktop-managed Microsoft Store sponsor startup options on the Orleans host.
/// </summary>
internal sealed class DesktopSponsorAchievementBootstrapService : IHostedService
{
    /// <summary>
    /// Identity used in the dedupe key when no store id was supplied, so all such runs share one
    /// key.
    /// </summary>
    private const string GlobalFallbackIdentity = "global";

    private readonly IOptions<DesktopStartupOptions> _options;
    private readonly IGrainFactory _grainFactory;
    private readonly ILogger<DesktopSponsorAchievementBootstrapService> _logger;

    public DesktopSponsorAchievementBootstrapService(
        IOptions<DesktopStartupOptions> options,
        IGrainFactory grainFactory,
        ILogger<DesktopSponsorAchievementBootstrapService> logger)
    {
        _options = options;
        _grainFactory = grainFactory;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Awaited inside StartAsync, so host startup waits for the grain call, and an exception
        // from it propagates out of startup.
        await BootstrapAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Nothing is held open by the bootstrap, so stopping has no work to do.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Internal and callable directly with an optional token; StartAsync is its only caller here.
    /// </summary>
    internal async Task BootstrapAsync(CancellationToken cancellationToken = default)
    {
        // Null option objects are replaced with defaults so the checks below never dereference
        // null.
        var startupOptions = _options.Value ?? new DesktopStartupOptions();
        var sponsorOptions = startupOptions.MicrosoftStoreSponsor ?? new MicrosoftStoreSponsorStartupOptions();
        // Blank input is treated as "nothing provided" and logged only at debug level, unlike the
        // warnings below.
        if (IsEmpty(startupOptions, sponsorOptions))
        {
            _logger.LogDebug("Desktop sponsor achievement bootstrap skipped because no desktop startup options were provided.");
            return;
        }

        if (!startupOptions.IsTrustedDesktopSource())
        {
            _logger.LogWarning(
                "Ignoring Microsoft Store sponsor startup options because source '{Source}' is not trusted.",
                startupOptions.Source ?? "<missing>");
            return;
        }

        // Normalize returns null for a state it rejects; the raw value is logged, with "<missing>"
        // for null.
        var normalizedState = DesktopSponsorStartupStates.Normalize(sponsorOptions.State);
        if (normalizedState is null)
        {
            _logger.LogWarning(
                "Ignoring Microsoft Store sponsor startup options because state '{State}' is malformed.",
                sponsorOptions.State ?? "<missing>");
            return;
        }

        // Compared ordinally against lowercase "active", so this relies on Normalize producing
        // that exact spelling.
        if (!string.Equals(normalizedState, "active", StringComparison.Ordinal))
        {
            _logger.LogInformation(
                "Desktop sponsor achievement bootstrap skipped because sponsor state is '{State}'.",
                normalizedState);
            return;
        }

        var achievementGrain = _grainFactory.GetGlobalAchievementGrain();
        // The event's timestamp is taken at send time, not from the options.
        await achievementGrain.ApplyAchievementEventAsync(new AchievementEventRequest
        {
            SourceAction = "desktop.msstore-sponsor.detected",
            SourceDedupeKey = BuildDedupeKey(sponsorOptions),
            OccurredAtUtc = DateTime.UtcNow,
            MetadataJson = BuildMetadataJson(startupOptions, sponsorOptions)
        });

        _logger.LogInformation("Bootstrapped Microsoft Store sponsor achievement from trusted desktop startup options.");
    }

    /// <summary>
    /// True only when all three of Source, State and StoreId are null or whitespace; any one
    /// non-blank value counts as input.
    /// </summary>
    private static bool IsEmpty(DesktopStartupOptions startupOptions, MicrosoftStoreSponsorStartupOptions sponsorOptions)
    {
        return string.IsNullOrWhiteSpace(startupOptions.Source) &&
               string.IsNullOrWhiteSpace(sponsorOptions.State) &&
               string.IsNullOrWhiteSpace(sponsorOptions.StoreId);
    }

    /// <summary>
    /// The store id is trimmed and lowercased so spacing and case variants collapse to one key, for
    /// example " 9NABC " gives "desktop-msstore-sponsor:9nabc", while a blank id gives
    /// "desktop-msstore-sponsor:global".
    /// </summary>
    private static string BuildDedupeKey(MicrosoftStoreSponsorStartupOptions sponsorOptions)
    {
        var identityComponent = string.IsNullOrWhiteSpace(sponsorOptions.StoreId)
            ? GlobalFallbackIdentity
            : sponsorOptions.StoreId.Trim().ToLowerInvariant();
        return $"desktop-msstore-sponsor:{identityComponent}";
    }

    private static string BuildMetadataJson(
        DesktopStartupOptions startupOptions,
        MicrosoftStoreSponsorStartupOptions sponsorOptions)
    {
        // "state" is written as "active" because only that state reaches this point; optional keys
        // are added only when non-blank.
        var metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["source"] = "desktop-managed",
            ["state"] = "active"
        };

        if (!string.IsNullOrWhiteSpace(sponsorOptions.StoreId))
        {
            // Trimmed but not lowercased, so the metadata keeps the id's original case, unlike the
            // dedupe key.
            metadata["storeId"] = sponsorOptions.StoreId.Trim();
        }

        if (!string.IsNullOrWhiteSpace(startupOptions.Source))
        {
            metadata["startupSource"] = startupOptions.Source.Trim();
        }

        // Serializing the dictionary yields a flat JSON object of string values.
        return JsonSerializer.Serialize(metadata);
    }
}
