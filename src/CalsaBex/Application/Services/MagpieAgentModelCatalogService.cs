/*
 * Builds the per-executor model catalog read models for the Web layer from four sources: stored
 * connection settings, executor connection status, the cached catalog snapshot and a local CLI
 * install check. GetCatalogsAsync and GetCatalogAsync only read these sources. RefreshAsync
 * fetches the upstream catalog, merges the result into a new snapshot through ApplyFetch, writes
 * it back to the catalog store and then renders it. All three paths end in BuildDto, which
 * recomputes the configuration fingerprint from current settings, so a snapshot cached under other
 * settings is reported as stale. An id that does not resolve short-circuits to a fixed
 * not-supported DTO before any store is read.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp;

namespace CalsaBex.Application.Services;

/// <summary>
/// Composes the Magpie connection settings, configuration-scoped executor
/// reachability, DB-backed catalog snapshots, and CLI install check into the
/// Web-facing <see cref="MagpieModelCatalogDto"/> read model.
/// </summary>
public sealed class MagpieAgentModelCatalogService
{
    /// <summary>
    /// These are the StaleReason values. Configuration-changed is only computed at read time in
    /// BuildDto and is never stored, while refresh-failed is persisted by ApplyFetch on a failed
    /// fetch.
    /// </summary>
    private const string StaleConfigurationChanged = "configuration-changed";
    private const string StaleRefreshFailed = "refresh-failed";

    private readonly MagpieServiceConfigurationStore _configurationStore;
    private readonly IMagpieAgentCatalogStore _catalogStore;
    private readonly MagpieCatalogFetcher _fetcher;
    private readonly IMagpieCliInstallChecker _cliInstallChecker;
    private readonly MagpieAgentStatusService _statusService;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<MagpieAgentModelCatalogService> _logger;

    public MagpieAgentModelCatalogService(
        MagpieServiceConfigurationStore configurationStore,
        IMagpieAgentCatalogStore catalogStore,
        MagpieCatalogFetcher fetcher,
        IMagpieCliInstallChecker cliInstallChecker,
        MagpieAgentStatusService statusService,
        TimeProvider timeProvider,
        ILogger<MagpieAgentModelCatalogService> logger)
    {
        _configurationStore = configurationStore;
        _catalogStore = catalogStore;
        _fetcher = fetcher;
        _cliInstallChecker = cliInstallChecker;
        _statusService = statusService;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <summary>
    /// Returns catalog read models for every supported executor. The method
    /// performs no catalog fetch: it reads only stored connection
    /// settings, cached catalog state, executor reachability, and local
    /// provider CLI installation state.
    /// </summary>
    public async Task<Dictionary<string, MagpieModelCatalogDto>> GetCatalogsAsync(
        CancellationToken cancellationToken = default)
    {
        var settings = await _configurationStore.GetAsync(cancellationToken);
        var statuses = await _statusService.GetStatusesAsync(cancellationToken);

        // Case-insensitive keys let callers look up an executor regardless of casing. The loop
        // writes one entry per supported executor id.
        var catalogs = new Dictionary<string, MagpieModelCatalogDto>(StringComparer.OrdinalIgnoreCase);
        foreach (var executorId in MagpieAgentMapping.SupportedExecutorIds)
        {
            // Supported ids are expected to resolve, so Identity is asserted non-null. No client
            // selection is passed here, so each catalog reports selection state "none".
            var identity = MagpieAgentMapping.Resolve(executorId).Identity!;
            var snapshot = await _catalogStore.GetAsync(executorId, cancellationToken);
            var cliState = _cliInstallChecker.Check(identity.ProviderType);
            catalogs[executorId] = BuildDto(
                identity, settings, snapshot, selectedModelId: null, cliState, statuses[executorId].Status);
        }

        return catalogs;
    }

    /// <summary>
    /// Returns the catalog read model for one executor from its current
    /// configuration scope and DB snapshot without fetching the catalog. The
    /// selected model is passed in by the client.
    /// </summary>
    public async Task<MagpieModelCatalogDto> GetCatalogAsync(
        string? executorId,
        string? selectedModelId = null,
        CancellationToken cancellationToken = default)
    {
        var resolution = MagpieAgentMapping.Resolve(executorId);
        var identity = resolution.Identity;
        if (identity is null)
        {
            // Returned before settings, store or status are read, so an id that does not resolve
            // causes no I/O.
            return CreateNotSupportedDto(resolution.RequestedExecutorId);
        }

        var settings = await _configurationStore.GetAsync(cancellationToken);
        var snapshot = await _catalogStore.GetAsync(identity.ExecutorId, cancellationToken);
        var status = await _statusService.GetStatusAsync(identity.ExecutorId, cancellationToken);
        var cliState = _cliInstallChecker.Check(identity.ProviderType);

        return BuildDto(
            identity, settings, snapshot, selectedModelId, cliState, status.Status);
    }

    /// <summary>
    /// Runs an explicit upstream refresh for one executor. Success replaces
    /// that executor's cached entries and clears staleness; failure preserves
    /// the previous durable list and marks it stale.
    /// </summary>
    public async Task<MagpieModelCatalogDto> RefreshAsync(
        string? executorId,
        string? selectedModelId = null,
        CancellationToken cancellationToken = default)
    {
        var resolution = MagpieAgentMapping.Resolve(executorId);
        var identity = resolution.Identity;
        if (identity is null)
        {
            return CreateNotSupportedDto(resolution.RequestedExecutorId);
        }

        var settings = await _configurationStore.GetAsync(cancellationToken);
        var cliState = _cliInstallChecker.Check(identity.ProviderType);
        // The previous snapshot is read before fetching because a failed refresh keeps its
        // entries, its last-success time and its fingerprint.
        var previous = await _catalogStore.GetAsync(identity.ExecutorId, cancellationToken);
        var status = await _statusService.GetStatusAsync(identity.ExecutorId, cancellationToken);
        // A missing or unusable base URL skips the fetch and leaves the stored snapshot unwritten.
        // BuildDto then reports the catalog state as not-configured.
        var baseUrl = ResolveUsableBaseUrl(settings.BaseUrl);

        if (baseUrl is null)
        {
            return BuildDto(
                identity, settings, previous, selectedModelId, cliState, status.Status);
        }

        // The timestamp is taken before the fetch, so LastAttemptedAtUtc marks the start of the
        // attempt, and a success stores this same value as its success time.
        var attemptedAt = _timeProvider.GetUtcNow();
        // The fingerprint ties the new snapshot to the normalized base URL, Magpie agent id and
        // API key used for this fetch. BuildDto later compares it with one recomputed from the
        // settings current at read time.
        var fingerprint = MagpieGateway.BuildConfigurationFingerprint(
            baseUrl, identity.MagpieAgentId, settings.ApiKey);
        var fetch = await _fetcher.FetchGenericAsync(
            baseUrl, identity.MagpieAgentId, settings.ApiKey, cancellationToken);

        // The prefix is applied before ApplyFetch, so stored ids already carry it and
        // ResolveSelectionState matches the client's selection against prefixed ids. Example:
        // prefix "p/" and fetched id "m1" are stored as "p/m1".
        var selectorPrefix = identity.SelectorPrefix;
        if (selectorPrefix is not null)
        {
            fetch = WithSelectorPrefix(fetch, selectorPrefix);
        }

        var next = ApplyFetch(
            previous, fetch, fingerprint, baseUrl, identity.MagpieAgentId, attemptedAt);

        // The snapshot is written on both success and failure, so the attempt time and failure
        // kind persist even when the old entries are kept.
        await _catalogStore.SetAsync(identity.ExecutorId, next, cancellationToken);

        if (fetch.IsUsable)
        {
            _logger.LogInformation(
                "Refreshed Magpie catalog for executor {ExecutorId}: {Kind}, {EntryCount} entries.",
                identity.ExecutorId, fetch.Kind, next.Entries.Count);
        }
        else
        {
            _logger.LogWarning(
                "Magpie catalog refresh for executor {ExecutorId} failed ({Kind}): {Reason}",
                identity.ExecutorId, fetch.Kind, fetch.Message);
        }

        return BuildDto(
            identity, settings, next, selectedModelId, cliState, status.Status);
    }

    /// <summary>
    /// A failed fetch passes through unchanged, because ApplyFetch ignores its entries and uses the
    /// previous snapshot's instead.
    /// </summary>
    private static MagpieFetchResult WithSelectorPrefix(MagpieFetchResult fetch, string selectorPrefix)
    {
        if (!fetch.IsUsable)
        {
            return fetch;
        }

        // Clone each entry so the prefixed ids never alias the fetched entries.
        var entries = fetch.Entries
            .Select(entry =>
            {
                var copy = CloneEntry(entry);
                copy.Id = selectorPrefix + entry.Id;
                return copy;
            })
            .ToList();
        // The with-expression copies the record and replaces only Entries, so kind, message,
        // duration and upstream enablement carry over.
        return fetch with { Entries = entries };
    }

    private static MagpieModelCatalogSnapshot ApplyFetch(
        MagpieModelCatalogSnapshot previous,
        MagpieFetchResult fetch,
        string fingerprint,
        string baseUrl,
        string magpieAgentId,
        DateTimeOffset attemptedAt)
    {
        // A usable fetch fully replaces the cached list and clears every failure field. Both
        // timestamps become the attempt time.
        if (fetch.IsUsable)
        {
            return new MagpieModelCatalogSnapshot
            {
                Entries = fetch.Entries.Select(CloneEntry).ToList(),
                LastAttemptedAtUtc = attemptedAt,
                LastSuccessfulRefreshAtUtc = attemptedAt,
                IsStale = false,
                StaleReason = null,
                LastFailureKind = null,
                LastFailureDescription = null,
                ConfigurationFingerprint = fingerprint,
                BaseUrl = baseUrl,
                MagpieAgentId = magpieAgentId,
                RefreshDurationMs = fetch.DurationMs,
                UpstreamEnablement = fetch.UpstreamEnablement,
            };
        }

        // On failure the previous entries and last-success time are kept, and the snapshot is
        // marked stale with refresh-failed. A disabled upstream is the exception: its list is
        // emptied. The previous fingerprint is kept when present, so retained entries stay tied to
        // the settings they were fetched under.
        return new MagpieModelCatalogSnapshot
        {
            Entries = fetch.Kind == MagpieFetchKind.DisabledUpstream
                ? []
                : previous.Entries.Select(CloneEntry).ToList(),
            LastAttemptedAtUtc = attemptedAt,
            LastSuccessfulRefreshAtUtc = previous.LastSuccessfulRefreshAtUtc,
            IsStale = true,
            StaleReason = StaleRefreshFailed,
            LastFailureKind = ToStateValue(fetch.Kind),
            LastFailureDescription = fetch.Message,
            ConfigurationFingerprint = previous.ConfigurationFingerprint ?? fingerprint,
            BaseUrl = baseUrl,
            MagpieAgentId = magpieAgentId,
            RefreshDurationMs = fetch.DurationMs,
            UpstreamEnablement = fetch.UpstreamEnablement,
        };
    }

    // Pure composition of the settings snapshot, the executor's catalog
    // snapshot, and the CLI install check into the Web read model.
    private static MagpieModelCatalogDto BuildDto(
        MagpieAgentIdentity identity,
        MagpieServiceSettingsSnapshot settings,
        MagpieModelCatalogSnapshot snapshot,
        string? selectedModelId,
        string cliInstallState,
        string connectionStatus)
    {
        // The fingerprint is recomputed from current settings, using the same URL normalization
        // RefreshAsync used, so unchanged settings yield an equal fingerprint.
        var baseUrl = ResolveUsableBaseUrl(settings.BaseUrl);
        var fingerprint = MagpieGateway.BuildConfigurationFingerprint(
            baseUrl, identity.MagpieAgentId, settings.ApiKey);

        // A snapshot with no attempt time has never been refreshed. It skips the fingerprint
        // check, and with a usable URL it reports not-refreshed.
        var neverRefreshed = snapshot.LastAttemptedAtUtc is null;
        var isStale = snapshot.IsStale;
        var staleReason = snapshot.StaleReason;
        if (!neverRefreshed
            && snapshot.ConfigurationFingerprint is not null
            && !string.Equals(snapshot.ConfigurationFingerprint, fingerprint, StringComparison.Ordinal))
        {
            // Base URL, API key, or executor Magpie target changed since the
            // entries were cached: they describe a different server.
            isStale = true;
            // This replaces any stored reason. Example: a snapshot that failed with
            // refresh-failed, read after the API key changed, reports configuration-changed.
            staleReason = StaleConfigurationChanged;
        }

        var reachable = baseUrl is not null;
        var connected = string.Equals(connectionStatus, "connected", StringComparison.Ordinal);
        // Only a usable base URL counts as configured here; the API key plays no part in this
        // flag.
        var catalogState = ResolveCatalogState(reachable, neverRefreshed, snapshot);

        // When not configured, cached entries are hidden from the DTO but stay in the store.
        var entries = catalogState == "not-configured"
            ? new List<MagpieModelCatalogEntryDto>()
            : snapshot.Entries.Select(entry => ToEntryDto(entry, identity.ExecutorId)).ToList();

        var mappingVerified = MagpieAgentMapping.HasVerifiedLaunchMapping(identity.ProviderType);
        // The Magpie source is requested only when the executor is connected, the snapshot is
        // fresh, the state is ok and the launch mapping is verified.
        var catalogSource = MagpieCatalogGate.SelectCatalogSource(
            connected && !isStale && catalogState == "ok" && mappingVerified);

        var selectionState = ResolveSelectionState(selectedModelId, snapshot);
        // Example: a connected executor with a fresh ok catalog and the CLI installed is ready
        // whether the selection is "available" or "none". Only a selection that is
        // "no-longer-available" blocks launch.
        var readyToLaunch = catalogSource == "magpie"
            && catalogState == "ok"
            && !isStale
            && cliInstallState == "installed"
            && selectionState != "no-longer-available";

        // StaleReason is emitted only while stale, and a blank selectedModelId is normalized to
        // null.
        return new MagpieModelCatalogDto
        {
            ExecutorId = identity.ExecutorId,
            Supported = true,
            ConnectionStatus = connectionStatus,
            CatalogState = catalogState,
            BaseUrl = baseUrl,
            MagpieAgentId = identity.MagpieAgentId,
            Entries = entries,
            LastAttemptedAtUtc = snapshot.LastAttemptedAtUtc,
            LastSuccessfulRefreshAtUtc = snapshot.LastSuccessfulRefreshAtUtc,
            IsStale = isStale,
            StaleReason = isStale ? staleReason : null,
            LastFailureKind = snapshot.LastFailureKind,
            LastFailureDescription = snapshot.LastFailureDescription,
            RefreshDurationMs = snapshot.RefreshDurationMs,
            CliInstallState = cliInstallState,
            ReadyToLaunch = readyToLaunch,
            CatalogSource = catalogSource,
            UpstreamEnablement = "undetermined",
            SelectionState = selectionState,
            SelectedModelId = string.IsNullOrWhiteSpace(selectedModelId) ? null : selectedModelId,
        };
    }

    /// <summary>
    /// Checks run in priority order: not configured, never refreshed, last failure kind, then entry
    /// count. Example: a configured snapshot whose last refresh failed as unauthorized reports
    /// "unauthorized" even though the earlier entries are still listed.
    /// </summary>
    private static string ResolveCatalogState(
        bool configured,
        bool neverRefreshed,
        MagpieModelCatalogSnapshot snapshot)
    {
        if (!configured)
        {
            return "not-configured";
        }

        if (neverRefreshed)
        {
            return "not-refreshed";
        }

        if (!string.IsNullOrEmpty(snapshot.LastFailureKind))
        {
            return snapshot.LastFailureKind!;
        }

        return snapshot.Entries.Count == 0 ? "empty" : "ok";
    }

    private static string ResolveSelectionState(
        string? selectedModelId,
        MagpieModelCatalogSnapshot snapshot)
    {
        // A null, empty or whitespace selection means nothing was chosen.
        if (string.IsNullOrWhiteSpace(selectedModelId))
        {
            return "none";
        }

        // Without a prior successful refresh the client's selection cannot
        // be judged.
        if (!snapshot.LastSuccessfulRefreshAtUtc.HasValue)
        {
            return "unverified";
        }

        // The comparison is ordinal and case-sensitive against the stored ids, which already
        // include any selector prefix.
        var available = snapshot.Entries.Any(entry =>
            string.Equals(entry.Id, selectedModelId, StringComparison.Ordinal));

        return available ? "available" : "no-longer-available";
    }

    private static string? ResolveUsableBaseUrl(string? configured)
    {
        try
        {
            // Only UserFriendlyException is caught. Any other exception from normalization
            // propagates to the caller.
            return MagpieGateway.NormalizeBaseUrl(configured);
        }
        catch (UserFriendlyException)
        {
            // An unusable configured value reads as "not configured".
            return null;
        }
    }

    /// <summary>
    /// Any kind not listed here maps to "unreachable". ApplyFetch calls this only for fetches that
    /// are not usable.
    /// </summary>
    private static string ToStateValue(MagpieFetchKind kind) => kind switch
    {
        MagpieFetchKind.DisabledUpstream => "disabled-upstream",
        MagpieFetchKind.Unauthorized => "unauthorized",
        MagpieFetchKind.NotRecognized => "not-recognized",
        MagpieFetchKind.InvalidResponse => "invalid-response",
        _ => "unreachable",
    };

    /// <summary>
    /// The DTO carries the requested id as given and reports the native catalog source, with no
    /// entries and no connection data.
    /// </summary>
    private static MagpieModelCatalogDto CreateNotSupportedDto(string? requestedExecutorId) => new()
    {
        ExecutorId = requestedExecutorId,
        Supported = false,
        CatalogState = "not-supported",
        CliInstallState = "unknown",
        CatalogSource = "native",
        UpstreamEnablement = "undetermined",
        SelectionState = "none",
    };

    /// <summary>
    /// ReasoningLevels is copied into a new collection, so a snapshot never shares a list with the
    /// fetch result or with another snapshot.
    /// </summary>
    private static MagpieModelCatalogEntrySnapshot CloneEntry(MagpieModelCatalogEntrySnapshot entry) => new()
    {
        Id = entry.Id,
        DisplayName = entry.DisplayName,
        ContextLength = entry.ContextLength,
        MaxOutputTokens = entry.MaxOutputTokens,
        ImageInput = entry.ImageInput,
        ToolCalling = entry.ToolCalling,
        Reasoning = entry.Reasoning,
        ReasoningLevels = [.. entry.ReasoningLevels],
    };

    /// <summary>
    /// Because non-omp executors always get an empty level list, any of their entries that lists
    /// levels reads Reasoning "unknown". Example: a codex entry with levels ["low"] and Reasoning
    /// Supported is reported as "unknown".
    /// </summary>
    private static MagpieModelCatalogEntryDto ToEntryDto(
        MagpieModelCatalogEntrySnapshot entry, string executorId)
    {
        // Reasoning levels are surfaced only for OMP, restricted to the
        // thinking levels its provider supports and downcased; every other
        // executor gets an empty list.
        var levels = executorId == "omp"
            ? entry.ReasoningLevels
                .Where(CalsaBex.ClaudeHelper.AI.Providers.OmpCliProvider.IsSupportedThinkingLevel)
                .Select(level => level.ToLowerInvariant())
                .Distinct(StringComparer.Ordinal)
                .ToList()
            : [];

        // Every entry is marked listed but not request-verified, whatever the fetch reported.
        var dto = new MagpieModelCatalogEntryDto
        {
            Id = entry.Id,
            DisplayName = entry.DisplayName,
            ContextLength = entry.ContextLength,
            MaxOutputTokens = entry.MaxOutputTokens,
            // Copilot and Gemini always report image input as "unknown".
            ImageInput = (executorId == "copilot" || executorId == "gemini")
                ? "unknown"
                : ToCapabilityValue(entry.ImageInput),
            // Gemini always reports tool calling as "unknown".
            ToolCalling = executorId == "gemini"
                ? "unknown"
                : ToCapabilityValue(entry.ToolCalling),
            // When the entry advertises levels but none are surfaced, the
            // reasoning verdict reads "unknown".
            Reasoning = entry.ReasoningLevels.Count > 0 && levels.Count == 0
                ? "unknown"
                : ToCapabilityValue(entry.Reasoning),
            ReasoningLevels = levels,
            Listed = true,
            RequestVerified = false,
        };

        return dto;
    }

    /// <summary>
    /// Any state other than Supported or Unsupported reads as "unknown".
    /// </summary>
    private static string ToCapabilityValue(MagpieCapabilityState state) => state switch
    {
        MagpieCapabilityState.Supported => "supported",
        MagpieCapabilityState.Unsupported => "unsupported",
        _ => "unknown",
    };

    private int ElapsedMs(DateTimeOffset startedAtUtc)
    {
        var elapsed = (_timeProvider.GetUtcNow() - startedAtUtc).TotalMilliseconds;
        return (int)Math.Clamp(elapsed, 0, int.MaxValue);
    }
}
