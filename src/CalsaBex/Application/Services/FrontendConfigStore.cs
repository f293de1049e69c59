/*
 * Persists the frontend configuration as a single YAML document and serves it through three store
 * interfaces: interface settings, token monitor runtime settings and magpie service settings.
 * Every read goes through ReadDocumentCoreAsync, which ensures the directory and copies a legacy
 * file into place if needed. It then deserializes the file, normalizes the snapshot and writes the
 * normalized form back when it differs. UpdateAsync rejects unknown fields and invalid values
 * before taking the gate, then replaces the groups named in the request over the current snapshot,
 * normalizes the result and rebuilds the token monitor node so stored secrets survive. It writes
 * the document and raises Saved. Secrets exist only in the private document nodes; snapshots carry
 * has-secret flags, and derived read-only blocks are added to results after reading and never
 * stored. The single-permit semaphore is the only shared mutable state, and the private read and
 * write helpers assume the caller already holds it.
 */
using System.Text;
using System.Text.Json;
using TallaTia.Libs.Core.Process;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;
using CalsaBex.Orleans;
using Volo.Abp;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// Holds the frontend config in one YAML file and serializes every read and write through a single
/// semaphore, because reads can rewrite the file during repair.
/// </summary>
public sealed class FrontendConfigStore(
    IConfiguration configuration,
    ISystemManagedVaultService systemManagedVaultService,
    ILogger<FrontendConfigStore> logger,
    IPostStateActionCatalog? postStateActionCatalog = null,
    CgroupScopeCapabilityProbe? capabilityProbe = null,
    Func<int>? logicalCoreCount = null) : IFrontendConfigStore, IFrontendConfigTokenMonitorStore, IFrontendConfigMagpieStore
{
    /// <summary>
    /// Passing false to the constructor suppresses the byte order mark; WriteYamlAsync uses this
    /// instance for every write.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(false);
    /// <summary>
    /// Unknown YAML keys are ignored on read, so retired fields in older files load without error
    /// and are dropped on the next write.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .WithTypeConverter(new FrontendConfigOptionalBooleanYamlConverter())
        .Build();
    /// <summary>
    /// Null members are omitted on write; false and zero are written, because a setting whose
    /// default is true (or non-zero) would otherwise read back as its default.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    /// <summary>
    /// NormalizeAgentCliInteractiveControl walks this array, so only these keys survive and the
    /// rebuilt dictionary follows this order; an entry under any other key, in the file or in a
    /// request, is dropped.
    /// </summary>
    private static readonly string[] SupportedAgentCliInteractiveControlKeys = ["claude", "pi", "omp", "reasonix", "codex", "opencode", "copilot"];
    /// <summary>
    /// Ordinal and case-sensitive: a top-level extra property in an update request is tolerated
    /// only when its name matches exactly; any other casing is reported as an unknown field.
    /// </summary>
    private static readonly ISet<string> RetiredTopLevelUpdateKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        "omniRoute"
    };
    /// <summary>
    /// Case-insensitive, so an extra generalSettings property that matches one of these names in
    /// any casing is skipped by RejectUnknownFields instead of failing the request.
    /// </summary>
    private static readonly HashSet<string> RetiredGeneralSettingsKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "claudeCode",
        "proposalPlanningDirectionDefaults",
        "gitAutoRefreshEnabled",
        "aiCommitDefaultBehavior",
        "gitProfiles",
        "lastSelectedGitProfileId",
        "aiComposeCommitDefaultPush",
        "aiComposeCommitDefaultPullRebaseBeforePush",
        "aiComposeCommitDefaultSignedOffBy",
        "aiComposeCommitDefaultCoAuthoredBy",
        "chiefComplaintPresets"
    };
    /// <summary>
    /// Used both by NormalizeTheme for blank or unknown ids and by the document class as the value
    /// when the YAML has no theme key.
    /// </summary>
    private const string DefaultTheme = "spring-dark";
    private const string DefaultMobileTheme = "system";
    /// <summary>
    /// Ordinal, but NormalizeMobileTheme lowercases before the lookup, so " Dark " is stored as
    /// "dark".
    /// </summary>
    private static readonly HashSet<string> ValidMobileThemes = new(StringComparer.Ordinal)
    {
        "light",
        "dark",
        "system"
    };
    /// <summary>
    /// Floor for generalSettings.version: a stored 12 becomes 41, 45 stays 45, and 0 or a negative
    /// becomes 41. Raising this constant makes the repair check rewrite every file whose stored
    /// version is lower on its next read.
    /// </summary>
    private const int CurrentGeneralSettingsVersion = 41;
    /// <summary>
    /// Ordinal and case-sensitive, so "Explorer" fails the lookup and NormalizePathOpenMode falls
    /// back to "explorer".
    /// </summary>
    private static readonly HashSet<string> ValidPathOpenModes = new(StringComparer.Ordinal)
    {
        "code-server",
        "explorer",
        "vscode",
        "none"
    };
    /// <summary>
    /// NormalizeTheme keeps a trimmed theme only when it appears in this catalog set; anything else
    /// becomes DefaultTheme.
    /// </summary>
    private static readonly IReadOnlySet<string> ValidThemeIds = ThemeCatalogIds.All;
    /// <summary>
    /// Case-insensitive lookup, but NormalizeBackToTopButtonPosition returns the trimmed input as
    /// given, so "LEFT" is stored as "LEFT" and not lowercased.
    /// </summary>
    private static readonly HashSet<string> ValidBackToTopPositions = new(StringComparer.OrdinalIgnoreCase)
    {
        "left",
        "right"
    };
    /// <summary>
    /// Matched case-insensitively; NormalizeProjectIconMode keeps the caller's casing of a matching
    /// value and maps anything else to "game-icon".
    /// </summary>
    private static readonly HashSet<string> ValidProjectIconModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "game-icon",
        "text"
    };
    /// <summary>
    /// NormalizeProjectScope checks membership here and then rewrites the mode to lowercase "all"
    /// or "custom", so the stored casing is always canonical.
    /// </summary>
    private static readonly HashSet<string> ValidProjectScopeModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "all",
        "custom"
    };
    /// <summary>
    /// "custom-link" is not listed; NormalizeKanbanRightPanel maps it to "github-discussion" before
    /// this lookup. A matching value keeps its given casing.
    /// </summary>
    private static readonly HashSet<string> ValidKanbanModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "hidden",
        "github-discussion",
        "quick-operations"
    };
    /// <summary>
    /// A mode that passes this case-insensitive check is stored with its given casing, so "smart"
    /// stays "smart"; an unknown mode becomes "Smart".
    /// </summary>
    private static readonly HashSet<string> ValidSessionSortingModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Smart",
        "Custom"
    };
    /// <summary>
    /// A sort rule whose series is not in this set is dropped from the list rather than defaulted.
    /// </summary>
    private static readonly HashSet<string> ValidSessionSortSeries = new(StringComparer.OrdinalIgnoreCase)
    {
        "Code",
        "Status",
        "IsRunning"
    };
    /// <summary>
    /// A sort rule with any other direction is dropped, just as for an unknown series.
    /// </summary>
    private static readonly HashSet<string> ValidSessionSortDirections = new(StringComparer.OrdinalIgnoreCase)
    {
        "Ascending",
        "Descending"
    };
    /// <summary>
    /// NormalizeQuickAction replaces a blank or unlisted terminal behavior with "KeepOpen".
    /// </summary>
    private static readonly HashSet<string> ValidQuickActionTerminalBehaviors = new(StringComparer.OrdinalIgnoreCase)
    {
        "CloseOnFinish",
        "KeepOpen",
        "Detached"
    };
    /// <summary>
    /// Entries of any other kind are skipped by NormalizeSessionCreationOrder; an entry with a
    /// blank kind counts as "proposal".
    /// </summary>
    private static readonly HashSet<string> ValidSessionCreationOrderKinds = new(StringComparer.OrdinalIgnoreCase)
    {
        "proposal",
        "preset-task"
    };
    /// <summary>
    /// Case-insensitive check, while the result dictionary in NormalizeConfirmDialog is ordinal, so
    /// a key that differs from a default only in case passes and is stored under its own casing
    /// beside the defaulted key.
    /// </summary>
    private static readonly HashSet<string> ValidConfirmActionTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "generateProposal",
        "immediateExecute",
        "archiveProposal",
        "bulkArchiveSession",
        "bulkDeleteSession",
        "quickAICommit"
    };
    /// <summary>
    /// Caps session-creation-order entries and, in ValidateStartupSplash, the trimmed length of the
    /// startup splash fixed image key.
    /// </summary>
    private const int SessionCreationOrderMaxEntries = 128;
    /// <summary>
    /// NormalizeBrandLogoImageUrl keeps a value with this prefix only when the rest has a '/' that
    /// is neither its first nor its last character.
    /// </summary>
    private const string BrandLogoCalreroUrlPrefix = "hagiimag://";
    /// <summary>
    /// Paired with the "/content" suffix in NormalizeBrandLogoImageUrl; the part between prefix and
    /// suffix must contain an inner '/'.
    /// </summary>
    private const string BrandLogoPreviewUrlPrefix = "/api/Images/";
    /// <summary>
    /// Seeds the default notification matrices and NormalizeStatusRules, so each of these statuses
    /// always has a matrix value and a rule after normalization.
    /// </summary>
    private static readonly HashSet<string> KnownNotificationStatuses = new(StringComparer.OrdinalIgnoreCase)
    {
        "Init",
        "Optimizing",
        "Drafting",
        "Openspecing",
        "Reviewing",
        "Executing",
        "WaitingForReply",
        "ExecutionCompleted",
        "Archiving",
        "Archived",
        "Completed"
    };
    /// <summary>
    /// Toast is on by default for every known status; a key from the input overrides only its own
    /// status.
    /// </summary>
    private static readonly Dictionary<string, bool> DefaultNotificationToastMatrix = KnownNotificationStatuses
        .ToDictionary(status => status, _ => true, StringComparer.Ordinal);
    /// <summary>
    /// Browser notifications default to off for every known status.
    /// </summary>
    private static readonly Dictionary<string, bool> DefaultNotificationBrowserMatrix = KnownNotificationStatuses
        .ToDictionary(status => status, _ => false, StringComparer.Ordinal);
    /// <summary>
    /// Speech notifications default to off for every known status.
    /// </summary>
    private static readonly Dictionary<string, bool> DefaultNotificationSpeechMatrix = KnownNotificationStatuses
        .ToDictionary(status => status, _ => false, StringComparer.Ordinal);
    /// <summary>
    /// Default sound key per status. NormalizeStringMap starts from this map and lets input entries
    /// replace single keys, so a status missing from the input keeps its default sound.
    /// </summary>
    private static readonly Dictionary<string, string> DefaultNotificationSounds =
        new(StringComparer.Ordinal)
        {
            ["Init"] = "mixkit-correct-answer-tone-2870",
            ["Optimizing"] = "mixkit-long-pop-2358",
            ["Drafting"] = "mixkit-correct-answer-tone-2870",
            ["Openspecing"] = "mixkit-long-pop-2358",
            ["Reviewing"] = "mixkit-correct-answer-tone-2870",
            ["Executing"] = "mixkit-long-pop-2358",
            ["WaitingForReply"] = "mixkit-positive-notification-951",
            ["ExecutionCompleted"] = "mixkit-uplifting-flute-notification-2317",
            ["Archiving"] = "mixkit-gaming-lock-2848",
            ["Archived"] = "buy_sell",
            ["Completed"] = "mixkit-tile-game-reveal-960"
        };

    /// <summary>
    /// Read for the TALLATIA_LANGUAGE fallback and the hero battle report auto-present default.
    /// </summary>
    private readonly IConfiguration _configuration = configuration;
    private readonly ISystemManagedVaultService _systemManagedVaultService = systemManagedVaultService;
    private readonly ILogger<FrontendConfigStore> _logger = logger;
    /// <summary>
    /// Missing optional services fall back to an empty catalog and the machine's processor count,
    /// so the store still works when they are not registered.
    /// </summary>
    private readonly IPostStateActionCatalog _postStateActionCatalog = postStateActionCatalog ?? EmptyPostStateActionCatalog.Instance;
    /// <summary>
    /// When this is null, WithReadOnlyBlocks leaves the memory and CPU capability blocks as
    /// normalization left them.
    /// </summary>
    private readonly CgroupScopeCapabilityProbe? _capabilityProbe = capabilityProbe;
    /// <summary>
    /// Injectable so the reported core count can be fixed; whatever it returns is raised to at
    /// least 1 before being shown.
    /// </summary>
    private readonly Func<int> _logicalCoreCount = logicalCoreCount ?? (() => Environment.ProcessorCount);
    /// <summary>
    /// One permit and not reentrant: code that holds it, including a Saved handler, must not await
    /// a gated public method such as GetAsync, or it waits on itself.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Raised only by UpdateAsync; magpie saves and repair writes during reads do not raise it.
    /// </summary>
    public event Action<FrontendConfigSnapshotDto>? Saved;

    /// <summary>
    /// The read-only blocks are added after the read, so they are never persisted.
    /// </summary>
    public async Task<FrontendConfigStoreResult> GetAsync(CancellationToken cancellationToken = default)
    {
        // Taken before reading because the read path may rewrite the file to repair it.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Returns a result with a null snapshot when there is no file or the file is blank.
            var result = await ReadStateCoreAsync(cancellationToken);
            // Derived blocks are added only after the stored state has been read and any repair
            // written, so they never reach disk.
            return WithReadOnlyBlocks(result);
        }
        finally
        {
            // Released in finally so a parse error or cancellation during the read does not leave
            // the gate held.
            _gate.Release();
        }
    }

    /// <summary>
    /// Validation runs before the gate is taken, so a rejected request never waits on or touches
    /// the file.
    /// </summary>
    public async Task<FrontendConfigStoreResult> UpdateAsync(
        UpdateFrontendConfigRequestDto input,
        CancellationToken cancellationToken = default)
    {
        // A null request fails before validation and before any lock or file access.
        ArgumentNullException.ThrowIfNull(input);
        // Throws UserFriendlyException for unknown fields, invalid unattended hours, token monitor
        // or startup splash values, or a request that names no group.
        ValidateUpdateRequest(input);

        // Cancellation while waiting here throws before any file is touched, and finally is not
        // reached because the try has not begun.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The document is returned already repaired, so merging starts from normalized stored
            // values.
            var currentDocument = await ReadDocumentCoreAsync(cancellationToken);
            // One timestamp for this save, written as the document's UpdatedAtUtc.
            var now = DateTimeOffset.UtcNow;
            // With no file yet, a fully defaulted snapshot stands in as the current state, so a
            // partial update still produces a complete document.
            var currentSnapshot = currentDocument?.ToSnapshot() ?? NormalizeSnapshot(new FrontendConfigSnapshotDto());
            // Each top-level group is replaced whole when present in the request; fields inside a
            // group are not merged with the stored group.
            var mergedSnapshot = NormalizeSnapshot(new FrontendConfigSnapshotDto
            {
                GeneralSettings = input.GeneralSettings ?? currentSnapshot.GeneralSettings,
                ProjectScope = input.ProjectScope ?? currentSnapshot.ProjectScope,
                UiLanguage = input.UiLanguage ?? currentSnapshot.UiLanguage,
                Theme = input.Theme ?? currentSnapshot.Theme,
                MobileTheme = input.MobileTheme ?? currentSnapshot.MobileTheme,
                VoiceRecognition = input.VoiceRecognition ?? currentSnapshot.VoiceRecognition,
                Notifications = input.Notifications ?? currentSnapshot.Notifications,
                SessionSorting = input.SessionSorting ?? currentSnapshot.SessionSorting,
                QuickActions = input.QuickActions ?? currentSnapshot.QuickActions,
                ConfirmDialog = input.ConfirmDialog ?? currentSnapshot.ConfirmDialog,
                ProjectIconConfig = input.ProjectIconConfig ?? currentSnapshot.ProjectIconConfig,
                CommonComments = input.CommonComments ?? currentSnapshot.CommonComments,
                SessionCreationOrder = input.SessionCreationOrder ?? currentSnapshot.SessionCreationOrder,
                ThemeAutoSwitch = input.ThemeAutoSwitch ?? currentSnapshot.ThemeAutoSwitch,
                TokenMonitor = input.TokenMonitor ?? currentSnapshot.TokenMonitor,
                StatusBarScroll = input.StatusBarScroll ?? currentSnapshot.StatusBarScroll
            });
            // These three blocks are resolved after normalization because NormalizeGeneralSettings
            // either copies them unresolved or rebuilds them without the input's fallback to the
            // stored value.
            mergedSnapshot.GeneralSettings.PostStateActions = ResolvePostStateActions(
                input.GeneralSettings?.PostStateActions
                    ?? currentSnapshot.GeneralSettings.PostStateActions);
            // If the request's generalSettings omits yesterdayBattleReport, the stored block is
            // kept; only AutoPresent is copied, so a DefaultAutoPresent echoed back by a client is
            // not stored.
            mergedSnapshot.GeneralSettings.YesterdayBattleReport = NormalizeYesterdayBattleReport(
                input.GeneralSettings?.YesterdayBattleReport
                    ?? currentSnapshot.GeneralSettings.YesterdayBattleReport);
            // A null block falls back to the stored one; if that is also null, the defaults of
            // disabled, 23:00 and 08:00 are written.
            mergedSnapshot.GeneralSettings.UnattendedHours = NormalizeUnattendedHours(
                input.GeneralSettings?.UnattendedHours
                    ?? currentSnapshot.GeneralSettings.UnattendedHours);
            // Retired overrides from the stored file are kept alongside any in the request, so a
            // client that never sends them does not erase them; later sources win on duplicate
            // keys.
            var mergedRetiredOverrides = mergedSnapshot.GeneralSettings.ProviderErrorAutoRetry.RetiredCliOverrides;
            // The merged side has already passed NormalizeProviderErrorAutoRetry, which also moves
            // retired keys found under cliOverrides into this dictionary before it is combined
            // with the stored one.
            var retainedRetiredOverrides = RetainRetiredCliOverrides(
                currentSnapshot.GeneralSettings.ProviderErrorAutoRetry.RetiredCliOverrides,
                mergedRetiredOverrides);
            // The merged dictionary is cleared and refilled in place because the snapshot already
            // holds this same instance.
            mergedRetiredOverrides.Clear();
            foreach (var retainedOverride in retainedRetiredOverrides)
            {
                mergedRetiredOverrides[retainedOverride.Key] = retainedOverride.Value;
            }

            // Omitting tokenMonitor keeps the stored node, secrets included, unchanged.
            var tokenMonitorNode = input.TokenMonitor is null
                ? currentDocument?.TokenMonitor
                : BuildTokenMonitorNode(input.TokenMonitor, currentDocument?.TokenMonitor);
            // Resolves the same ConfigFilePath that ReadDocumentCoreAsync read from and ensures
            // its directory exists.
            var directory = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
            // The stored magpie node is passed through untouched, so an update never changes
            // magpie service settings.
            var document = FrontendConfigDocument.FromSnapshot(mergedSnapshot, now, tokenMonitorNode, currentDocument?.Magpie);
            // If the write throws, Saved is not raised and finally still releases the gate.
            await WriteYamlAsync(directory.ConfigFilePath, document, cancellationToken);
            // ToSnapshot re-normalizes the written document, so the returned token monitor block
            // shows has-secret flags instead of the secrets themselves.
            var result = WithReadOnlyBlocks(CreateStoredResult(document));
            // Listeners get the same snapshot returned to the caller, read-only blocks included,
            // and are invoked while the gate is still held.
            Saved?.Invoke(result.Snapshot!);
            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Takes the gate through GetAsync; with no stored file it uses TALLATIA_LANGUAGE and then
    /// zh-CN.
    /// </summary>
    public async Task<string> GetEffectiveAiLanguageAsync(CancellationToken cancellationToken = default)
    {
        // Goes through GetAsync and so takes the gate; it must not be called while the gate is
        // already held.
        var store = await GetAsync(cancellationToken);
        // The snapshot is null only when the file is missing or blank.
        if (store.Snapshot is not null)
        {
            // The AI language follows the UI language through FrontendConfigLanguageRules.
            return FrontendConfigLanguageRules.ResolveAiLanguageFromUiLanguage(store.Snapshot.UiLanguage);
        }

        // If the configured value does not normalize, the result is the literal fallback.
        return FrontendConfigLanguageRules.NormalizeStartupInterfaceLanguageOrNull(_configuration["TALLATIA_LANGUAGE"])
               ?? "zh-CN";
    }

    /// <summary>
    /// Unlike the snapshot sent to the interface, this returns the stored secrets, for runtime use.
    /// </summary>
    public async Task<TokenMonitorRuntimeSettings> GetRuntimeSettingsAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The read may repair and rewrite the file before the secrets are taken from the node.
            var document = await ReadDocumentCoreAsync(cancellationToken);
            // With no file or no tokenMonitor node, every value below falls back: disabled, null
            // addresses and secrets.
            var node = document?.TokenMonitor;
            // GetValueOrDefault turns an unparsable usage or quota source into the default value
            // of its type rather than failing.
            return new TokenMonitorRuntimeSettings(
                node?.Enabled ?? false,
                TokenMonitorHostHubAddressRules.TryNormalize(node?.HostHubAddress),
                NormalizeOptionalString(node?.HostHubSecret),
                TokenMonitorMagpieAddressRules.TryNormalize(node?.MagpieAddress),
                NormalizeOptionalString(node?.MagpieApiKey),
                TokenMonitorSourceSelectionRules.ParseUsage(node?.UsageSource).GetValueOrDefault(),
                TokenMonitorSourceSelectionRules.ParseQuota(node?.QuotaSource).GetValueOrDefault());
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<MagpieServiceSettingsSnapshot?> GetMagpieServiceAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Runs the same repair as any other read, so this call can also rewrite the file.
            var document = await ReadDocumentCoreAsync(cancellationToken);
            var node = document?.Magpie;
            // Null when the file or its magpie node is absent; callers must handle no configured
            // service.
            return node is null ? null : MapMagpieNode(node);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Rewrites the whole document with a normalized snapshot, so this save can also repair other
    /// groups as a side effect.
    /// </summary>
    public async Task SaveMagpieServiceAsync(MagpieServiceSettingsSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        // A null snapshot fails before the gate is taken.
        ArgumentNullException.ThrowIfNull(snapshot);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var currentDocument = await ReadDocumentCoreAsync(cancellationToken);
            var now = DateTimeOffset.UtcNow;
            // The node is replaced whole: a blank or null ApiKey clears the stored key rather than
            // keeping it.
            var node = new FrontendConfigMagpieNode
            {
                BaseUrl = NormalizeOptionalString(snapshot.BaseUrl),
                ApiKey = NormalizeOptionalString(snapshot.ApiKey),
                UpdatedAtUtc = now.ToUniversalTime().ToString("O")
            };
            // The interface groups are written back unchanged apart from normalization.
            var currentSnapshot = currentDocument?.ToSnapshot() ?? NormalizeSnapshot(new FrontendConfigSnapshotDto());
            var directory = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
            // The token monitor node and its secrets are carried over verbatim; only the magpie
            // node changes.
            var document = FrontendConfigDocument.FromSnapshot(currentSnapshot, now, currentDocument?.TokenMonitor, node);
            // No Saved event is raised for this write.
            await WriteYamlAsync(directory.ConfigFilePath, document, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// A stored timestamp that does not parse maps to null rather than failing the read.
    /// </summary>
    private static MagpieServiceSettingsSnapshot MapMagpieNode(FrontendConfigMagpieNode node)
    {
        // Blank strings come back as null; TryParse on a null timestamp returns false, which also
        // yields null.
        return new MagpieServiceSettingsSnapshot
        {
            BaseUrl = NormalizeOptionalString(node.BaseUrl),
            ApiKey = NormalizeOptionalString(node.ApiKey),
            UpdatedAtUtc = DateTimeOffset.TryParse(node.UpdatedAtUtc, out var parsed) ? parsed : null
        };
    }

    private async Task<FrontendConfigStoreResult> ReadStateCoreAsync(CancellationToken cancellationToken)
    {
        // Shares the repair path with every other read; callers must hold the gate.
        var document = await ReadDocumentCoreAsync(cancellationToken);
        // A missing file yields a result with SchemaVersion "1.0" and no snapshot; a stored file
        // yields its normalized snapshot.
        return document is null ? CreateEmptyResult() : CreateStoredResult(document);
    }

    /// <summary>
    /// Callers must hold the gate, since this path can also write the file during repair.
    /// </summary>
    private async Task<FrontendConfigDocument?> ReadDocumentCoreAsync(CancellationToken cancellationToken)
    {
        // Ensures the current directory exists before any read or legacy copy.
        var paths = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        // Runs first so that on the first read after the move, the copied legacy file is what gets
        // read and repaired.
        await RepairLegacyFrontendConfigPlacementAsync(paths, cancellationToken);
        // Returns null for a missing or blank file; a syntax error throws UserFriendlyException.
        var document = await ReadYamlAsync<FrontendConfigDocument>(paths.ConfigFilePath, cancellationToken);
        // No file means nothing is repaired or written here; callers use defaults.
        if (document is null)
        {
            return null;
        }

        // The raw snapshot is normalized here and compared with itself, so outdated or invalid
        // stored entries are repaired on disk the first time any reader loads the file.
        var rawSnapshot = document.ToRawSnapshot();
        // Normalization builds new group objects, so rawSnapshot keeps the file's values for the
        // comparison.
        var normalized = NormalizeSnapshot(rawSnapshot);
        // Because the comparison serializes both snapshots, a normalizer that does not return its
        // own output unchanged would cause a write on every read.
        if (NeedsSnapshotRepair(rawSnapshot, normalized))
        {
            var now = DateTimeOffset.UtcNow;
            // The token monitor and magpie nodes are carried over verbatim because the snapshot
            // only holds has-secret flags, not the secrets themselves.
            document = FrontendConfigDocument.FromSnapshot(normalized, now, document.TokenMonitor, document.Magpie);
            // Writes happen here while the caller holds the gate, which is why reads must hold it
            // too.
            await WriteYamlAsync(paths.ConfigFilePath, document, cancellationToken);
        }

        // Whether or not it was repaired, callers still call ToSnapshot on this document, which
        // normalizes again.
        return document;
    }

    /// <summary>
    /// Copies the config from the older project-data location only when the current file is absent;
    /// the legacy file is left in place, so the copy happens at most once.
    /// </summary>
    private async Task RepairLegacyFrontendConfigPlacementAsync(
        FrontendConfigDirectoryInfo paths,
        CancellationToken cancellationToken)
    {
        // An existing current file always wins; the legacy location is never consulted again.
        if (File.Exists(paths.ConfigFilePath))
        {
            return;
        }

        // The legacy location sits under the project data vault at frontend-config/config.yaml.
        var legacyDirectoryPath = Path.Combine(_systemManagedVaultService.GetProjectDataVaultPhysicalPath(), "frontend-config");
        var legacyConfigFilePath = Path.Combine(legacyDirectoryPath, "config.yaml");
        if (!File.Exists(legacyConfigFilePath))
        {
            return;
        }

        // The target directory is created before the copy, since the copy opens the destination
        // with File.Create.
        Directory.CreateDirectory(paths.DirectoryPath);

        if (File.Exists(legacyConfigFilePath))
        {
            // Copies bytes as they are; normalization and any repair happen afterward in the
            // normal read path.
            await CopyFileAsync(legacyConfigFilePath, paths.ConfigFilePath, cancellationToken);
        }

        // Logs both directories, not file names, so the move can be traced in the logs.
        _logger.LogInformation(
            "Repaired frontend-config placement by copying legacy config from '{LegacyDirectory}' to '{CurrentDirectory}'.",
            legacyDirectoryPath,
            paths.DirectoryPath);
    }

    /// <summary>
    /// A null snapshot tells callers nothing is stored; WithReadOnlyBlocks returns such a result
    /// unchanged.
    /// </summary>
    private static FrontendConfigStoreResult CreateEmptyResult() =>
        new()
        {
            SchemaVersion = "1.0",
            Source = "vault",
            Snapshot = null
        };

    /// <summary>
    /// SchemaVersion is whatever the file holds, while Source is always "vault".
    /// </summary>
    private static FrontendConfigStoreResult CreateStoredResult(FrontendConfigDocument document) =>
        new()
        {
            SchemaVersion = document.SchemaVersion,
            Source = "vault",
            Snapshot = document.ToSnapshot()
        };

    /// <summary>
    /// Builds a new snapshot from per-group normalizers; the result is both what callers see and,
    /// after repair, what is written.
    /// </summary>
    private static FrontendConfigSnapshotDto NormalizeSnapshot(FrontendConfigSnapshotDto snapshot)
    {
        return new FrontendConfigSnapshotDto
        {
            GeneralSettings = NormalizeGeneralSettings(snapshot.GeneralSettings),
            ProjectScope = NormalizeProjectScope(snapshot.ProjectScope),
            UiLanguage = FrontendConfigLanguageRules.NormalizeUiLanguage(snapshot.UiLanguage),
            Theme = NormalizeTheme(snapshot.Theme),
            MobileTheme = NormalizeMobileTheme(snapshot.MobileTheme),
            VoiceRecognition = NormalizeVoiceRecognition(snapshot.VoiceRecognition),
            Notifications = NormalizeNotifications(snapshot.Notifications),
            SessionSorting = NormalizeSessionSorting(snapshot.SessionSorting),
            QuickActions = NormalizeQuickActions(snapshot.QuickActions),
            ConfirmDialog = NormalizeConfirmDialog(snapshot.ConfirmDialog),
            ProjectIconConfig = NormalizeProjectIconConfig(snapshot.ProjectIconConfig),
            CommonComments = NormalizeCommonComments(snapshot.CommonComments),
            SessionCreationOrder = NormalizeSessionCreationOrder(snapshot.SessionCreationOrder),
            ThemeAutoSwitch = NormalizeThemeAutoSwitch(snapshot.ThemeAutoSwitch),
            TokenMonitor = NormalizeTokenMonitor(snapshot.TokenMonitor),
            StatusBarScroll = NormalizeStatusBarScroll(snapshot.StatusBarScroll)
        };
    }

    private static FrontendConfigGeneralSettingsDto NormalizeGeneralSettings(FrontendConfigGeneralSettingsDto settings)
    {
        // SessionTimeoutMinutes of zero or below becomes 20, and Version is raised to at least
        // CurrentGeneralSettingsVersion, so 7 becomes 41 while 45 stays 45. Plain booleans and
        // edit modes are copied unchanged.
        return new FrontendConfigGeneralSettingsDto
        {
            SpeechRecognition = NormalizeSpeechRecognition(settings.SpeechRecognition),
            KanbanRightPanel = NormalizeKanbanRightPanel(settings.KanbanRightPanel),
            Branding = NormalizeBranding(settings.Branding),
            ProviderErrorAutoRetry = NormalizeProviderErrorAutoRetry(settings.ProviderErrorAutoRetry),
            AgentCliInteractiveControl = NormalizeAgentCliInteractiveControl(settings.AgentCliInteractiveControl),
            ShowArchivedSessions = settings.ShowArchivedSessions,
            ShowSessionListBackgroundImage = settings.ShowSessionListBackgroundImage,
            SelectedBackgroundImageId = NormalizeOptionalString(settings.SelectedBackgroundImageId),
            StartupSplash = NormalizeStartupSplash(settings.StartupSplash),
            BackgroundDisplayRatio = NormalizeBackgroundDisplayRatio(settings.BackgroundDisplayRatio),
            BackToTopButtonPosition = NormalizeBackToTopButtonPosition(settings.BackToTopButtonPosition),
            NormalChatDefaultEditMode = settings.NormalChatDefaultEditMode,
            FontLigaturesEnabled = settings.FontLigaturesEnabled,
            DefaultProjectIconMode = NormalizeProjectIconMode(settings.DefaultProjectIconMode),
            AICommitComposeEnabled = settings.AICommitComposeEnabled,
            AICommitComposeConsent = NormalizeConsent(settings.AICommitComposeConsent),
            SessionTimeoutMinutes = settings.SessionTimeoutMinutes > 0 ? settings.SessionTimeoutMinutes : 20,
            ChatMessageDebugInfoEnabled = settings.ChatMessageDebugInfoEnabled,
            ShowHistoricalToolCalls = settings.ShowHistoricalToolCalls,
            AutoCollapseLongMessages = settings.AutoCollapseLongMessages,
            ProposalStageDiagramMode = NormalizeProposalStageDiagramMode(settings.ProposalStageDiagramMode),
            AutoStartPlanningAfterDescriptionOptimization = settings.AutoStartPlanningAfterDescriptionOptimization,
            DocumentSubjectThemeId = NormalizeOptionalString(settings.DocumentSubjectThemeId),
            Version = settings.Version > 0 ? Math.Max(settings.Version, CurrentGeneralSettingsVersion) : CurrentGeneralSettingsVersion,
            LastUpdated = NormalizeTimestamp(settings.LastUpdated),
            SignalREventLogEnabled = settings.SignalREventLogEnabled,
            PostStateActions = settings.PostStateActions,
            AgentMemoryLimit = NormalizeAgentMemoryLimit(settings.AgentMemoryLimit),
            AgentCpuLimit = NormalizeAgentCpuLimit(settings.AgentCpuLimit),
            YesterdayBattleReport = NormalizeYesterdayBattleReport(settings.YesterdayBattleReport),
            UnattendedHours = NormalizeUnattendedHours(settings.UnattendedHours),
            PathOpenMode = NormalizePathOpenMode(settings.PathOpenMode)
        };
    }

    /// <summary>
    /// A null block becomes defaults. Times are only trimmed here and not checked; format checks
    /// happen only for update requests in ValidateUnattendedHours.
    /// </summary>
    private static FrontendConfigUnattendedHoursDto NormalizeUnattendedHours(
        FrontendConfigUnattendedHoursDto? settings)
    {
        var source = settings ?? new FrontendConfigUnattendedHoursDto();
        return new FrontendConfigUnattendedHoursDto
        {
            Enabled = source.Enabled,
            StartTime = NormalizeTimeValue(source.StartTime, "23:00"),
            EndTime = NormalizeTimeValue(source.EndTime, "08:00"),
            TimeZone = NormalizeOptionalString(source.TimeZone)
        };
    }

    /// <summary>
    /// Blank or null gives the fallback; otherwise the trimmed text is kept as is, even if it is
    /// not a valid time.
    /// </summary>
    private static string NormalizeTimeValue(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }

    /// <summary>
    /// Null times are checked as their defaults, so a request with startTime "08:00" and no endTime
    /// compares against "08:00" and is rejected as equal.
    /// </summary>
    private static void ValidateUnattendedHours(FrontendConfigUnattendedHoursDto settings)
    {
        var start = (settings.StartTime ?? "23:00").Trim();
        var end = (settings.EndTime ?? "08:00").Trim();

        // Both ends must pass UnattendedHoursRules.IsValidTime after trimming.
        if (!UnattendedHoursRules.IsValidTime(start))
        {
            throw new UserFriendlyException(
                "generalSettings.unattendedHours.startTime must be a 24-hour time in HH:mm format.",
                logLevel: LogLevel.Warning);
        }

        if (!UnattendedHoursRules.IsValidTime(end))
        {
            throw new UserFriendlyException(
                "generalSettings.unattendedHours.endTime must be a 24-hour time in HH:mm format.",
                logLevel: LogLevel.Warning);
        }

        // Equal start and end are rejected; start later than end, such as 23:00 to 08:00, is
        // allowed.
        if (start == end)
        {
            throw new UserFriendlyException(
                "generalSettings.unattendedHours.startTime and generalSettings.unattendedHours.endTime must differ.",
                logLevel: LogLevel.Warning);
        }

        // A blank time zone counts as not set and skips the lookup.
        var timeZone = NormalizeOptionalString(settings.TimeZone);
        if (timeZone is not null && !UnattendedHoursRules.TryFindTimeZone(timeZone, out _))
        {
            throw new UserFriendlyException(
                $"generalSettings.unattendedHours.timeZone must be a known IANA time zone, not '{timeZone}'.",
                logLevel: LogLevel.Warning);
        }
    }

    private static FrontendConfigYesterdayBattleReportDto? NormalizeYesterdayBattleReport(
        FrontendConfigYesterdayBattleReportDto? settings)
    {
        // Null stays null here, unlike most blocks, so an unset report is not given a default.
        return settings is null
            ? null
            : new FrontendConfigYesterdayBattleReportDto
            {
                AutoPresent = settings.AutoPresent
            };
    }

    /// <summary>
    /// A missing or unparsable configuration value counts as enabled; only an explicit "false"
    /// disables the default.
    /// </summary>
    private bool ReadHeroBattleReportDefaultAutoPresent()
    {
        // bool.TryParse ignores case, so "FALSE" disables too, while "no" or an empty value fails
        // parsing and counts as enabled.
        return !bool.TryParse(_configuration["App:HeroBattleReport:AutoPresentEnabled"], out var enabled) || enabled;
    }

    private static FrontendConfigAgentCpuLimitDto NormalizeAgentCpuLimit(FrontendConfigAgentCpuLimitDto? settings)
    {
        // Clamped to 1 through 10,000 percent: 0 becomes 1 and 25,000 becomes 10,000.
        var source = settings ?? new FrontendConfigAgentCpuLimitDto();
        return new FrontendConfigAgentCpuLimitDto
        {
            Enabled = source.Enabled,
            LimitPercent = Math.Clamp(source.LimitPercent, 1, 10_000)
        };
    }

    private static FrontendConfigAgentMemoryLimitDto NormalizeAgentMemoryLimit(FrontendConfigAgentMemoryLimitDto? settings)
    {
        // Clamped to 512 through 65,536 megabytes: 256 becomes 512.
        var source = settings ?? new FrontendConfigAgentMemoryLimitDto();
        return new FrontendConfigAgentMemoryLimitDto
        {
            Enabled = source.Enabled,
            LimitMegabytes = Math.Clamp(source.LimitMegabytes, 512, 65_536)
        };
    }

    /// <summary>
    /// A null stored block means never configured, so catalog defaults apply; an empty rule list
    /// stays empty. Rules the catalog rejects, and rules without an id, are dropped.
    /// </summary>
    private FrontendConfigPostStateActionsDto ResolvePostStateActions(FrontendConfigPostStateActionsDto? stored)
    {
        var catalog = _postStateActionCatalog;
        IEnumerable<FrontendConfigPostStateActionRuleDto> source;
        // A stored block whose Rules list is null is treated as an empty list, not as
        // unconfigured.
        if (stored is not null)
        {
            source = stored.Rules ?? [];
        }
        else
        {
            // Catalog defaults are copied into request-shaped DTOs so they pass through the same
            // trimming and filtering.
            source = catalog.DefaultRules.Select(rule => new FrontendConfigPostStateActionRuleDto
            {
                Id = rule.Id,
                SessionKind = rule.SessionKind,
                TriggerState = rule.TriggerState,
                Action = rule.Action,
                Enabled = rule.Enabled
            });
        }

        // Indexes are assigned after filtering, and for a duplicated id the last occurrence wins
        // but takes that later position. For rules a(x), b, a(y), the result is b then a(y).
        var rules = source
            .Where(rule => rule is not null)
            .Select(rule => new FrontendConfigPostStateActionRuleDto
            {
                Id = rule.Id?.Trim() ?? string.Empty,
                SessionKind = rule.SessionKind?.Trim() ?? string.Empty,
                TriggerState = rule.TriggerState?.Trim() ?? string.Empty,
                Action = rule.Action?.Trim() ?? string.Empty,
                Enabled = rule.Enabled
            })
            .Where(rule => rule.Id.Length > 0 && catalog.IsAllowed(rule.SessionKind, rule.TriggerState, rule.Action))
            .Select((rule, index) => (Rule: rule, Index: index))
            .GroupBy(entry => entry.Rule.Id, StringComparer.Ordinal)
            .Select(group => group.OrderBy(entry => entry.Index).Last())
            .OrderBy(entry => entry.Index)
            .Select(entry => entry.Rule)
            .ToList();

        // The catalog is not attached here; WithReadOnlyBlocks adds it only to returned results.
        return new FrontendConfigPostStateActionsDto { Rules = rules };
    }

    /// <summary>
    /// Adds derived, non-persisted values: the configured battle-report default, the effective time
    /// zone, the action catalog and the cgroup capability.
    /// </summary>
    private FrontendConfigStoreResult WithReadOnlyBlocks(FrontendConfigStoreResult result)
    {
        // With no stored config there is nothing to decorate; the interface sees a null snapshot.
        if (result.Snapshot is null)
        {
            return result;
        }

        // Changes the snapshot in place; it is a fresh copy from ToSnapshot, so the document
        // already written is not affected.
        var general = result.Snapshot.GeneralSettings;
        // AutoPresent stays null when unset, so the interface can tell "not chosen" from an
        // explicit choice and use DefaultAutoPresent.
        general.YesterdayBattleReport = new FrontendConfigYesterdayBattleReportDto
        {
            AutoPresent = general.YesterdayBattleReport?.AutoPresent,
            DefaultAutoPresent = ReadHeroBattleReportDefaultAutoPresent()
        };
        var unattended = general.UnattendedHours ?? new FrontendConfigUnattendedHoursDto();
        // EffectiveTimeZone is resolved by UnattendedHoursRules from the stored TimeZone and is
        // only shown, never stored.
        general.UnattendedHours = new FrontendConfigUnattendedHoursDto
        {
            Enabled = unattended.Enabled,
            StartTime = unattended.StartTime,
            EndTime = unattended.EndTime,
            TimeZone = unattended.TimeZone,
            EffectiveTimeZone = UnattendedHoursRules.ResolveEffectiveTimeZoneId(unattended)
        };
        // When the file has never stored rules, this shows catalog defaults without writing them;
        // they are persisted only by a later update.
        var postStateActions = ResolvePostStateActions(general.PostStateActions);
        general.PostStateActions = new FrontendConfigPostStateActionsDto
        {
            Rules = postStateActions.Rules,
            Catalog = BuildPostStateCatalogDto(_postStateActionCatalog)
        };
        // Capability blocks are filled only when a probe was injected.
        if (_capabilityProbe is not null)
        {
            var memoryCapability = _capabilityProbe.GetCapability();
            general.AgentMemoryLimit.Capability = new FrontendConfigAgentMemoryLimitCapabilityDto
            {
                Supported = memoryCapability.Supported,
                Reason = memoryCapability.ReasonCode
            };
            var cpuCapability = _capabilityProbe.GetCpuCapability();
            // A zero or negative core count from the injected function is shown as 1.
            general.AgentCpuLimit.Capability = new FrontendConfigAgentCpuLimitCapabilityDto
            {
                Supported = cpuCapability.Supported,
                Reason = cpuCapability.ReasonCode,
                LogicalCoreCount = Math.Max(1, _logicalCoreCount())
            };
        }

        // A new result wrapping the same decorated snapshot.
        return new FrontendConfigStoreResult
        {
            SchemaVersion = result.SchemaVersion,
            Source = result.Source,
            Snapshot = result.Snapshot
        };
    }

    private static FrontendConfigPostStateActionCatalogDto BuildPostStateCatalogDto(IPostStateActionCatalog catalog)
    {
        // Flattens the catalog into plain DTO lists: each kind with its trigger states and allowed
        // action keys, and each action with its terminal flag.
        return new FrontendConfigPostStateActionCatalogDto
        {
            Kinds = catalog.Kinds.Select(kind => new FrontendConfigPostStateActionCatalogKindDto
            {
                Key = kind.Key,
                LabelKey = kind.LabelKey,
                DescriptionKey = kind.DescriptionKey,
                TriggerStates = kind.TriggerStates.Select(state => new FrontendConfigPostStateActionCatalogTriggerStateDto
                {
                    Key = state.Key,
                    LabelKey = state.LabelKey
                }).ToList(),
                ActionKeys = [.. kind.ActionKeys]
            }).ToList(),
            Actions = catalog.Actions.Select(action => new FrontendConfigPostStateActionCatalogActionDto
            {
                Key = action.Key,
                LabelKey = action.LabelKey,
                Terminal = action.Terminal
            }).ToList()
        };
    }

    private static FrontendConfigBrandingDto NormalizeBranding(FrontendConfigBrandingDto? branding)
    {
        // The logo comes from GetEffectiveLogoImageUrl on the source and is kept only if it passes
        // NormalizeBrandLogoImageUrl; otherwise it is dropped to null.
        var source = branding ?? new FrontendConfigBrandingDto();
        return new FrontendConfigBrandingDto
        {
            LogoImageUrl = NormalizeBrandLogoImageUrl(source.GetEffectiveLogoImageUrl()),
            ApplicationTitle = NormalizeOptionalString(source.ApplicationTitle),
            LinkUrl = NormalizeBrandLinkUrl(source.LinkUrl),
            BrowserTitle = NormalizeOptionalString(source.BrowserTitle)
        };
    }

    private static string NormalizeProposalStageDiagramMode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "full";
        }

        // Only "compact", in any case and after trimming, is kept; any other value, including a
        // typo, becomes "full".
        return string.Equals(value.Trim(), "compact", StringComparison.OrdinalIgnoreCase) ? "compact" : "full";
    }

    private static int NormalizeBackgroundDisplayRatio(int value)
    {
        // 0 through 100 is kept; -1 or 101 resets to 50 instead of clamping.
        return value >= 0 && value <= 100 ? value : 50;
    }

    private static FrontendConfigStartupSplashDto NormalizeStartupSplash(FrontendConfigStartupSplashDto? settings)
    {
        // A missing block means the splash is enabled; selection mode and fixed key are left to
        // FrontendConfigStartupSplashRules.
        return new FrontendConfigStartupSplashDto
        {
            Enabled = settings?.Enabled ?? true,
            SelectionMode = FrontendConfigStartupSplashRules.NormalizeSelectionMode(settings?.SelectionMode),
            FixedImageKey = FrontendConfigStartupSplashRules.NormalizeFixedImageKey(settings?.FixedImageKey)
        };
    }

    private static FrontendConfigProviderErrorAutoRetryDto NormalizeProviderErrorAutoRetry(
        FrontendConfigProviderErrorAutoRetryDto? settings)
    {
        var source = settings ?? new FrontendConfigProviderErrorAutoRetryDto();
        // Stored DTOs become policy objects so ProviderErrorAutoRetrySnapshot can apply its own
        // rules, then they are converted back.
        var normalized = ProviderErrorAutoRetrySnapshot.Normalize(
            source.Enabled,
            source.Strategy,
            ToRetryPolicy(source.DefaultPolicy),
            source.CliOverrides.ToDictionary(
                entry => entry.Key,
                entry => ToRetryPolicy(entry.Value),
                StringComparer.Ordinal));

        // RetiredCliOverrides is computed from the raw source, not from the normalized result, so
        // retired keys under cliOverrides are moved here even if Normalize drops them.
        return new FrontendConfigProviderErrorAutoRetryDto
        {
            Enabled = normalized.Enabled,
            Strategy = normalized.Strategy,
            DefaultPolicy = ToRetryPolicyDto(normalized.DefaultPolicy),
            CliOverrides = normalized.CliOverrides.ToDictionary(
                entry => entry.Key,
                entry => ToRetryPolicyDto(entry.Value),
                StringComparer.Ordinal),
            RetiredCliOverrides = RetainRetiredCliOverrides(source.CliOverrides, source.RetiredCliOverrides)
        };
    }

    /// <summary>
    /// Only keys that parse as the OmniRoute provider are kept; keys are trimmed and each policy is
    /// round-tripped to fill defaults.
    /// </summary>
    private static Dictionary<string, FrontendConfigProviderErrorAutoRetryPolicyDto> RetainRetiredCliOverrides(
        params Dictionary<string, FrontendConfigProviderErrorAutoRetryPolicyDto>?[] sources)
    {
        // Ordinal keys, so entries that differ only in case stay separate.
        var retained = new Dictionary<string, FrontendConfigProviderErrorAutoRetryPolicyDto>(StringComparer.Ordinal);
        foreach (var source in sources)
        {
            if (source is null)
            {
                continue;
            }

            foreach (var entry in source)
            {
                // The key is tested before trimming, and the trimmed form is what is stored.
                if (IsRetiredCliOverrideKey(entry.Key))
                {
                    // Round-tripping fills any missing part of the policy from the documented
                    // default.
                    retained[entry.Key.Trim()] = ToRetryPolicyDto(ToRetryPolicy(entry.Value));
                }
            }
        }

        return retained;
    }

    private static bool IsRetiredCliOverrideKey(string? key)
    {
        // A blank key or one that does not parse as a provider type is not retired and is left to
        // the normal override handling.
        return !string.IsNullOrWhiteSpace(key) &&
               AIProviderTypeExtensions.TryParseAIProviderType(key, out var providerType) &&
               providerType is AIProviderType.OmniRoute;
    }

    private static ProviderErrorAutoRetryPolicy ToRetryPolicy(FrontendConfigProviderErrorAutoRetryPolicyDto? dto)
    {
        // Each missing field falls back on its own: a DTO with MaxRetries 5 and no intervals gives
        // 5 retries with the default intervals.
        return new ProviderErrorAutoRetryPolicy
        {
            MaxRetries = dto?.MaxRetries ?? ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.MaxRetries,
            Intervals = dto?.Intervals?.ToArray() ?? ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.Intervals,
            TailDelaySeconds = dto?.TailDelaySeconds ?? ProviderErrorAutoRetrySnapshot.DocumentedDefaultPolicy.TailDelaySeconds
        };
    }

    private static FrontendConfigProviderErrorAutoRetryPolicyDto ToRetryPolicyDto(ProviderErrorAutoRetryPolicy policy)
    {
        // Intervals are copied into a new list so the DTO does not share the policy's array.
        return new FrontendConfigProviderErrorAutoRetryPolicyDto
        {
            MaxRetries = policy.MaxRetries,
            Intervals = policy.Intervals.ToList(),
            TailDelaySeconds = policy.TailDelaySeconds
        };
    }

    /// <summary>
    /// Only the supported CLI keys survive; missing ones default to enabled, except reasonix, which
    /// is left absent when unset.
    /// </summary>
    private static FrontendConfigAgentCliInteractiveControlDto NormalizeAgentCliInteractiveControl(
        FrontendConfigAgentCliInteractiveControlDto? settings)
    {
        var entries = new Dictionary<string, FrontendConfigAgentCliInteractiveControlEntryDto>(StringComparer.Ordinal);
        foreach (var key in SupportedAgentCliInteractiveControlKeys)
        {
            // A null entry value is treated as missing, so it defaults to enabled like an absent
            // key.
            if (settings?.Entries is not null &&
                settings.Entries.TryGetValue(key, out var entry) &&
                entry is not null)
            {
                // Only Enabled is copied from the stored entry.
                entries[key] = new FrontendConfigAgentCliInteractiveControlEntryDto
                {
                    Enabled = entry.Enabled
                };
                continue;
            }

            if (!string.Equals(key, "reasonix", StringComparison.Ordinal))
            {
                entries[key] = new FrontendConfigAgentCliInteractiveControlEntryDto
                {
                    Enabled = true
                };
            }
        }

        return new FrontendConfigAgentCliInteractiveControlDto
        {
            Entries = entries
        };
    }

    private static FrontendConfigSpeechRecognitionDto NormalizeSpeechRecognition(FrontendConfigSpeechRecognitionDto settings)
    {
        // The provider is not checked against a list; blank becomes "disabled" and anything else
        // is kept trimmed.
        return new FrontendConfigSpeechRecognitionDto
        {
            Enabled = settings.Enabled,
            Provider = string.IsNullOrWhiteSpace(settings.Provider) ? "disabled" : settings.Provider.Trim()
        };
    }

    private static FrontendConfigKanbanRightPanelDto NormalizeKanbanRightPanel(FrontendConfigKanbanRightPanelDto settings)
    {
        // For example, "custom-link" becomes "github-discussion", "bogus" becomes
        // "quick-operations", and "Hidden" stays "Hidden".
        var mode = settings.Mode?.Trim();
        if (string.Equals(mode, "custom-link", StringComparison.OrdinalIgnoreCase))
        {
            mode = "github-discussion";
        }

        if (string.IsNullOrWhiteSpace(mode) || !ValidKanbanModes.Contains(mode))
        {
            mode = "quick-operations";
        }

        return new FrontendConfigKanbanRightPanelDto
        {
            Mode = mode,
            BackgroundPreset = string.IsNullOrWhiteSpace(settings.BackgroundPreset)
                ? "kanban-battle-ember-keep"
                : settings.BackgroundPreset.Trim(),
            CustomUrl = NormalizeOptionalString(settings.CustomUrl)
        };
    }

    private static FrontendConfigAICommitComposeConsentDto? NormalizeConsent(FrontendConfigAICommitComposeConsentDto? consent)
    {
        // Null stays null, so no consent record means the user has not answered.
        if (consent is null)
        {
            return null;
        }
        // An AgreedAt that does not parse becomes null while HasAgreed is kept.
        return new FrontendConfigAICommitComposeConsentDto
        {
            HasAgreed = consent.HasAgreed,
            AgreedAt = NormalizeOptionalTimestamp(consent.AgreedAt)
        };
    }

    private static FrontendConfigProjectScopeDto NormalizeProjectScope(FrontendConfigProjectScopeDto scope)
    {
        // Blank becomes "all" before the case-insensitive membership check.
        var scopeMode = NormalizeRequiredString(scope.ScopeMode, "all");
        if (!ValidProjectScopeModes.Contains(scopeMode))
        {
            scopeMode = "all";
        }

        // Selected ids are kept only in custom mode; they are trimmed, blanks dropped and
        // duplicates removed with the first occurrence kept.
        var selectedProjectIds = scopeMode.Equals("custom", StringComparison.OrdinalIgnoreCase)
            ? scope.SelectedProjectIds
                .Select(NormalizeOptionalString)
                .Where(projectId => projectId is not null)
                .Distinct(StringComparer.Ordinal)
                .Cast<string>()
                .ToList()
            : [];

        return new FrontendConfigProjectScopeDto
        {
            ScopeMode = scopeMode.Equals("custom", StringComparison.OrdinalIgnoreCase) ? "custom" : "all",
            SelectedProjectIds = selectedProjectIds
        };
    }

    private static FrontendConfigVoiceRecognitionDto NormalizeVoiceRecognition(FrontendConfigVoiceRecognitionDto config)
    {
        // Blank provider, sound and service URL take their defaults; app id and token become empty
        // strings instead of null.
        var provider = NormalizeRequiredString(config.Provider, "remote-input");
        var receiveSound = NormalizeRequiredString(config.ReceiveSound, "none");
        var appId = NormalizeStringOrEmpty(config.AppId);
        var accessToken = NormalizeStringOrEmpty(config.AccessToken);
        var serviceUrl = NormalizeRequiredString(config.ServiceUrl, "wss://openspeech.bytedance.com/api/v3/sauc/bigmodel_async");
        var inputDeviceId = NormalizeOptionalString(config.InputDeviceId);

        // remote-input always counts as configured; for another provider with an app id but a
        // blank token, the result is false.
        var configured = (provider.Equals("remote-input", StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrWhiteSpace(appId) && !string.IsNullOrWhiteSpace(accessToken) && !string.IsNullOrWhiteSpace(serviceUrl));

        return new FrontendConfigVoiceRecognitionDto
        {
            Provider = provider,
            Configured = configured,
            AutoConnect = config.AutoConnect ?? provider.Equals("remote-input", StringComparison.OrdinalIgnoreCase),
            ReceiveSound = receiveSound,
            AppId = appId,
            AccessToken = accessToken,
            ServiceUrl = serviceUrl,
            SampleRate = config.SampleRate,
            BitsPerSample = config.BitsPerSample,
            Channels = config.Channels,
            Timeout = config.Timeout is >= 10 and <= 600 ? config.Timeout : 300,
            InputDeviceId = inputDeviceId
        };
    }

    private static FrontendConfigNotificationsDto NormalizeNotifications(FrontendConfigNotificationsDto settings)
    {
        // The double Clamp falls back only for NaN or infinity: a rate of 20 becomes 10, a rate of
        // NaN becomes 1.0, and a sound volume of NaN becomes 0.75.
        return new FrontendConfigNotificationsDto
        {
            Enabled = settings.Enabled,
            ToastEnabled = settings.ToastEnabled,
            BrowserEnabled = settings.BrowserEnabled,
            SpeechEnabled = settings.SpeechEnabled,
            ConfigMatrix = new FrontendConfigNotificationMatrixDto
            {
                Toast = NormalizeBooleanMap(settings.ConfigMatrix.Toast, DefaultNotificationToastMatrix),
                Browser = NormalizeBooleanMap(settings.ConfigMatrix.Browser, DefaultNotificationBrowserMatrix),
                Speech = NormalizeBooleanMap(settings.ConfigMatrix.Speech, DefaultNotificationSpeechMatrix)
            },
            SpeechSettings = new FrontendConfigNotificationSpeechSettingsDto
            {
                Enabled = settings.SpeechSettings.Enabled,
                VoiceURI = NormalizeOptionalString(settings.SpeechSettings.VoiceURI),
                Rate = Clamp(settings.SpeechSettings.Rate, 0.1, 10.0, 1.0),
                Pitch = Clamp(settings.SpeechSettings.Pitch, 0.0, 2.0, 1.0),
                Volume = Clamp(settings.SpeechSettings.Volume, 0.0, 1.0, 1.0),
                Lang = NormalizeRequiredString(settings.SpeechSettings.Lang, "zh-CN")
            },
            Achievements = new FrontendConfigAchievementNotificationSettingsDto
            {
                ShowDailyProgressNotifications = settings.Achievements.ShowDailyProgressNotifications
            },
            SoundSettings = new FrontendConfigNotificationSoundSettingsDto
            {
                Enabled = settings.SoundSettings.Enabled,
                Volume = Clamp(settings.SoundSettings.Volume, 0.0, 1.0, 0.75),
                Sounds = NormalizeStringMap(settings.SoundSettings.Sounds, DefaultNotificationSounds),
                Repairs = NormalizeVoiceReminderRepairs(settings.SoundSettings.Repairs)
            },
            StatusRules = NormalizeStatusRules(settings.StatusRules),
            GlobalRules = NormalizeGlobalRules(settings.GlobalRules)
        };
    }

    private static FrontendConfigGlobalRulesDto NormalizeGlobalRules(FrontendConfigGlobalRulesDto? rules)
    {
        // A missing block gets default rule objects, which are then clamped like stored ones.
        rules ??= new FrontendConfigGlobalRulesDto();
        // Integers clamp to the nearest bound: a delay of 0 becomes 1, a token warning of 120
        // becomes 99, and an idle time of 500 becomes 120.
        return new FrontendConfigGlobalRulesDto
        {
            AllSessionsStopped = new FrontendConfigAllSessionsStoppedRuleDto
            {
                Enabled = rules.AllSessionsStopped.Enabled,
                Channels = NormalizeGlobalChannels(rules.AllSessionsStopped.Channels),
                DelaySeconds = Clamp(rules.AllSessionsStopped.DelaySeconds, 1, 60, 5),
                SoundKey = NormalizeOptionalString(rules.AllSessionsStopped.SoundKey)
            },
            AllSessionsIdle = new FrontendConfigAllSessionsIdleRuleDto
            {
                Enabled = rules.AllSessionsIdle.Enabled,
                Channels = NormalizeGlobalChannels(rules.AllSessionsIdle.Channels),
                IdleMinutes = Clamp(rules.AllSessionsIdle.IdleMinutes, 1, 120, 10),
                SoundKey = NormalizeOptionalString(rules.AllSessionsIdle.SoundKey)
            },
            WorkspaceBecomesActive = new FrontendConfigWorkspaceBecomesActiveRuleDto
            {
                Enabled = rules.WorkspaceBecomesActive.Enabled,
                Channels = NormalizeGlobalChannels(rules.WorkspaceBecomesActive.Channels),
                SoundKey = NormalizeOptionalString(rules.WorkspaceBecomesActive.SoundKey)
            },
            ConcurrentSessionThreshold = new FrontendConfigConcurrentSessionThresholdRuleDto
            {
                Enabled = rules.ConcurrentSessionThreshold.Enabled,
                Channels = NormalizeGlobalChannels(rules.ConcurrentSessionThreshold.Channels),
                Threshold = Clamp(rules.ConcurrentSessionThreshold.Threshold, 2, 100, 5),
                SoundKey = NormalizeOptionalString(rules.ConcurrentSessionThreshold.SoundKey)
            },
            LongRunningSession = new FrontendConfigLongRunningSessionRuleDto
            {
                Enabled = rules.LongRunningSession.Enabled,
                Channels = NormalizeGlobalChannels(rules.LongRunningSession.Channels),
                ThresholdMinutes = Clamp(rules.LongRunningSession.ThresholdMinutes, 5, 720, 30),
                SoundKey = NormalizeOptionalString(rules.LongRunningSession.SoundKey)
            },
            AggregateFailure = new FrontendConfigAggregateFailureRuleDto
            {
                Enabled = rules.AggregateFailure.Enabled,
                Channels = NormalizeGlobalChannels(rules.AggregateFailure.Channels),
                FailureCount = Clamp(rules.AggregateFailure.FailureCount, 2, 20, 3),
                WindowSeconds = Clamp(rules.AggregateFailure.WindowSeconds, 10, 600, 60),
                SoundKey = NormalizeOptionalString(rules.AggregateFailure.SoundKey)
            },
            TokenUsageWarning = new FrontendConfigTokenUsageWarningRuleDto
            {
                Enabled = rules.TokenUsageWarning.Enabled,
                Channels = NormalizeGlobalChannels(rules.TokenUsageWarning.Channels),
                ThresholdPercent = Clamp(rules.TokenUsageWarning.ThresholdPercent, 50, 99, 80),
                SoundKey = NormalizeOptionalString(rules.TokenUsageWarning.SoundKey)
            },
            TokenUsageExhausted = new FrontendConfigTokenUsageExhaustedRuleDto
            {
                Enabled = rules.TokenUsageExhausted.Enabled,
                Channels = NormalizeGlobalChannels(rules.TokenUsageExhausted.Channels),
                SoundKey = NormalizeOptionalString(rules.TokenUsageExhausted.SoundKey)
            },
            TokenUsageReset = new FrontendConfigTokenUsageResetRuleDto
            {
                Enabled = rules.TokenUsageReset.Enabled,
                Channels = NormalizeGlobalChannels(rules.TokenUsageReset.Channels),
                SoundKey = NormalizeOptionalString(rules.TokenUsageReset.SoundKey)
            }
        };
    }

    private static FrontendConfigGlobalNotificationChannelsDto NormalizeGlobalChannels(FrontendConfigGlobalNotificationChannelsDto? channels)
    {
        // Copies the four channel flags into a new object, so the result never shares the input
        // instance.
        channels ??= new FrontendConfigGlobalNotificationChannelsDto();
        return new FrontendConfigGlobalNotificationChannelsDto
        {
            Toast = channels.Toast,
            Browser = channels.Browser,
            Speech = channels.Speech,
            Sound = channels.Sound
        };
    }

    private static FrontendConfigSessionSortingDto NormalizeSessionSorting(FrontendConfigSessionSortingDto settings)
    {
        // Blank becomes "Smart", and a mode that passes the check keeps its given casing.
        var mode = NormalizeRequiredString(settings.Mode, "Smart");
        if (!ValidSessionSortingModes.Contains(mode))
        {
            mode = "Smart";
        }

        return new FrontendConfigSessionSortingDto
        {
            Mode = mode,
            SortRules = NormalizeSessionSortRules(settings.SortRules)
        };
    }

    private static FrontendConfigQuickActionsDto NormalizeQuickActions(FrontendConfigQuickActionsDto settings)
    {
        // Computed once from the list's LastUpdated and used as the created and updated time for
        // items without valid timestamps.
        var fallbackTimestamp = NormalizeTimestamp(settings.LastUpdated);
        // The index is the position before filtering. Items with a blank id are dropped, as is any
        // item named "open in vsc" in any case after trimming.
        var actions = settings.Actions
            .Select((action, index) => NormalizeQuickAction(action, index, fallbackTimestamp))
            .Where(action => !string.IsNullOrWhiteSpace(action.Id))
            .Where(action => !string.Equals(action.Name, "open in vsc", StringComparison.OrdinalIgnoreCase))
            .ToList();

        return new FrontendConfigQuickActionsDto
        {
            Actions = actions,
            Version = settings.Version > 0 ? settings.Version : 1,
            LastUpdated = fallbackTimestamp
        };
    }

    private static FrontendConfigConfirmDialogDto NormalizeConfirmDialog(FrontendConfigConfirmDialogDto settings)
    {
        // Starts with every known action requiring confirmation, so only keys present in the input
        // can turn one off.
        var actions = new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            ["generateProposal"] = true,
            ["immediateExecute"] = true,
            ["archiveProposal"] = true,
            ["bulkArchiveSession"] = true,
            ["bulkDeleteSession"] = true,
            ["quickAICommit"] = true
        };

        foreach (var action in settings.Actions)
        {
            // Blank or unknown keys are ignored and leave the defaults in place.
            var actionKey = NormalizeOptionalString(action.Key);
            if (actionKey is null || !ValidConfirmActionTypes.Contains(actionKey))
            {
                continue;
            }

            actions[actionKey] = action.Value;
        }

        return new FrontendConfigConfirmDialogDto
        {
            GlobalEnabled = settings.GlobalEnabled,
            Actions = actions
        };
    }

    private static FrontendConfigProjectIconConfigDto NormalizeProjectIconConfig(FrontendConfigProjectIconConfigDto settings)
    {
        // Keys are trimmed and blank keys dropped; if two keys are equal after trimming,
        // ToDictionary throws.
        var projects = settings.Projects
            .Select(pair => new
            {
                ProjectId = NormalizeOptionalString(pair.Key),
                Entry = NormalizeProjectIconEntry(pair.Value)
            })
            .Where(pair => pair.ProjectId is not null)
            .ToDictionary(pair => pair.ProjectId!, pair => pair.Entry, StringComparer.Ordinal);

        return new FrontendConfigProjectIconConfigDto
        {
            DefaultIconMode = NormalizeProjectIconMode(settings.DefaultIconMode),
            Projects = projects
        };
    }

    private static FrontendConfigCommonCommentsDto NormalizeCommonComments(FrontendConfigCommonCommentsDto settings)
    {
        // The current time is taken once so every defaulted comment timestamp and LastModified in
        // one pass share the same value.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // A LastModified of zero or below becomes the current time.
        return new FrontendConfigCommonCommentsDto
        {
            LineComments = NormalizeCommonCommentList(settings.LineComments, "line", now),
            FileComments = NormalizeCommonCommentList(settings.FileComments, "file", now),
            LastModified = settings.LastModified > 0 ? settings.LastModified : now
        };
    }

    /// <summary>
    /// Null is kept as null so an unconfigured order stays distinguishable from an empty one.
    /// </summary>
    private static FrontendConfigSessionCreationOrderDto? NormalizeSessionCreationOrder(FrontendConfigSessionCreationOrderDto? order)
    {
        if (order is null)
        {
            return null;
        }

        // Used only for the order's own LastUpdated; entries carry no timestamps.
        var fallbackTimestamp = NormalizeTimestamp(order.LastUpdated);
        var hasProposal = false;
        var presetTaskIds = new HashSet<string>(StringComparer.Ordinal);
        var entries = new List<FrontendConfigSessionCreationOrderEntryDto>();
        foreach (var entry in order.Entries)
        {
            if (entry is null)
            {
                continue;
            }

            // An entry with a blank kind is treated as "proposal".
            var kind = NormalizeRequiredString(entry.Kind, "proposal");
            if (!ValidSessionCreationOrderKinds.Contains(kind))
            {
                continue;
            }

            // Only the first proposal entry is kept; it never carries an id.
            if (string.Equals(kind, "proposal", StringComparison.OrdinalIgnoreCase))
            {
                if (hasProposal)
                {
                    continue;
                }

                hasProposal = true;
                entries.Add(new FrontendConfigSessionCreationOrderEntryDto
                {
                    Kind = "proposal",
                    Id = null,
                    Visible = entry.Visible
                });
                continue;
            }

            // A preset task needs a non-blank id; a repeated id keeps its first position and later
            // copies are skipped.
            var id = NormalizeOptionalString(entry.Id);
            if (id is null || !presetTaskIds.Add(id))
            {
                continue;
            }

            entries.Add(new FrontendConfigSessionCreationOrderEntryDto
            {
                Kind = "preset-task",
                Id = id,
                Visible = entry.Visible
            });
            // Caps the list at 128 entries.
            if (entries.Count >= SessionCreationOrderMaxEntries)
            {
                break;
            }
        }

        return new FrontendConfigSessionCreationOrderDto
        {
            Entries = entries,
            Version = order.Version > 0 ? order.Version : 1,
            LastUpdated = fallbackTimestamp
        };
    }

    private static string NormalizeMobileTheme(string? mobileTheme)
    {
        if (string.IsNullOrWhiteSpace(mobileTheme))
        {
            return DefaultMobileTheme;
        }

        // Lowercased before lookup, so the stored mobile theme is always lowercase.
        var normalized = mobileTheme.Trim().ToLowerInvariant();
        return ValidMobileThemes.Contains(normalized) ? normalized : DefaultMobileTheme;
    }

    private static string NormalizeTheme(string? theme)
    {
        if (string.IsNullOrWhiteSpace(theme))
        {
            return DefaultTheme;
        }

        var normalized = theme.Trim();
        // The trimmed id is kept as given when the catalog contains it.
        return ValidThemeIds.Contains(normalized) ? normalized : DefaultTheme;
    }

    private static string NormalizePathOpenMode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "explorer";
        var normalized = value.Trim();
        // "vscode" and "none" are kept; a differently cased value such as "VSCode" resets to
        // "explorer".
        return ValidPathOpenModes.Contains(normalized) ? normalized : "explorer";
    }

    private static string NormalizeBackToTopButtonPosition(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "right";
        }

        var normalized = value.Trim();
        // A matching value keeps its given casing; anything else becomes "right".
        return ValidBackToTopPositions.Contains(normalized) ? normalized : "right";
    }

    private static string NormalizeProjectIconMode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "game-icon";
        }

        var normalized = value.Trim();
        // Used for both the general default and each project entry.
        return ValidProjectIconModes.Contains(normalized) ? normalized : "game-icon";
    }

    /// <summary>
    /// Decides whether the file is rewritten on read by comparing JSON of the raw and normalized
    /// snapshots; any difference, including a defaulted timestamp or a clamped value, triggers a
    /// write.
    /// </summary>
    private static bool NeedsSnapshotRepair(FrontendConfigSnapshotDto current, FrontendConfigSnapshotDto normalized)
    {
        // Serialization uses property declaration order and dictionary insertion order, so a
        // stored map whose keys are in a different order than the defaults is rewritten once in
        // default order.
        var currentJson = JsonSerializer.Serialize(current);
        var normalizedJson = JsonSerializer.Serialize(normalized);
        return !string.Equals(currentJson, normalizedJson, StringComparison.Ordinal);
    }

    /// <summary>
    /// A missing or unparsable timestamp becomes the current UTC time, so a stored value that never
    /// parses yields a different string on every read and keeps the repair check firing.
    /// </summary>
    private static string NormalizeTimestamp(string? value)
    {
        var normalized = NormalizeOptionalTimestamp(value);
        // The fallback time comes from DateTime, so each call gives a new value.
        return normalized ?? DateTime.UtcNow.ToString("O");
    }

    private static string? NormalizeOptionalTimestamp(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Any text DateTimeOffset.TryParse accepts is taken, including values without an offset.
        if (!DateTimeOffset.TryParse(value, out var timestamp))
        {
            return null;
        }

        // A value with an offset is shifted to UTC and written in round-trip form with a +00:00
        // offset.
        return timestamp.ToUniversalTime().ToString("O");
    }

    private static string? NormalizeOptionalString(string? value)
    {
        // Whitespace-only text becomes null; anything else is trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static string? NormalizeBrandLogoImageUrl(string? value)
    {
        var normalized = NormalizeOptionalString(value);
        if (normalized is null)
        {
            return null;
        }

        // Prefix checks ignore case, and a kept value is returned exactly as trimmed, not
        // rewritten.
        if (normalized.StartsWith(BrandLogoCalreroUrlPrefix, StringComparison.OrdinalIgnoreCase))
        {
            var reference = normalized[BrandLogoCalreroUrlPrefix.Length..];
            var separatorIndex = reference.IndexOf('/');
            // The prefix followed by "a/b" is kept; the prefix followed by "/b" or "a/" is
            // dropped.
            return separatorIndex <= 0 || separatorIndex == reference.Length - 1
                ? null
                : normalized;
        }

        const string previewSuffix = "/content";
        if (!normalized.StartsWith(BrandLogoPreviewUrlPrefix, StringComparison.OrdinalIgnoreCase) ||
            !normalized.EndsWith(previewSuffix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // For "/api/Images/a/b/content", the middle part is "a/b" and is kept;
        // "/api/Images/ab/content" has no separator and is dropped.
        var encodedReference = normalized[BrandLogoPreviewUrlPrefix.Length..^previewSuffix.Length];
        var encodedSeparatorIndex = encodedReference.IndexOf('/');
        return encodedSeparatorIndex <= 0 || encodedSeparatorIndex == encodedReference.Length - 1
            ? null
            : normalized;
    }

    private static string? NormalizeBrandLinkUrl(string? value)
    {
        var normalized = NormalizeOptionalString(value);
        if (normalized is null)
        {
            return null;
        }

        var candidate = normalized.Contains("://", StringComparison.Ordinal)
            ? normalized
            : $"https://{normalized}";
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var uri))
        {
            return null;
        }

        // Only http and https links are kept; other schemes such as ftp become null.
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // AbsoluteUri is the canonical form, so a bare host gains a trailing slash and differs
        // from the input text.
        return uri.AbsoluteUri;
    }

    private static string NormalizeStringOrEmpty(string? value)
    {
        // Used where the DTO expects a non-null string: blank becomes empty text, not null.
        return NormalizeOptionalString(value) ?? string.Empty;
    }

    private static string NormalizeRequiredString(string? value, string fallback)
    {
        // The fallback is used as given, without trimming.
        return NormalizeOptionalString(value) ?? fallback;
    }

    private static Dictionary<string, bool> NormalizeBooleanMap(
        IDictionary<string, bool>? input,
        IReadOnlyDictionary<string, bool> defaults)
    {
        // Starts from the defaults so every known status keeps a value; input keys override them,
        // and unknown keys are kept as given.
        var normalized = defaults.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
        if (input is null)
        {
            return normalized;
        }

        foreach (var pair in input)
        {
            // Keys are trimmed and whitespace-only keys skipped; the map is ordinal, so "init" is
            // kept as a separate key from "Init".
            var key = NormalizeOptionalString(pair.Key);
            if (key is null)
            {
                continue;
            }

            normalized[key] = pair.Value;
        }

        return normalized;
    }

    private static Dictionary<string, string> NormalizeStringMap(
        IDictionary<string, string>? input,
        IReadOnlyDictionary<string, string> defaults)
    {
        // Same merge as NormalizeBooleanMap: defaults first, then input keys override.
        var normalized = defaults.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
        if (input is null)
        {
            return normalized;
        }

        foreach (var pair in input)
        {
            var key = NormalizeOptionalString(pair.Key);
            if (key is null)
            {
                continue;
            }

            // A blank value becomes an empty string instead of the default, so an explicit blank
            // sound clears that status's sound.
            normalized[key] = NormalizeStringOrEmpty(pair.Value);
        }

        return normalized;
    }

    private static List<FrontendConfigVoiceReminderSelectionRepairDto> NormalizeVoiceReminderRepairs(
        IEnumerable<FrontendConfigVoiceReminderSelectionRepairDto> repairs)
    {
        // A repair needs both a status and a repaired key; the previous key may be empty.
        return repairs
            .Select(repair => new FrontendConfigVoiceReminderSelectionRepairDto
            {
                Status = NormalizeStringOrEmpty(repair.Status),
                PreviousSelectionKey = NormalizeStringOrEmpty(repair.PreviousSelectionKey),
                RepairedSelectionKey = NormalizeStringOrEmpty(repair.RepairedSelectionKey)
            })
            .Where(repair => !string.IsNullOrWhiteSpace(repair.Status) && !string.IsNullOrWhiteSpace(repair.RepairedSelectionKey))
            .ToList();
    }

    private static Dictionary<string, FrontendConfigStatusNotificationRuleDto> NormalizeStatusRules(
        IDictionary<string, FrontendConfigStatusNotificationRuleDto> input)
    {
        // Every known status starts as an enabled rule with empty title and message.
        var normalized = new Dictionary<string, FrontendConfigStatusNotificationRuleDto>(StringComparer.Ordinal);
        foreach (var statusName in KnownNotificationStatuses)
        {
            normalized[statusName] = new FrontendConfigStatusNotificationRuleDto
            {
                Enabled = true,
                Title = string.Empty,
                Message = string.Empty
            };
        }

        foreach (var pair in input)
        {
            var statusName = NormalizeOptionalString(pair.Key);
            if (statusName is null)
            {
                continue;
            }

            // An input rule replaces the whole default rule for its key, and unknown status names
            // are kept as given.
            normalized[statusName] = new FrontendConfigStatusNotificationRuleDto
            {
                Enabled = pair.Value.Enabled,
                Title = NormalizeStringOrEmpty(pair.Value.Title),
                Message = NormalizeStringOrEmpty(pair.Value.Message)
            };
        }

        return normalized;
    }

    private static List<FrontendConfigSessionSortRuleDto> NormalizeSessionSortRules(
        IEnumerable<FrontendConfigSessionSortRuleDto> sortRules)
    {
        return sortRules
            .Select(rule =>
            {
                // A missing series defaults to "Code" and a missing direction to "Ascending";
                // valid values keep their given casing.
                var series = NormalizeRequiredString(rule.Series, "Code");
                var direction = NormalizeRequiredString(rule.Direction, "Ascending");
                if (!ValidSessionSortSeries.Contains(series) || !ValidSessionSortDirections.Contains(direction))
                {
                    return null;
                }

                return new FrontendConfigSessionSortRuleDto
                {
                    Series = series,
                    Direction = direction
                };
            })
            .Where(rule => rule is not null)
            .Select(rule => rule!)
            .ToList();
    }

    private static FrontendConfigQuickActionItemDto NormalizeQuickAction(
        FrontendConfigQuickActionItemDto action,
        int index,
        string fallbackTimestamp)
    {
        // Blank or unknown becomes "KeepOpen".
        var terminalBehavior = NormalizeRequiredString(action.TerminalBehavior, "KeepOpen");
        if (!ValidQuickActionTerminalBehaviors.Contains(terminalBehavior))
        {
            terminalBehavior = "KeepOpen";
        }

        return new FrontendConfigQuickActionItemDto
        {
            Id = NormalizeStringOrEmpty(action.Id),
            Name = NormalizeStringOrEmpty(action.Name),
            Icon = NormalizeRequiredString(action.Icon, "⚡"),
            Command = NormalizeStringOrEmpty(action.Command),
            TerminalBehavior = terminalBehavior,
            DisplayOrder = action.DisplayOrder >= 0 ? action.DisplayOrder : index,
            CreatedAt = NormalizeOptionalTimestamp(action.CreatedAt) ?? fallbackTimestamp,
            UpdatedAt = NormalizeOptionalTimestamp(action.UpdatedAt) ?? fallbackTimestamp
        };
    }

    private static FrontendConfigProjectIconEntryDto NormalizeProjectIconEntry(FrontendConfigProjectIconEntryDto entry)
    {
        return new FrontendConfigProjectIconEntryDto
        {
            IconMode = NormalizeProjectIconMode(entry.IconMode),
            IconValue = NormalizeStringOrEmpty(entry.IconValue)
        };
    }

    private static List<FrontendConfigCommonCommentDto> NormalizeCommonCommentList(
        IEnumerable<FrontendConfigCommonCommentDto> comments,
        string prefix,
        long fallbackTimestamp)
    {
        // A blank id becomes prefix and 1-based position, so the third line comment without an id
        // becomes "line-3".
        return comments
            .Select((comment, index) => new FrontendConfigCommonCommentDto
            {
                Id = NormalizeRequiredString(comment.Id, $"{prefix}-{index + 1}"),
                Label = NormalizeStringOrEmpty(comment.Label),
                Content = comment.Content ?? string.Empty,
                Icon = NormalizeOptionalString(comment.Icon),
                Color = NormalizeOptionalString(comment.Color),
                IsDefault = comment.IsDefault,
                CreatedAt = comment.CreatedAt > 0 ? comment.CreatedAt : fallbackTimestamp,
                UpdatedAt = comment.UpdatedAt > 0 ? comment.UpdatedAt : fallbackTimestamp
            })
            .Where(comment => !string.IsNullOrWhiteSpace(comment.Id))
            .ToList();
    }

    private static double Clamp(double value, double min, double max, double fallback)
    {
        // Only NaN and infinity use the fallback; finite values clamp, so 20 with a 0 to 1 range
        // becomes 1.
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return fallback;
        }

        return Math.Min(max, Math.Max(min, value));
    }

    /// <summary>
    /// Unlike the double overload, fallback is unused: out-of-range ints clamp to the bound, e.g. a
    /// delay of 0 becomes 1.
    /// </summary>
    private static int Clamp(int value, int min, int max, int fallback)
    {
        return value < min ? min : value > max ? max : value;
    }

    private static FrontendConfigThemeAutoSwitchDto NormalizeThemeAutoSwitch(FrontendConfigThemeAutoSwitchDto settings)
    {
        // Blank or unknown modes become "dark"; a valid mode is lowercased, so "Light" is stored
        // as "light".
        var mode = NormalizeRequiredString(settings.Mode, "dark");
        if (!string.Equals(mode, "dark", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(mode, "light", StringComparison.OrdinalIgnoreCase))
        {
            mode = "dark";
        }

        var intervalMinutes = settings.IntervalMinutes;
        // Out-of-range intervals reset to 30 rather than clamping to the nearest bound.
        if (intervalMinutes < 1 || intervalMinutes > 240) intervalMinutes = 30;

        return new FrontendConfigThemeAutoSwitchDto
        {
            Enabled = settings.Enabled,
            Mode = mode.ToLowerInvariant(),
            IntervalMinutes = intervalMinutes
        };
    }

    private static FrontendConfigTokenMonitorDto NormalizeTokenMonitor(FrontendConfigTokenMonitorDto? settings)
    {
        // A null block gives a disabled monitor; unparsable usage and quota sources become their
        // type's default and are written back in wire form.
        return new FrontendConfigTokenMonitorDto
        {
            Enabled = settings?.Enabled ?? false,
            HostHubAddress = TokenMonitorHostHubAddressRules.TryNormalize(settings?.HostHubAddress),
            HasHostHubSecret = settings?.HasHostHubSecret ?? false,
            MagpieAddress = TokenMonitorMagpieAddressRules.TryNormalize(settings?.MagpieAddress),
            HasMagpieApiKey = settings?.HasMagpieApiKey ?? false,
            UsageSource = TokenMonitorSourceSelectionRules.ToWire(TokenMonitorSourceSelectionRules.ParseUsage(settings?.UsageSource).GetValueOrDefault()),
            QuotaSource = TokenMonitorSourceSelectionRules.ToWire(TokenMonitorSourceSelectionRules.ParseQuota(settings?.QuotaSource).GetValueOrDefault()),
            QuotaProgressMode = TokenMonitorQuotaProgressModeRules.ToWire(
                TokenMonitorQuotaProgressModeRules.ParseOrDefault(settings?.QuotaProgressMode))
        };
    }

    /// <summary>
    /// A null address keeps the stored one. A non-empty secret replaces the stored one, clear
    /// removes it, and a blank secret without clear leaves it as is; a supplied secret wins over
    /// clear.
    /// </summary>
    private static FrontendConfigTokenMonitorNode BuildTokenMonitorNode(
        FrontendConfigTokenMonitorDto request,
        FrontendConfigTokenMonitorNode? existing)
    {
        // Strict Normalize is used here, which already ran during validation; a null address keeps
        // the stored one.
        var hostHubAddress = request.HostHubAddress is null
            ? existing?.HostHubAddress
            : TokenMonitorHostHubAddressRules.Normalize(request.HostHubAddress);
        var hostHubSecret = NormalizeOptionalString(existing?.HostHubSecret);
        var requestedSecret = NormalizeOptionalString(request.HostHubSecret);
        if (requestedSecret is not null)
        {
            hostHubSecret = requestedSecret;
        }
        else if (request.ClearHostHubSecret)
        {
            hostHubSecret = null;
        }

        var magpieAddress = request.MagpieAddress is null
            ? existing?.MagpieAddress
            : TokenMonitorMagpieAddressRules.Normalize(request.MagpieAddress);
        var magpieApiKey = NormalizeOptionalString(existing?.MagpieApiKey);
        var requestedKey = NormalizeOptionalString(request.MagpieApiKey);
        if (requestedKey is not null)
        {
            magpieApiKey = requestedKey;
        }
        else if (request.ClearMagpieApiKey)
        {
            magpieApiKey = null;
        }

        // Enabled always comes from the request. Usage and quota sources are stored as sent, while
        // QuotaProgressMode is converted to wire form.
        return new FrontendConfigTokenMonitorNode
        {
            Enabled = request.Enabled,
            HostHubAddress = hostHubAddress,
            HostHubSecret = hostHubSecret,
            MagpieAddress = magpieAddress,
            MagpieApiKey = magpieApiKey,
            UsageSource = request.UsageSource ?? existing?.UsageSource,
            QuotaSource = request.QuotaSource ?? existing?.QuotaSource,
            QuotaProgressMode = request.QuotaProgressMode is null
                ? existing?.QuotaProgressMode
                : TokenMonitorQuotaProgressModeRules.ToWire(
                    TokenMonitorQuotaProgressModeRules.ParseOrDefault(request.QuotaProgressMode))
        };
    }

    /// <summary>
    /// Secrets are reduced to has-secret flags here, so stored values never reach the interface
    /// snapshot.
    /// </summary>
    private static FrontendConfigTokenMonitorDto? ToTokenMonitorDto(FrontendConfigTokenMonitorNode? node)
    {
        // Always returns a normalized block, even when the node is null; the document's secrets
        // are tested only for presence.
        return NormalizeTokenMonitor(new FrontendConfigTokenMonitorDto
        {
            Enabled = node?.Enabled ?? false,
            HostHubAddress = node?.HostHubAddress,
            HasHostHubSecret = NormalizeOptionalString(node?.HostHubSecret) is not null,
            MagpieAddress = node?.MagpieAddress,
            HasMagpieApiKey = NormalizeOptionalString(node?.MagpieApiKey) is not null,
            UsageSource = node?.UsageSource,
            QuotaSource = node?.QuotaSource,
            QuotaProgressMode = node?.QuotaProgressMode,
        });
    }

    private static void ValidateTokenMonitor(FrontendConfigTokenMonitorDto tokenMonitor)
    {
        // These calls are made only so that any exception they raise rejects the request before
        // the gate is taken; their results are discarded.
        TokenMonitorHostHubAddressRules.Normalize(tokenMonitor.HostHubAddress);
        TokenMonitorMagpieAddressRules.Normalize(tokenMonitor.MagpieAddress);
        TokenMonitorSourceSelectionRules.ValidateUsageRequest(tokenMonitor.UsageSource);
        TokenMonitorSourceSelectionRules.ValidateQuotaRequest(tokenMonitor.QuotaSource);
        TokenMonitorQuotaProgressModeRules.ValidateRequest(tokenMonitor.QuotaProgressMode);

        // Any control character, such as a line break or tab, in a non-blank secret rejects the
        // request.
        if (!string.IsNullOrWhiteSpace(tokenMonitor.HostHubSecret) &&
            tokenMonitor.HostHubSecret.Any(char.IsControl))
        {
            throw new UserFriendlyException(
                "tokenMonitor.hostHubSecret must not contain line breaks or other control characters.",
                logLevel: LogLevel.Warning);
        }

        // The same rule applies to the magpie API key.
        if (!string.IsNullOrWhiteSpace(tokenMonitor.MagpieApiKey) &&
            tokenMonitor.MagpieApiKey.Any(char.IsControl))
        {
            throw new UserFriendlyException(
                "tokenMonitor.magpieApiKey must not contain line breaks or other control characters.",
                logLevel: LogLevel.Warning);
        }
    }

    private static FrontendConfigStatusBarScrollDto NormalizeStatusBarScroll(FrontendConfigStatusBarScrollDto? settings)
    {
        return new FrontendConfigStatusBarScrollDto
        {
            Enabled = settings?.Enabled ?? true,
            Sources = new FrontendConfigStatusBarScrollSourcesDto
            {
                Tips = settings?.Sources?.Tips ?? true,
                Promote = settings?.Sources?.Promote ?? true
            }
        };
    }

    private static void ValidateUpdateRequest(UpdateFrontendConfigRequestDto input)
    {
        // Retired top-level keys are tolerated so older clients are not rejected.
        RejectUnknownFields(nameof(UpdateFrontendConfigRequestDto), input.ExtraProperties, RetiredTopLevelUpdateKeys);
        // Nested checks run before the at-least-one-group check, so a request with unknown fields
        // reports those first.
        ValidateNestedSnapshotFields(
            input.GeneralSettings,
            input.ProjectScope,
            input.VoiceRecognition,
            input.Notifications,
            input.SessionSorting,
            input.QuickActions,
            input.ConfirmDialog,
            input.ProjectIconConfig,
            input.CommonComments,
            input.SessionCreationOrder,
            input.ThemeAutoSwitch,
            input.TokenMonitor,
            input.StatusBarScroll);

        // An update must name at least one group.
        if (input.GeneralSettings is null &&
            input.ProjectScope is null &&
            input.UiLanguage is null &&
            input.Theme is null &&
            input.MobileTheme is null &&
            input.VoiceRecognition is null &&
            input.Notifications is null &&
            input.SessionSorting is null &&
            input.QuickActions is null &&
            input.ConfirmDialog is null &&
            input.ProjectIconConfig is null &&
            input.CommonComments is null &&
            input.SessionCreationOrder is null &&
            input.ThemeAutoSwitch is null &&
            input.TokenMonitor is null &&
            input.StatusBarScroll is null)
        {
            // Logged at warning level, like every other validation failure in this store.
            throw new UserFriendlyException(
                "At least one frontend config group must be provided.",
                logLevel: LogLevel.Warning);
        }
    }

    private static void ValidateNestedSnapshotFields(
        FrontendConfigGeneralSettingsDto? generalSettings,
        FrontendConfigProjectScopeDto? projectScope,
        FrontendConfigVoiceRecognitionDto? voiceRecognition,
        FrontendConfigNotificationsDto? notifications,
        FrontendConfigSessionSortingDto? sessionSorting,
        FrontendConfigQuickActionsDto? quickActions,
        FrontendConfigConfirmDialogDto? confirmDialog,
        FrontendConfigProjectIconConfigDto? projectIconConfig,
        FrontendConfigCommonCommentsDto? commonComments,
        FrontendConfigSessionCreationOrderDto? sessionCreationOrder,
        FrontendConfigThemeAutoSwitchDto? themeAutoSwitch,
        FrontendConfigTokenMonitorDto? tokenMonitor,
        FrontendConfigStatusBarScrollDto? statusBarScroll)
    {
        if (generalSettings is not null)
        {
            // Only the generalSettings level tolerates retired keys; nested blocks reject every
            // extra property.
            RejectUnknownFields("generalSettings", generalSettings.ExtraProperties, RetiredGeneralSettingsKeys);
            // SpeechRecognition and KanbanRightPanel are read without null checks, unlike the
            // optional blocks below.
            RejectUnknownFields("generalSettings.speechRecognition", generalSettings.SpeechRecognition.ExtraProperties);
            RejectUnknownFields("generalSettings.kanbanRightPanel", generalSettings.KanbanRightPanel.ExtraProperties);
            if (generalSettings.UnattendedHours is not null)
            {
                RejectUnknownFields(
                    "generalSettings.unattendedHours",
                    generalSettings.UnattendedHours.ExtraProperties);
                // Format checks run only for incoming requests; stored unattended hours are never
                // revalidated on read.
                ValidateUnattendedHours(generalSettings.UnattendedHours);
            }
            if (generalSettings.Branding is not null)
            {
                RejectUnknownFields("generalSettings.branding", generalSettings.Branding.ExtraProperties);
            }
            if (generalSettings.StartupSplash is not null)
            {
                RejectUnknownFields("generalSettings.startupSplash", generalSettings.StartupSplash.ExtraProperties);
                ValidateStartupSplash(generalSettings.StartupSplash);
            }
            if (generalSettings.AgentMemoryLimit is not null)
            {
                RejectUnknownFields("generalSettings.agentMemoryLimit", generalSettings.AgentMemoryLimit.ExtraProperties);
            }
            if (generalSettings.AgentCpuLimit is not null)
            {
                RejectUnknownFields("generalSettings.agentCpuLimit", generalSettings.AgentCpuLimit.ExtraProperties);
            }
            if (generalSettings.YesterdayBattleReport is not null)
            {
                RejectUnknownFields(
                    "generalSettings.yesterdayBattleReport",
                    generalSettings.YesterdayBattleReport.ExtraProperties);
            }
            if (generalSettings.AICommitComposeConsent is not null)
            {
                RejectUnknownFields("generalSettings.aiCommitComposeConsent", generalSettings.AICommitComposeConsent.ExtraProperties);
            }
        }

        if (projectScope is not null)
        {
            RejectUnknownFields("projectScope", projectScope.ExtraProperties);
        }

        if (voiceRecognition is not null)
        {
            RejectUnknownFields("voiceRecognition", voiceRecognition.ExtraProperties);
        }

        if (notifications is not null)
        {
            RejectUnknownFields("notifications", notifications.ExtraProperties);
            RejectUnknownFields("notifications.configMatrix", notifications.ConfigMatrix.ExtraProperties);
            RejectUnknownFields("notifications.speechSettings", notifications.SpeechSettings.ExtraProperties);
            RejectUnknownFields("notifications.achievements", notifications.Achievements.ExtraProperties);
            RejectUnknownFields("notifications.soundSettings", notifications.SoundSettings.ExtraProperties);
            // Each status rule is checked for unknown fields; the rule's key itself is not
            // validated here.
            foreach (var statusRule in notifications.StatusRules.Values)
            {
                RejectUnknownFields("notifications.statusRules[]", statusRule.ExtraProperties);
            }
            if (notifications.GlobalRules is not null)
            {
                RejectUnknownFields("notifications.globalRules", notifications.GlobalRules.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.allSessionsStopped", notifications.GlobalRules.AllSessionsStopped.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.allSessionsIdle", notifications.GlobalRules.AllSessionsIdle.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.workspaceBecomesActive", notifications.GlobalRules.WorkspaceBecomesActive.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.concurrentSessionThreshold", notifications.GlobalRules.ConcurrentSessionThreshold.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.longRunningSession", notifications.GlobalRules.LongRunningSession.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.aggregateFailure", notifications.GlobalRules.AggregateFailure.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.tokenUsageWarning", notifications.GlobalRules.TokenUsageWarning.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.tokenUsageExhausted", notifications.GlobalRules.TokenUsageExhausted.ExtraProperties);
                RejectUnknownFields("notifications.globalRules.tokenUsageReset", notifications.GlobalRules.TokenUsageReset.ExtraProperties);
            }
            // Repairs are checked one by one; the path label uses [] and not an index.
            foreach (var repair in notifications.SoundSettings.Repairs)
            {
                RejectUnknownFields("notifications.soundSettings.repairs[]", repair.ExtraProperties);
            }
        }

        if (sessionSorting is not null)
        {
            RejectUnknownFields("sessionSorting", sessionSorting.ExtraProperties);
            foreach (var sortRule in sessionSorting.SortRules)
            {
                RejectUnknownFields("sessionSorting.sortRules[]", sortRule.ExtraProperties);
            }
        }

        if (quickActions is not null)
        {
            RejectUnknownFields("quickActions", quickActions.ExtraProperties);
            foreach (var action in quickActions.Actions)
            {
                RejectUnknownFields("quickActions.actions[]", action.ExtraProperties);
            }
        }

        if (confirmDialog is not null)
        {
            RejectUnknownFields("confirmDialog", confirmDialog.ExtraProperties);
        }

        if (projectIconConfig is not null)
        {
            RejectUnknownFields("projectIconConfig", projectIconConfig.ExtraProperties);
            // Only the entries are checked; blank project keys are dropped later by normalization.
            foreach (var entry in projectIconConfig.Projects.Values)
            {
                RejectUnknownFields("projectIconConfig.projects[]", entry.ExtraProperties);
            }
        }

        if (commonComments is not null)
        {
            RejectUnknownFields("commonComments", commonComments.ExtraProperties);
            foreach (var comment in commonComments.LineComments)
            {
                RejectUnknownFields("commonComments.lineComments[]", comment.ExtraProperties);
            }

            foreach (var comment in commonComments.FileComments)
            {
                RejectUnknownFields("commonComments.fileComments[]", comment.ExtraProperties);
            }
        }

        if (sessionCreationOrder is not null)
        {
            RejectUnknownFields("sessionCreationOrder", sessionCreationOrder.ExtraProperties);
            foreach (var entry in sessionCreationOrder.Entries)
            {
                RejectUnknownFields("sessionCreationOrder.entries[]", entry.ExtraProperties);
            }
        }

        if (themeAutoSwitch is not null)
        {
            RejectUnknownFields("themeAutoSwitch", themeAutoSwitch.ExtraProperties);
        }

        if (tokenMonitor is not null)
        {
            RejectUnknownFields("tokenMonitor", tokenMonitor.ExtraProperties);
            // Runs after the unknown-field check, so a block with extra fields is rejected for
            // those first.
            ValidateTokenMonitor(tokenMonitor);
        }

        if (statusBarScroll is not null)
        {
            RejectUnknownFields("statusBarScroll", statusBarScroll.ExtraProperties);
            // Sources may be null; a null dictionary returns from RejectUnknownFields without
            // error.
            RejectUnknownFields("statusBarScroll.sources", statusBarScroll.Sources?.ExtraProperties);
        }
    }

    private static void ValidateStartupSplash(FrontendConfigStartupSplashDto startupSplash)
    {
        // Length cap reuses the 128-entry constant, so keys are limited to 128 characters after
        // trimming.
        if (startupSplash.FixedImageKey?.Trim().Length > SessionCreationOrderMaxEntries)
        {
            // The message reports the limit, not the submitted length.
            throw new UserFriendlyException(
                $"generalSettings.startupSplash.fixedImageKey must not be longer than {SessionCreationOrderMaxEntries} characters.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Unknown names are listed in ordinal order so the error text is stable; retired keys are
    /// ignored.
    /// </summary>
    private static void RejectUnknownFields(
        string path,
        IDictionary<string, JsonElement>? extraProperties,
        ISet<string>? retiredKeys = null)
    {
        // No extras means nothing to reject.
        if (extraProperties is null || extraProperties.Count == 0)
        {
            return;
        }

        // Without retired keys, every extra key counts as unknown.
        ICollection<string> fields = retiredKeys is null
            ? extraProperties.Keys
            : extraProperties.Keys.Where(key => !retiredKeys.Contains(key)).ToArray();
        if (fields.Count == 0)
        {
            return;
        }

        // Extras "zeta" and "alpha" are reported as "alpha, zeta".
        var unknownKeys = string.Join(", ", fields.OrderBy(key => key, StringComparer.Ordinal));
        throw new UserFriendlyException(
            $"Unknown fields are not allowed for {path}: {unknownKeys}",
            logLevel: LogLevel.Warning);
    }

    /// <summary>
    /// Returns null for a missing or blank file so callers fall back to defaults; a YAML syntax
    /// error is logged with the full path but surfaced with the file name only.
    /// </summary>
    private async Task<T?> ReadYamlAsync<T>(string filePath, CancellationToken cancellationToken) where T : class
    {
        // A missing file is not an error; the caller decides what a null document means.
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            // The file holds YAML; the whole file is read as text before parsing.
            var json = await File.ReadAllTextAsync(filePath, cancellationToken);
            // A blank file is treated the same as a missing one.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            // Only YamlException is converted below; other failures such as I/O errors propagate
            // unchanged.
            return YamlDeserializer.Deserialize<T>(json);
        }
        catch (YamlDotNet.Core.YamlException ex)
        {
            _logger.LogWarning(ex, "Failed to parse frontend config YAML file '{FilePath}'.", filePath);
            // The thrown message carries only the file name, while the warning above logged the
            // full path.
            throw new UserFriendlyException(
                $"Failed to parse frontend config file '{Path.GetFileName(filePath)}'.",
                logLevel: LogLevel.Warning);
        }
    }

    /// <summary>
    /// Output is written without a byte order mark and always ends in exactly one newline, so
    /// repeated saves of the same document produce identical bytes.
    /// </summary>
    private static async Task WriteYamlAsync<T>(string filePath, T document, CancellationToken cancellationToken)
    {
        // Trailing whitespace is trimmed and one platform newline is appended.
        var yaml = YamlSerializer.Serialize(document).TrimEnd() + Environment.NewLine;
        // Creates the directory if needed, so writers do not depend on an earlier call having done
        // it.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        // Overwrites the file in place with UTF-8 without a byte order mark.
        await File.WriteAllTextAsync(filePath, yaml, Utf8NoBom, cancellationToken);
    }

    private static async Task CopyFileAsync(string sourcePath, string destinationPath, CancellationToken cancellationToken)
    {
        // The source is opened read-only and both streams are disposed when the method ends.
        await using var source = File.OpenRead(sourcePath);
        // File.Create truncates any existing destination.
        await using var destination = File.Create(destinationPath);
        await source.CopyToAsync(destination, cancellationToken);
    }

    /// <summary>
    /// On-disk shape; it carries raw secrets and the magpie node, which the snapshot does not.
    /// </summary>
    private sealed class FrontendConfigDocument
    {
        /// <summary>
        /// Reset to "1.0" on every write by FromSnapshot.
        /// </summary>
        public string SchemaVersion { get; init; } = "1.0";
        /// <summary>
        /// This default applies only when the key is missing from the YAML, since deserialization
        /// keeps the file's value otherwise.
        /// </summary>
        public string UpdatedAtUtc { get; init; } = DateTime.UtcNow.ToString("O");
        public FrontendConfigGeneralSettingsDto GeneralSettings { get; init; } = new();
        public FrontendConfigProjectScopeDto ProjectScope { get; init; } = new();
        /// <summary>
        /// Used only when the file has no uiLanguage key; normalization then decides the stored
        /// value.
        /// </summary>
        public string UiLanguage { get; init; } = "en";
        public string Theme { get; init; } = DefaultTheme;
        public string MobileTheme { get; init; } = DefaultMobileTheme;
        public FrontendConfigVoiceRecognitionDto VoiceRecognition { get; init; } = new();
        public FrontendConfigNotificationsDto Notifications { get; init; } = new();
        public FrontendConfigSessionSortingDto SessionSorting { get; init; } = new();
        public FrontendConfigQuickActionsDto QuickActions { get; init; } = new();
        public FrontendConfigConfirmDialogDto ConfirmDialog { get; init; } = new();
        public FrontendConfigProjectIconConfigDto ProjectIconConfig { get; init; } = new();
        public FrontendConfigCommonCommentsDto CommonComments { get; init; } = new();
        /// <summary>
        /// Nullable and without a default, so a file without this key stays without it after
        /// repair.
        /// </summary>
        public FrontendConfigSessionCreationOrderDto? SessionCreationOrder { get; init; }
        public FrontendConfigThemeAutoSwitchDto ThemeAutoSwitch { get; init; } = new();
        /// <summary>
        /// Holds the actual secrets; absent until a request sends a tokenMonitor block.
        /// </summary>
        public FrontendConfigTokenMonitorNode? TokenMonitor { get; init; }
        /// <summary>
        /// Absent until SaveMagpieServiceAsync writes one; UpdateAsync only carries it over.
        /// </summary>
        public FrontendConfigMagpieNode? Magpie { get; init; }
        public FrontendConfigStatusBarScrollDto StatusBarScroll { get; init; } = new();

        /// <summary>
        /// Shares the document's group objects without copying; only the token monitor node is
        /// converted, and that conversion normalizes it.
        /// </summary>
        public FrontendConfigSnapshotDto ToRawSnapshot() =>
            new()
            {
                GeneralSettings = GeneralSettings,
                ProjectScope = ProjectScope,
                UiLanguage = UiLanguage,
                Theme = Theme,
                MobileTheme = MobileTheme,
                VoiceRecognition = VoiceRecognition,
                Notifications = Notifications,
                SessionSorting = SessionSorting,
                QuickActions = QuickActions,
                ConfirmDialog = ConfirmDialog,
                ProjectIconConfig = ProjectIconConfig,
                CommonComments = CommonComments,
                SessionCreationOrder = SessionCreationOrder,
                ThemeAutoSwitch = ThemeAutoSwitch,
                TokenMonitor = ToTokenMonitorDto(TokenMonitor),
                StatusBarScroll = StatusBarScroll
            };

        /// <summary>
        /// Every read goes through normalization, so callers never see raw file values.
        /// </summary>
        public FrontendConfigSnapshotDto ToSnapshot() => NormalizeSnapshot(ToRawSnapshot());

        /// <summary>
        /// The snapshot's group objects are referenced, not copied; secrets come only from the two
        /// node arguments.
        /// </summary>
        public static FrontendConfigDocument FromSnapshot(FrontendConfigSnapshotDto snapshot, DateTimeOffset now, FrontendConfigTokenMonitorNode? tokenMonitor, FrontendConfigMagpieNode? magpie) =>
            new()
            {
                SchemaVersion = "1.0",
                UpdatedAtUtc = now.ToUniversalTime().ToString("O"),
                GeneralSettings = snapshot.GeneralSettings,
                ProjectScope = snapshot.ProjectScope,
                UiLanguage = snapshot.UiLanguage,
                Theme = snapshot.Theme,
                MobileTheme = snapshot.MobileTheme,
                VoiceRecognition = snapshot.VoiceRecognition,
                Notifications = snapshot.Notifications,
                SessionSorting = snapshot.SessionSorting,
                QuickActions = snapshot.QuickActions,
                ConfirmDialog = snapshot.ConfirmDialog,
                ProjectIconConfig = snapshot.ProjectIconConfig,
                CommonComments = snapshot.CommonComments,
                SessionCreationOrder = snapshot.SessionCreationOrder,
                ThemeAutoSwitch = snapshot.ThemeAutoSwitch,
                TokenMonitor = tokenMonitor,
                Magpie = magpie,
                StatusBarScroll = snapshot.StatusBarScroll
            };
    }

    /// <summary>
    /// Unlike the snapshot DTO, this type holds the secrets themselves and is the only place they
    /// are kept.
    /// </summary>
    private sealed class FrontendConfigTokenMonitorNode
    {
        public bool Enabled { get; init; }
        public string? HostHubAddress { get; init; }
        public string? HostHubSecret { get; init; }
        public string? MagpieAddress { get; init; }
        public string? MagpieApiKey { get; init; }
        public string? UsageSource { get; init; }
        public string? QuotaSource { get; init; }
        public string? QuotaProgressMode { get; init; }
    }

    /// <summary>
    /// The timestamp is kept as round-trip text and parsed only when mapped for callers.
    /// </summary>
    private sealed class FrontendConfigMagpieNode
    {
        public string? BaseUrl { get; init; }
        public string? ApiKey { get; init; }
        public string? UpdatedAtUtc { get; init; }
    }
}
