/*
 * Keeps one persisted record of system-wide settings for an Orleans grain, stored as
 * "system-config" in the "Default" storage provider. The record holds agent CLI enablement and
 * icon overrides, model catalog and runtime status snapshots, VSCode Server settings, the chat
 * profile, game driver debug settings and DLC program options. Most setters check the argument,
 * store a clone in the record, write the whole record and log. Most getters hand back a clone, or
 * a fresh default when nothing is stored, and never persist that default. Agent CLI ids are
 * checked against the preset provider's snapshot, and DLC ids go through one canonicalizer so
 * every read and write agrees on the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Runtime;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Services;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Default implementation of ISystemConfigurationGrain using Orleans persistent state
/// </summary>
internal class SystemConfigurationGrain : Grain, ISystemConfigurationGrain, IResettableGrain
{
    private readonly ILogger<SystemConfigurationGrain> _logger;
    /// <summary>
    /// Read in OnActivateAsync to warn about a retired default provider, and in
    /// ConfiguredDefaultExecutorType, which resolves and validates the effective default on each
    /// access.
    /// </summary>
    private readonly IOptions<AIProviderOptions> _aiServiceSettings;
    /// <summary>
    /// Source of the known agent CLI presets; ResolveAgentCliAsync asks it for a fresh snapshot on
    /// every call, and SetAgentCliEnabledAsync takes each preset's DefaultEnabled from it.
    /// </summary>
    private readonly IHeroAgentCliPresetProvider _heroAgentCliPresetProvider;
    /// <summary>
    /// Answers the AI language query; that value is not kept in this grain's state.
    /// </summary>
    private readonly IFrontendConfigStore _frontendConfigStore;
    /// <summary>
    /// Every setter rewrites this whole record, so a write persists any in-memory change made
    /// earlier, including dictionaries a getter created lazily.
    /// </summary>
    private readonly IPersistentState<SystemConfigurationState> _state;

    public SystemConfigurationGrain(
        ILogger<SystemConfigurationGrain> logger,
        IOptions<AIProviderOptions> aiServiceSettings,
        IHeroAgentCliPresetProvider heroAgentCliPresetProvider,
        IFrontendConfigStore frontendConfigStore,
        [PersistentState("system-config", "Default")] IPersistentState<SystemConfigurationState> state)
    {
        _logger = logger;
        _aiServiceSettings = aiServiceSettings;
        _heroAgentCliPresetProvider = heroAgentCliPresetProvider;
        _frontendConfigStore = frontendConfigStore;
        _state = state;
    }

    /// <summary>
    /// Passing DeactivateOnIdle lets the helper end this activation after clearing state, so the
    /// next call activates the grain again and reads state from storage.
    /// </summary>
    public Task ResetStateAsync()
    {
        return GrainResetHelper.ClearAndDeactivateAsync(_state, null, DeactivateOnIdle);
    }

    /// <summary>
    /// Maps the configured default provider to its effective replacement, then throws
    /// ArgumentException if the result is not in ValidExecutorTypes; it is evaluated afresh on each
    /// access.
    /// </summary>
    private AIProviderType ConfiguredDefaultExecutorType =>
        ValidateExecutorType(_aiServiceSettings.Value.DefaultProvider.ResolveEffectiveDefaultProvider());

    /// <summary>
    /// Membership set for ValidateExecutorType, holding 15 provider types; the error message there
    /// spells out the accepted names by hand, so adding a type here means editing that text too.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<AIProviderType> ValidExecutorTypes = new()
    {
        AIProviderType.ClaudeCodeCli,
        AIProviderType.CodexCli,
        AIProviderType.GitHubCopilot,
        AIProviderType.CodebuddyCli,
        AIProviderType.OpenCodeCli,
        AIProviderType.HermesCli,
        AIProviderType.QoderCli,
        AIProviderType.KiroCli,
        AIProviderType.KimiCli,
        AIProviderType.GeminiCli,
        AIProviderType.DeepAgentsCli,
        AIProviderType.PiCli,
        AIProviderType.OmpCli,
        AIProviderType.JunieCli,
        AIProviderType.DshCli
    };

    public override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        // The base activation runs first; the retired-provider check after it only logs and never
        // changes options or stored state.
        await base.OnActivateAsync(cancellationToken);
        LogRetiredDefaultProviderIfNeeded(_logger, _aiServiceSettings.Value.DefaultProvider);
        _logger.LogInformation(
            "Activated SystemConfigurationGrain with key: {GrainKey}",
            this.GetPrimaryKeyString());
    }

    public Task<string> GetEffectiveAILanguageAsync()
    {
        return _frontendConfigStore.GetEffectiveAiLanguageAsync();
    }

    public Task<IReadOnlyDictionary<string, bool>> GetAgentCliEnablementAsync()
    {
        // Creates the dictionary on a fresh record so the copy below never sees null; this
        // creation is not written to storage by itself.
        _state.State.AgentCliEnablement ??= new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        // Hands out a separate dictionary built with OrdinalIgnoreCase, so callers cannot change
        // grain state through it and lookups ignore case whatever comparer the stored dictionary
        // has.
        return Task.FromResult<IReadOnlyDictionary<string, bool>>(new Dictionary<string, bool>(
            _state.State.AgentCliEnablement,
            StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Stores only deviations from the preset's DefaultEnabled. For example, with DefaultEnabled
    /// true, setting false adds an entry mapped to false, and setting true later removes it, so
    /// that id follows the preset's default again. An unknown or blank id throws in
    /// ResolveAgentCliAsync before state is touched. The record is written even when nothing
    /// changed.
    /// </summary>
    public async Task SetAgentCliEnabledAsync(string agentCliId, bool isEnabled)
    {
        var (agentCli, normalizedId) = await ResolveAgentCliAsync(agentCliId);
        var defaultEnabled = agentCli.DefaultEnabled;

        _state.State.AgentCliEnablement ??= new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        if (isEnabled == defaultEnabled)
        {
            // Removing rather than storing the default value keeps the dictionary limited to real
            // overrides.
            _state.State.AgentCliEnablement.Remove(normalizedId);
        }
        else
        {
            _state.State.AgentCliEnablement[normalizedId] = isEnabled;
        }

        await _state.WriteStateAsync();
        _logger.LogInformation(
            "AgentCLI enablement updated: {AgentCliId} -> {IsEnabled}",
            normalizedId,
            isEnabled);
    }

    /// <summary>
    /// Each entry is cloned, so editing a returned snapshot leaves the stored overrides unchanged.
    /// </summary>
    public Task<IReadOnlyDictionary<string, AgentCliIconOverrideSnapshot>> GetAgentCliIconsAsync()
    {
        return Task.FromResult<IReadOnlyDictionary<string, AgentCliIconOverrideSnapshot>>(
            GetOrCreateAgentCliIconMap().ToDictionary(
                pair => pair.Key,
                pair => CloneAgentCliIconOverrideSnapshot(pair.Value),
                StringComparer.OrdinalIgnoreCase));
    }

    public async Task<AgentCliIconOverrideSnapshot?> SetAgentCliIconAsync(
        string agentCliId,
        AgentCliIconOverrideSnapshot snapshot)
    {
        // The snapshot and its AvatarId are checked before the id lookup, so a bad snapshot throws
        // without fetching presets.
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentException.ThrowIfNullOrWhiteSpace(snapshot.AvatarId);

        var (_, normalizedId) = await ResolveAgentCliAsync(agentCliId);
        var icons = GetOrCreateAgentCliIconMap();
        // previous stays null when the id had no override; the return value below depends on that.
        icons.TryGetValue(normalizedId, out var previous);

        // A clone is stored, so later changes to the caller's object do not leak into grain state.
        icons[normalizedId] = CloneAgentCliIconOverrideSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "AgentCLI icon updated: {AgentCliId} -> {AvatarId}",
            normalizedId,
            snapshot.AvatarId);

        // Returns a copy of the replaced override, or null when this is the first icon set for the
        // id.
        return previous is null ? null : CloneAgentCliIconOverrideSnapshot(previous);
    }

    /// <summary>
    /// When no override exists it returns null and skips the write, so calling it twice is
    /// harmless. Otherwise it returns a copy of the removed override.
    /// </summary>
    public async Task<AgentCliIconOverrideSnapshot?> ClearAgentCliIconAsync(string agentCliId)
    {
        var (_, normalizedId) = await ResolveAgentCliAsync(agentCliId);
        var icons = GetOrCreateAgentCliIconMap();
        if (!icons.Remove(normalizedId, out var removed))
        {
            return null;
        }

        await _state.WriteStateAsync();
        _logger.LogInformation("AgentCLI icon reset to default: {AgentCliId}", normalizedId);
        return CloneAgentCliIconOverrideSnapshot(removed);
    }

    /// <summary>
    /// Trims the id and matches it case-insensitively against the current preset snapshot. It
    /// returns the trimmed caller text, not the preset's Id, so the stored key keeps the caller's
    /// casing: " Foo " matched against a preset "foo" yields key "Foo". A blank or unknown id
    /// throws ArgumentException.
    /// </summary>
    private async Task<(HeroAgentCliSettingConfiguration AgentCli, string NormalizedId)> ResolveAgentCliAsync(string agentCliId)
    {
        if (string.IsNullOrWhiteSpace(agentCliId))
        {
            throw new ArgumentException("AgentCLI id is required.", nameof(agentCliId));
        }

        var normalizedId = agentCliId.Trim();
        var snapshot = await _heroAgentCliPresetProvider.GetSnapshotAsync();
        var agentCli = snapshot.Items.FirstOrDefault(item =>
            string.Equals(item.Id, normalizedId, StringComparison.OrdinalIgnoreCase));

        if (agentCli is null)
        {
            throw new ArgumentException($"Unknown AgentCLI id '{normalizedId}'.", nameof(agentCliId));
        }

        return (agentCli, normalizedId);
    }

    /// <summary>
    /// Returns the live stored dictionary, creating it on first use; callers change it directly and
    /// must write state themselves.
    /// </summary>
    private Dictionary<string, AgentCliIconOverrideSnapshot> GetOrCreateAgentCliIconMap()
    {
        _state.State.AgentCliIcons ??= new Dictionary<string, AgentCliIconOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);
        return _state.State.AgentCliIcons;
    }

    /// <summary>
    /// Copies each field into a new instance so stored and returned objects are never shared.
    /// </summary>
    private static AgentCliIconOverrideSnapshot CloneAgentCliIconOverrideSnapshot(AgentCliIconOverrideSnapshot snapshot)
    {
        return new AgentCliIconOverrideSnapshot
        {
            AvatarId = snapshot.AvatarId,
            FileName = snapshot.FileName,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }

    /// <summary>
    /// Deep copies the catalog: the item list, each item's family list, parameter dictionary and
    /// constraint list. Items, CompatiblePrimaryFamilies, DefaultParameters and FieldConstraints
    /// are read without null checks, so they must be non-null. Copying DefaultParameters with
    /// OrdinalIgnoreCase throws if the source holds two keys that differ only in case.
    /// </summary>
    private static ModelCatalogSystemSnapshot CloneModelCatalogSnapshot(ModelCatalogSystemSnapshot snapshot)
    {
        return new ModelCatalogSystemSnapshot
        {
            Source = snapshot.Source,
            Version = snapshot.Version,
            PublishedAt = snapshot.PublishedAt,
            LoadedAt = snapshot.LoadedAt,
            IsStale = snapshot.IsStale,
            LastError = snapshot.LastError,
            Items = snapshot.Items.Select(item => new ModelCatalogSystemItemSnapshot
            {
                Id = item.Id,
                Name = item.Name,
                Family = item.Family,
                AgentCliId = item.AgentCliId,
                Summary = item.Summary,
                Icon = item.Icon,
                SourceLabel = item.SourceLabel,
                SortOrder = item.SortOrder,
                PreferenceGroup = item.PreferenceGroup,
                CompatiblePrimaryFamilies = item.CompatiblePrimaryFamilies.ToList(),
                DefaultParameters = new Dictionary<string, string>(item.DefaultParameters, StringComparer.OrdinalIgnoreCase),
                FieldConstraints = item.FieldConstraints.Select(constraint => new ModelFieldConstraintState
                {
                    Key = constraint.Key,
                    IsRequired = constraint.IsRequired,
                    IsReadOnly = constraint.IsReadOnly,
                    Description = constraint.Description
                }).ToList()
            }).ToList()
        };
    }

    /// <summary>
    /// Entries is read without a null check and copied into a new list of new entry objects; the
    /// other fields are copied as they stand.
    /// </summary>
    private static OpenCodeModelCatalogSnapshot CloneOpenCodeModelCatalogSnapshot(OpenCodeModelCatalogSnapshot snapshot)
    {
        return new OpenCodeModelCatalogSnapshot
        {
            Entries = snapshot.Entries.Select(entry => new OpenCodeModelCatalogEntrySnapshot
            {
                ProviderId = entry.ProviderId,
                ModelId = entry.ModelId,
                QualifiedModelId = entry.QualifiedModelId
            }).ToList(),
            LastAttemptedAt = snapshot.LastAttemptedAt,
            LastSuccessfulRefreshAt = snapshot.LastSuccessfulRefreshAt,
            IsStale = snapshot.IsStale,
            Source = snapshot.Source,
            LastError = snapshot.LastError,
            RefreshDurationMs = snapshot.RefreshDurationMs
        };
    }

    /// <summary>
    /// Stands in for a missing stored status, so readers see Skipped rather than null.
    /// </summary>
    private static OpenCodeRuntimeStatusSnapshot CreateDefaultOpenCodeRuntimeStatusSnapshot()
    {
        return new OpenCodeRuntimeStatusSnapshot
        {
            Status = OpenCodeRuntimeStatusKind.Skipped
        };
    }

    private static OpenCodeRuntimeStatusSnapshot CloneOpenCodeRuntimeStatusSnapshot(OpenCodeRuntimeStatusSnapshot snapshot)
    {
        return new OpenCodeRuntimeStatusSnapshot
        {
            Status = snapshot.Status,
            LastAttemptedAt = snapshot.LastAttemptedAt,
            LastSucceededAt = snapshot.LastSucceededAt,
            BaseUri = snapshot.BaseUri,
            ExecutionProfile = snapshot.ExecutionProfile,
            OwnsRuntime = snapshot.OwnsRuntime,
            WorkingDirectory = snapshot.WorkingDirectory,
            LastError = snapshot.LastError,
            LifecycleStage = snapshot.LifecycleStage
        };
    }

    /// <summary>
    /// Copies every field, the secret included; the setter's log line below names only host, port,
    /// enablement and language.
    /// </summary>
    private static VsCodeServerSettingsSnapshot CloneVsCodeServerSettingsSnapshot(VsCodeServerSettingsSnapshot snapshot)
    {
        return new VsCodeServerSettingsSnapshot
        {
            CodeServerHost = snapshot.CodeServerHost,
            CodeServerPort = snapshot.CodeServerPort,
            CodeServerAuthMode = snapshot.CodeServerAuthMode,
            CodeServerSecret = snapshot.CodeServerSecret,
            CodeServerHasSecret = snapshot.CodeServerHasSecret,
            CodeServerSecretSource = snapshot.CodeServerSecretSource,
            CodeServerSource = snapshot.CodeServerSource,
            CodeServerSourceLocked = snapshot.CodeServerSourceLocked,
            Enabled = snapshot.Enabled,
            Language = snapshot.Language,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }

    /// <summary>
    /// Used when no runtime status was ever stored, so readers get Missing with a readable message
    /// instead of null.
    /// </summary>
    private static VsCodeServerRuntimeSnapshot CreateDefaultVsCodeServerRuntimeSnapshot()
    {
        return new VsCodeServerRuntimeSnapshot
        {
            Status = VsCodeServerRuntimeStatusKind.Missing,
            StatusMessage = "VSCode Server is not configured yet."
        };
    }

    private static VsCodeServerRuntimeSnapshot CloneVsCodeServerRuntimeSnapshot(VsCodeServerRuntimeSnapshot snapshot)
    {
        return new VsCodeServerRuntimeSnapshot
        {
            Status = snapshot.Status,
            ActiveCapabilities = snapshot.ActiveCapabilities?.ToArray() ?? Array.Empty<string>(),
            Host = snapshot.Host,
            ConfiguredPort = snapshot.ConfiguredPort,
            EffectivePort = snapshot.EffectivePort,
            BaseUrl = snapshot.BaseUrl,
            AuthMode = snapshot.AuthMode,
            Source = snapshot.Source,
            SourceLocked = snapshot.SourceLocked,
            HasSecret = snapshot.HasSecret,
            SecretSource = snapshot.SecretSource,
            LastAttemptedAtUtc = snapshot.LastAttemptedAtUtc,
            LastError = snapshot.LastError,
            StatusMessage = snapshot.StatusMessage
        };
    }

    private static ChatProfileState CloneChatProfileSnapshot(ChatProfileState snapshot)
    {
        return new ChatProfileState
        {
            Nickname = snapshot.Nickname,
            AvatarOwnerId = snapshot.AvatarOwnerId,
            AvatarImageId = snapshot.AvatarImageId,
            UpdatedAt = snapshot.UpdatedAt
        };
    }

    public async Task SetModelCatalogAsync(ModelCatalogSystemSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Logging reads from the stored clone after the write, so it shows exactly what was
        // persisted.
        _state.State.ModelCatalog = CloneModelCatalogSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "Model catalog snapshot updated: Source={Source}, Version={Version}, IsStale={IsStale}, LoadedAt={LoadedAt}, Count={Count}",
            _state.State.ModelCatalog.Source,
            _state.State.ModelCatalog.Version,
            _state.State.ModelCatalog.IsStale,
            _state.State.ModelCatalog.LoadedAt,
            _state.State.ModelCatalog.Items.Count);
    }

    public Task<ModelCatalogSystemSnapshot> GetModelCatalogAsync()
    {
        // With nothing stored this returns a clone of an empty snapshot; that default is not
        // written back.
        return Task.FromResult(CloneModelCatalogSnapshot(_state.State.ModelCatalog ?? new ModelCatalogSystemSnapshot()));
    }

    public async Task SetOpenCodeModelCatalogAsync(OpenCodeModelCatalogSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.OpenCodeModelCatalog = CloneOpenCodeModelCatalogSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "OpenCode model catalog snapshot updated: Count={Count}, IsStale={IsStale}, LastSuccessfulRefreshAt={LastSuccessfulRefreshAt}, LastAttemptedAt={LastAttemptedAt}",
            _state.State.OpenCodeModelCatalog.Entries.Count,
            _state.State.OpenCodeModelCatalog.IsStale,
            _state.State.OpenCodeModelCatalog.LastSuccessfulRefreshAt,
            _state.State.OpenCodeModelCatalog.LastAttemptedAt);
    }

    public Task<OpenCodeModelCatalogSnapshot> GetOpenCodeModelCatalogAsync()
    {
        return Task.FromResult(CloneOpenCodeModelCatalogSnapshot(_state.State.OpenCodeModelCatalog ?? new OpenCodeModelCatalogSnapshot()));
    }

    public async Task SetOpenCodeRuntimeStatusAsync(OpenCodeRuntimeStatusSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.OpenCodeRuntimeStatus = CloneOpenCodeRuntimeStatusSnapshot(snapshot);
        await _state.WriteStateAsync();

        // Logged at Trace, unlike the other setters; null text fields print as "(none)".
        _logger.LogTrace(
            "OpenCode runtime status updated: Status={Status}, LifecycleStage={LifecycleStage}, LastAttemptedAt={LastAttemptedAt}, LastSucceededAt={LastSucceededAt}, BaseUri={BaseUri}, ExecutionProfile={ExecutionProfile}, OwnsRuntime={OwnsRuntime}",
            _state.State.OpenCodeRuntimeStatus.Status,
            _state.State.OpenCodeRuntimeStatus.LifecycleStage ?? "(none)",
            _state.State.OpenCodeRuntimeStatus.LastAttemptedAt,
            _state.State.OpenCodeRuntimeStatus.LastSucceededAt,
            _state.State.OpenCodeRuntimeStatus.BaseUri ?? "(none)",
            _state.State.OpenCodeRuntimeStatus.ExecutionProfile ?? "(none)",
            _state.State.OpenCodeRuntimeStatus.OwnsRuntime);
    }

    public Task<OpenCodeRuntimeStatusSnapshot> GetOpenCodeRuntimeStatusAsync()
    {
        return Task.FromResult(CloneOpenCodeRuntimeStatusSnapshot(_state.State.OpenCodeRuntimeStatus ?? CreateDefaultOpenCodeRuntimeStatusSnapshot()));
    }

    /// <summary>
    /// With nothing stored the OmniRoute runtime reads as disabled and the catalog as empty; neither
    /// default is persisted.
    /// </summary>
    public Task<OmniRouteRuntimeStatusSnapshot> GetOmniRouteRuntimeStatusAsync()
    {
        // Unlike most getters, this and GetOmniRouteModelCatalogAsync hand back the stored object
        // itself rather than a clone.
        return Task.FromResult(_state.State.OmniRouteRuntimeStatus ?? new OmniRouteRuntimeStatusSnapshot());
    }

    public async Task SetOmniRouteRuntimeStatusAsync(OmniRouteRuntimeStatusSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // The caller's object is stored without cloning, so the grain and the caller share that
        // instance.
        _state.State.OmniRouteRuntimeStatus = snapshot;
        await _state.WriteStateAsync();
    }

    public Task<OmniRouteModelCatalogSnapshot> GetOmniRouteModelCatalogAsync()
    {
        return Task.FromResult(_state.State.OmniRouteModelCatalog ?? new OmniRouteModelCatalogSnapshot());
    }

    public async Task SetOmniRouteModelCatalogAsync(OmniRouteModelCatalogSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        _state.State.OmniRouteModelCatalog = snapshot;
        await _state.WriteStateAsync();
    }

    public async Task SetVsCodeServerSettingsAsync(VsCodeServerSettingsSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.VsCodeServerSettings = CloneVsCodeServerSettingsSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "VSCode Server settings updated: Enabled={Enabled}, Language={Language}, CodeServer={CodeServerHost}:{CodeServerPort}",
            _state.State.VsCodeServerSettings.Enabled?.ToString() ?? "(default)",
            _state.State.VsCodeServerSettings.Language ?? "(default)",
            _state.State.VsCodeServerSettings.CodeServerHost ?? "(default)",
            _state.State.VsCodeServerSettings.CodeServerPort?.ToString() ?? "(default)");
    }

    public Task<VsCodeServerSettingsSnapshot> GetVsCodeServerSettingsAsync()
    {
        return Task.FromResult(CloneVsCodeServerSettingsSnapshot(_state.State.VsCodeServerSettings ?? new VsCodeServerSettingsSnapshot()));
    }

    public async Task SetVsCodeServerRuntimeStatusAsync(VsCodeServerRuntimeSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.VsCodeServerRuntimeStatus = CloneVsCodeServerRuntimeSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "VSCode Server runtime updated: Status={Status}, BaseUrl={BaseUrl}, EffectivePort={EffectivePort}, LastError={LastError}",
            _state.State.VsCodeServerRuntimeStatus.Status,
            _state.State.VsCodeServerRuntimeStatus.BaseUrl ?? "(none)",
            _state.State.VsCodeServerRuntimeStatus.EffectivePort,
            _state.State.VsCodeServerRuntimeStatus.LastError ?? "(none)");
    }

    public Task<VsCodeServerRuntimeSnapshot> GetVsCodeServerRuntimeStatusAsync()
    {
        return Task.FromResult(CloneVsCodeServerRuntimeSnapshot(_state.State.VsCodeServerRuntimeStatus ?? CreateDefaultVsCodeServerRuntimeSnapshot()));
    }

    public async Task SetChatProfileAsync(ChatProfileState snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.ChatProfile = CloneChatProfileSnapshot(snapshot);
        await _state.WriteStateAsync();

        _logger.LogInformation(
            "Chat profile updated: NicknameSet={HasNickname}, AvatarSet={HasAvatar}, UpdatedAt={UpdatedAt}",
            !string.IsNullOrWhiteSpace(_state.State.ChatProfile.Nickname),
            !string.IsNullOrWhiteSpace(_state.State.ChatProfile.AvatarImageId),
            _state.State.ChatProfile.UpdatedAt);
    }

    public Task<ChatProfileState> GetChatProfileAsync()
    {
        return Task.FromResult(CloneChatProfileSnapshot(_state.State.ChatProfile ?? new ChatProfileState()));
    }

    public async Task SetQuavazoGameDriverDebugSettingsAsync(QuavazoGameDriverDebugSettingsSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        _state.State.QuavazoGameDriverDebugSettings = CloneQuavazoGameDriverDebugSettingsSnapshot(snapshot);
        await _state.WriteStateAsync();

        // Logs from the argument rather than the stored clone; the two hold the same values.
        _logger.LogInformation(
            "Quavazo game driver debug settings updated: ProbeIntervalSecondsOverride={ProbeIntervalSecondsOverride}, UpdatedAt={UpdatedAt}",
            snapshot.ProbeIntervalSecondsOverride,
            snapshot.UpdatedAtUtc);
    }

    public Task<QuavazoGameDriverDebugSettingsSnapshot> GetQuavazoGameDriverDebugSettingsAsync()
    {
        return Task.FromResult(CloneQuavazoGameDriverDebugSettingsSnapshot(
            _state.State.QuavazoGameDriverDebugSettings ?? new QuavazoGameDriverDebugSettingsSnapshot()));
    }

    private static QuavazoGameDriverDebugSettingsSnapshot CloneQuavazoGameDriverDebugSettingsSnapshot(
        QuavazoGameDriverDebugSettingsSnapshot snapshot)
    {
        return new QuavazoGameDriverDebugSettingsSnapshot
        {
            ProbeIntervalSecondsOverride = snapshot.ProbeIntervalSecondsOverride,
            UpdatedAtUtc = snapshot.UpdatedAtUtc
        };
    }

    /// <summary>
    /// Returns the merged view from BuildDlcProgramOptionMap, cloned per entry with its key as the
    /// fallback id.
    /// </summary>
    public Task<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>> GetDlcProgramOptionsAsync()
    {
        return Task.FromResult<IReadOnlyDictionary<string, DlcProgramOptionSnapshot>>(
            BuildDlcProgramOptionMap().ToDictionary(
                pair => pair.Key,
                pair => CloneDlcProgramOptionSnapshot(pair.Value, pair.Key),
                StringComparer.OrdinalIgnoreCase));
    }

    public Task<DlcProgramOptionSnapshot> GetDlcProgramOptionAsync(string dlcId)
    {
        var normalizedDlcId = NormalizeDlcId(dlcId);
        // An id with no stored option yields a fresh snapshot carrying only the normalized id; it
        // is not persisted.
        return Task.FromResult(
            CloneDlcProgramOptionSnapshot(
                BuildDlcProgramOptionMap().TryGetValue(normalizedDlcId, out var snapshot)
                    ? snapshot
                    : new DlcProgramOptionSnapshot { DlcId = normalizedDlcId },
                normalizedDlcId));
    }

    /// <summary>
    /// Keeps two dictionaries in step. A snapshot counts as explicit if it is disabled, has a
    /// timestamp or has a non-blank source. A non-explicit one removes the id from both, reverting
    /// it to default. An explicit one is stored as a program option, and it is mirrored into
    /// DlcDisableOverrides only while disabled. Example: IsDisabled false with Source "ui" is kept
    /// as an option, and its disable override is removed.
    /// </summary>
    public async Task SetDlcProgramOptionAsync(DlcProgramOptionSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var normalizedDlcId = NormalizeDlcId(snapshot.DlcId);
        _state.State.DlcProgramOptions ??= new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        _state.State.DlcDisableOverrides ??= new Dictionary<string, DlcDisableOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);

        // The explicit check runs on the clone, where a whitespace-only Source has already become
        // null and so does not count.
        var normalized = CloneDlcProgramOptionSnapshot(snapshot, normalizedDlcId);
        if (!IsExplicitProgramOptionSnapshot(normalized))
        {
            _state.State.DlcProgramOptions.Remove(normalizedDlcId);
            _state.State.DlcDisableOverrides.Remove(normalizedDlcId);
        }
        else
        {
            _state.State.DlcProgramOptions[normalizedDlcId] = normalized;
            if (normalized.IsDisabled)
            {
                _state.State.DlcDisableOverrides[normalizedDlcId] = ToDlcDisableOverrideSnapshot(normalized, normalizedDlcId);
            }
            else
            {
                _state.State.DlcDisableOverrides.Remove(normalizedDlcId);
            }
        }

        await _state.WriteStateAsync();

        _logger.LogInformation(
            "DLC program option updated: DlcId={DlcId}, IsDisabled={IsDisabled}, Source={Source}",
            normalizedDlcId,
            normalized.IsDisabled,
            normalized.Source ?? "(none)");
    }

    /// <summary>
    /// A missing entry yields a fresh not-disabled snapshot with the normalized id, and nothing is
    /// persisted.
    /// </summary>
    public async Task<DlcDisableOverrideSnapshot> GetDlcDisableOverrideAsync(string dlcId)
    {
        var normalizedDlcId = NormalizeDlcId(dlcId);
        _state.State.DlcDisableOverrides ??= new Dictionary<string, DlcDisableOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);

        return _state.State.DlcDisableOverrides.TryGetValue(normalizedDlcId, out var snapshot)
            ? CloneDlcDisableOverrideSnapshot(snapshot, normalizedDlcId)
            : new DlcDisableOverrideSnapshot { DlcId = normalizedDlcId };
    }

    /// <summary>
    /// A disabled snapshot goes through SetDlcProgramOptionAsync so both dictionaries are updated.
    /// A not-disabled one clears both entries whatever its Source or timestamp, whereas
    /// SetDlcProgramOptionAsync would keep an enabled option that has a source or timestamp.
    /// </summary>
    public async Task SetDlcDisableOverrideAsync(DlcDisableOverrideSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        if (snapshot.IsDisabled)
        {
            await SetDlcProgramOptionAsync(ToDlcProgramOptionSnapshot(snapshot));
            return;
        }

        var normalizedDlcId = NormalizeDlcId(snapshot.DlcId);
        _state.State.DlcProgramOptions ??= new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        _state.State.DlcDisableOverrides ??= new Dictionary<string, DlcDisableOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);
        _state.State.DlcProgramOptions.Remove(normalizedDlcId);
        _state.State.DlcDisableOverrides.Remove(normalizedDlcId);

        await _state.WriteStateAsync();

        _logger.LogInformation("DLC disable override cleared: DlcId={DlcId}", normalizedDlcId);
    }

    /// <summary>
    /// Decides whether a snapshot carries anything beyond the default state; all-default snapshots
    /// are removed rather than stored.
    /// </summary>
    private static bool IsExplicitProgramOptionSnapshot(DlcProgramOptionSnapshot snapshot)
    {
        return snapshot.IsDisabled ||
               snapshot.UpdatedAtUtc.HasValue ||
               !string.IsNullOrWhiteSpace(snapshot.Source);
    }

    /// <summary>
    /// Builds a fresh map from both stored dictionaries. Disable overrides go in first and program
    /// options are written after them, so a program option wins for the same id. For example, a
    /// disabled override for "a" plus an enabled option for "a" reads as enabled. Each key is
    /// normalized again, with the entry's DlcId passed as fallback.
    /// </summary>
    private Dictionary<string, DlcProgramOptionSnapshot> BuildDlcProgramOptionMap()
    {
        _state.State.DlcProgramOptions ??= new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        _state.State.DlcDisableOverrides ??= new Dictionary<string, DlcDisableOverrideSnapshot>(StringComparer.OrdinalIgnoreCase);

        var map = new Dictionary<string, DlcProgramOptionSnapshot>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in _state.State.DlcDisableOverrides)
        {
            var dlcId = NormalizeDlcId(pair.Key, pair.Value.DlcId);
            map[dlcId] = ToDlcProgramOptionSnapshot(pair.Value, dlcId);
        }

        foreach (var pair in _state.State.DlcProgramOptions)
        {
            var dlcId = NormalizeDlcId(pair.Key, pair.Value.DlcId);
            map[dlcId] = CloneDlcProgramOptionSnapshot(pair.Value, dlcId);
        }

        return map;
    }

    /// <summary>
    /// This and the three converters below share one shape: the id goes through the canonicalizer
    /// with the fallback, the flag and timestamp are copied, and Source is trimmed, with a blank
    /// value becoming null.
    /// </summary>
    private static DlcDisableOverrideSnapshot CloneDlcDisableOverrideSnapshot(
        DlcDisableOverrideSnapshot snapshot,
        string? fallbackDlcId = null)
    {
        return new DlcDisableOverrideSnapshot
        {
            DlcId = NormalizeDlcId(snapshot.DlcId, fallbackDlcId),
            IsDisabled = snapshot.IsDisabled,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = string.IsNullOrWhiteSpace(snapshot.Source) ? null : snapshot.Source.Trim()
        };
    }

    private static DlcProgramOptionSnapshot CloneDlcProgramOptionSnapshot(
        DlcProgramOptionSnapshot snapshot,
        string? fallbackDlcId = null)
    {
        return new DlcProgramOptionSnapshot
        {
            DlcId = NormalizeDlcId(snapshot.DlcId, fallbackDlcId),
            IsDisabled = snapshot.IsDisabled,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = string.IsNullOrWhiteSpace(snapshot.Source) ? null : snapshot.Source.Trim()
        };
    }

    private static DlcProgramOptionSnapshot ToDlcProgramOptionSnapshot(
        DlcDisableOverrideSnapshot snapshot,
        string? fallbackDlcId = null)
    {
        return new DlcProgramOptionSnapshot
        {
            DlcId = NormalizeDlcId(snapshot.DlcId, fallbackDlcId),
            IsDisabled = snapshot.IsDisabled,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = string.IsNullOrWhiteSpace(snapshot.Source) ? null : snapshot.Source.Trim()
        };
    }

    private static DlcDisableOverrideSnapshot ToDlcDisableOverrideSnapshot(
        DlcProgramOptionSnapshot snapshot,
        string? fallbackDlcId = null)
    {
        return new DlcDisableOverrideSnapshot
        {
            DlcId = NormalizeDlcId(snapshot.DlcId, fallbackDlcId),
            IsDisabled = snapshot.IsDisabled,
            UpdatedAtUtc = snapshot.UpdatedAtUtc,
            Source = string.IsNullOrWhiteSpace(snapshot.Source) ? null : snapshot.Source.Trim()
        };
    }

    /// <summary>
    /// Every DLC read, write and merge goes through this one call, so keys compare the same way on
    /// all paths.
    /// </summary>
    private static string NormalizeDlcId(string? value, string? fallback = null)
    {
        return global::CalsaBex.Dlc.DlcIdCanonicalizer.NormalizeCanonical(value, fallback);
    }

    /// <summary>
    /// Logs (without mutating stored config) when the configured default provider is a retired
    /// compatibility-only Provider. The configured value stays as-is.
    /// </summary>
    internal static void LogRetiredDefaultProviderIfNeeded(ILogger logger, AIProviderType configuredDefault)
    {
        if (!configuredDefault.IsCompatibilityOnlyProviderType())
        {
            return;
        }

        // The warning names both the configured provider and the one actually used for new work.
        logger.LogWarning(
            "Configured default provider {ConfiguredProvider} is no longer supported. " +
            "The effective default for new work is {EffectiveProvider}; the stored setting is unchanged.",
            configuredDefault,
            configuredDefault.ResolveEffectiveDefaultProvider());
    }

    /// <summary>
    /// Validates that the executor type is one of the supported values.
    /// </summary>
    private static AIProviderType ValidateExecutorType(AIProviderType executorType)
    {
        // The names in the error text are typed by hand and are separate from ValidExecutorTypes.
        if (!ValidExecutorTypes.Contains(executorType))
        {
            throw new ArgumentException(
                $"Unsupported executor type: {executorType}. " +
                "Supported values: ClaudeCodeCli, CodexCli, GitHubCopilot, CodebuddyCli, OpenCodeCli, HermesCli, QoderCli, kiro-cli, KimiCli, GeminiCli, DeepAgentsCli, PiCli, OmpCli, JunieCli, DshCli");
        }

        return executorType;
    }
}
