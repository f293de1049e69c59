/*
 * Decides which hero avatar plugins are offered by passing every source once, in order, through a
 * set of checks. Load reads the user's overrides once and joins the three providers' lists. For
 * each source it collects the validator's diagnostics, adds user-off and DLC-unavailable
 * diagnostics, and checks the plugin id and style keys against those claimed by earlier active
 * sources. A source with no diagnostics claims its id and keys and becomes active; any other
 * source is logged and copied into a HeroAvatarDisabledPluginSource. Because only active sources
 * claim ids and keys, the order of sources decides who wins a conflict.
 */
using CalsaBex.Dlc;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application;

/// <summary>
/// One load of every hero avatar plugin source: the plugins that may be offered and the ones that
/// are kept back with the reasons.
/// </summary>
public sealed class HeroAvatarPluginLoadResult
{
    /// <summary>
    /// Sources that gathered no diagnostic, in provider order: bundled, then filesystem, then DLC.
    /// </summary>
    public required IReadOnlyList<HeroAvatarPluginSource> ActivePlugins { get; init; }

    /// <summary>
    /// Every other source, each carrying at least one diagnostic that explains why it is held back.
    /// </summary>
    public required IReadOnlyList<HeroAvatarDisabledPluginSource> DisabledPlugins { get; init; }
}

/// <summary>
/// A plugin source that is not offered: switched off by the user, from an unavailable DLC, with a
/// broken manifest or in conflict with an earlier plugin.
/// </summary>
public sealed class HeroAvatarDisabledPluginSource
{
    public required string CatalogKey { get; init; }

    public required string PluginId { get; init; }

    public required string DisplayName { get; init; }

    public required string Version { get; init; }

    public required string Description { get; init; }

    public required string SourceKind { get; init; }

    public required bool IsBundled { get; init; }

    /// <summary>
    /// Copied from the source; the bundled and DLC providers set it false and the filesystem
    /// provider sets it true.
    /// </summary>
    public required bool CanToggle { get; init; }

    /// <summary>
    /// "enabled" unless the user switched the plugin off.
    /// </summary>
    public required string EnablementState { get; init; }

    public string? PluginRootPath { get; init; }

    public string? DlcId { get; init; }

    public string? DlcDisplayName { get; init; }

    public string? DlcVersion { get; init; }

    public string? DlcLifecycleState { get; init; }

    /// <summary>
    /// The manifest's style packs are listed here even though none of them is offered.
    /// </summary>
    public required IReadOnlyList<HeroAvatarStylePackManifest> StylePacks { get; init; }

    /// <summary>
    /// Holds the validator's findings followed by any diagnostics the loader added, in the order
    /// they were found.
    /// </summary>
    public required IReadOnlyList<HeroAvatarPluginDiagnostic> Diagnostics { get; init; }
}

/// <summary>
/// Gathers the bundled, filesystem and DLC plugins in that order, validates each manifest and
/// applies the user's on/off overrides. A plugin whose DLC is not enabled is unavailable; a plugin
/// id or style key that an earlier plugin already uses is a conflict. Only plugins without any
/// diagnostic are active.
/// </summary>
public sealed class HeroAvatarPluginLoader
{
    private readonly BundledHeroAvatarPluginProvider _bundledProvider;
    private readonly FilesystemHeroAvatarPluginProvider _filesystemProvider;
    private readonly DlcHeroAvatarPluginProvider _dlcProvider;
    private readonly HeroAvatarPluginManifestValidator _validator;
    private readonly HeroAvatarPluginStateStore _stateStore;
    private readonly ILogger<HeroAvatarPluginLoader> _logger;

    public HeroAvatarPluginLoader(
        BundledHeroAvatarPluginProvider bundledProvider,
        FilesystemHeroAvatarPluginProvider filesystemProvider,
        DlcHeroAvatarPluginProvider dlcProvider,
        HeroAvatarPluginManifestValidator validator,
        HeroAvatarPluginStateStore stateStore,
        ILogger<HeroAvatarPluginLoader> logger)
    {
        _bundledProvider = bundledProvider;
        _filesystemProvider = filesystemProvider;
        _dlcProvider = dlcProvider;
        _validator = validator;
        _stateStore = stateStore;
        _logger = logger;
    }

    public HeroAvatarPluginLoadResult Load()
    {
        // Overrides are keyed by catalog key; a source with no stored entry stays on.
        var overrides = _stateStore.ReadOverrides();
        // The concatenation order matters: when an id or style key collides, the later source is
        // the one held back.
        var sources = _bundledProvider.GetBundledPlugins()
            .Concat(_filesystemProvider.GetFilesystemPlugins())
            .Concat(_dlcProvider.GetDlcPlugins())
            .ToList();
        var active = new List<HeroAvatarPluginSource>();
        var disabled = new List<HeroAvatarDisabledPluginSource>();
        // Ids and style keys are compared case-insensitively, so "Knight" and "knight" collide.
        var pluginIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var styleKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var source in sources)
        {
            var diagnostics = _validator.Validate(source).ToList();
            // An override counts only for toggleable sources, so a stored "off" for a bundled or
            // DLC source has no effect.
            var userDisabled = source.CanToggle
                && overrides.TryGetValue(source.CatalogKey, out var enabled)
                && !enabled;
            if (userDisabled)
            {
                diagnostics.Add(new HeroAvatarPluginDiagnostic { Code = "disabled-user", Message = "The plugin was switched off." });
            }

            // A DLC source whose lifecycle state text differs from the Enabled enum name, ignoring
            // case, is held back. The message gives the state and, if a failure reason exists,
            // appends ": " and that reason.
            if (string.Equals(source.SourceKind, "dlc", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(source.DlcLifecycleState, nameof(DlcLifecycleState.Enabled), StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.Add(new HeroAvatarPluginDiagnostic
                {
                    Code = "disabled-source-unavailable",
                    Message = $"DLC '{source.DlcId}' is {source.DlcLifecycleState}{(string.IsNullOrWhiteSpace(source.DlcFailureReason) ? "" : ": " + source.DlcFailureReason)}."
                });
            }

            var pluginId = source.Manifest.PluginId.Trim();
            // Conflict checks run only on a source that has no other diagnostic, so a broken or
            // switched-off source never reports a conflict.
            if (diagnostics.Count == 0 && pluginIds.Contains(pluginId))
            {
                diagnostics.Add(new HeroAvatarPluginDiagnostic { Code = "plugin-id-conflict", Message = $"Plugin id '{pluginId}' is already provided by another plugin." });
            }

            // Style keys are trimmed before comparing, and only the first colliding pack is named
            // in the message.
            var conflictingStyle = source.Manifest.StylePacks.FirstOrDefault(stylePack => styleKeys.Contains(stylePack.StyleKey.Trim()));
            if (diagnostics.Count == 0 && conflictingStyle is not null)
            {
                diagnostics.Add(new HeroAvatarPluginDiagnostic { Code = "style-key-conflict", Message = $"Style key '{conflictingStyle.StyleKey}' is already provided by another plugin." });
            }

            // The id and the trimmed style keys are claimed only here, so a rejected source never
            // blocks a later one.
            if (diagnostics.Count == 0)
            {
                pluginIds.Add(pluginId);
                styleKeys.UnionWith(source.Manifest.StylePacks.Select(stylePack => stylePack.StyleKey.Trim()));
                active.Add(source);
                continue;
            }

            _logger.LogWarning(
                "Hero avatar plugin {CatalogKey} is disabled: {Diagnostics}",
                source.CatalogKey,
                string.Join(" | ", diagnostics.Select(diagnostic => $"{diagnostic.Code}: {diagnostic.Message}")));
            // A blank manifest id or display name falls back to the folder-name hint, so the entry
            // can still be shown.
            disabled.Add(new HeroAvatarDisabledPluginSource
            {
                CatalogKey = source.CatalogKey,
                PluginId = string.IsNullOrWhiteSpace(pluginId) ? source.PluginIdHint : pluginId,
                DisplayName = string.IsNullOrWhiteSpace(source.Manifest.DisplayName) ? source.PluginIdHint : source.Manifest.DisplayName,
                Version = source.Manifest.Version,
                Description = source.Manifest.Description,
                SourceKind = source.SourceKind,
                IsBundled = source.IsBundled,
                CanToggle = source.CanToggle,
                EnablementState = userDisabled ? "disabled" : "enabled",
                PluginRootPath = source.PluginRootPath,
                DlcId = source.DlcId,
                DlcDisplayName = source.DlcDisplayName,
                DlcVersion = source.DlcVersion,
                DlcLifecycleState = source.DlcLifecycleState,
                StylePacks = source.Manifest.StylePacks,
                Diagnostics = diagnostics
            });
        }

        // Both lists keep the order in which sources were processed.
        return new HeroAvatarPluginLoadResult { ActivePlugins = active, DisabledPlugins = disabled };
    }
}
