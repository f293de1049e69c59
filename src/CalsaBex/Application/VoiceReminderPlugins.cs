/*
 * Finds voice reminder plugins in two folder trees, a bundled one and a user one, reads each
 * subfolder's manifest.json, and decides which plugins are offered. The folder reader turns every
 * readable manifest into a source. The loader takes bundled sources first and filesystem sources
 * second, runs the validator on each, and then checks plugin ids for clashes. A plugin with any
 * diagnostic goes into the disabled list with a status and its diagnostics; the rest go into the
 * active list. Nothing is cached, so each Load call reads the disk again.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Semver;

namespace CalsaBex.Application;

/// <summary>
/// A voice reminder plugin manifest as read from the plugin's <c>manifest.json</c>. Missing
/// strings read as empty so the validator's blank checks stand in for null checks.
/// </summary>
public sealed class VoiceReminderPluginManifest
{
    /// <summary>
    /// Trimmed and compared case-insensitively when the loader checks for id clashes; a blank id is
    /// a manifest error, and the folder name is shown in its place.
    /// </summary>
    public string PluginId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Must parse as a semantic version after trimming, in any style SemVersionStyles.Any accepts;
    /// "1.2.0" passes and "latest" does not.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// The oldest web client and API that can play the plugin; blank means any.
    /// </summary>
    public string MinWebVersion { get; set; } = string.Empty;

    public string MinApiVersion { get; set; } = string.Empty;

    /// <summary>
    /// An empty list is a manifest error; each voice is checked for an id, a selection key and an
    /// asset file.
    /// </summary>
    public List<VoiceReminderManifestVoice> Voices { get; set; } = [];
}

/// <summary>
/// A plugin that was found but is not offered, with its status and the reasons.
/// </summary>
public sealed class VoiceReminderPluginFailure
{
    /// <summary>
    /// The trimmed manifest id, or the folder name when the manifest id is blank; DisplayName falls
    /// back the same way.
    /// </summary>
    public required string PluginId { get; init; }

    public required string DisplayName { get; init; }

    public required string Version { get; init; }

    public required string Description { get; init; }

    /// <summary>
    /// "bundled" or "filesystem" for sources made by the folder reader.
    /// </summary>
    public required string SourceKind { get; init; }

    /// <summary>
    /// One of disabled-incompatible, disabled-manifest-error or disabled-conflict, as chosen by the
    /// loader.
    /// </summary>
    public required string Status { get; init; }

    public required bool IsBundled { get; init; }

    public required string MinWebVersion { get; init; }

    public required string MinApiVersion { get; init; }

    /// <summary>
    /// Sources from the folder reader always carry their plugin folder here.
    /// </summary>
    public string? PluginRootPath { get; init; }

    public required IReadOnlyList<VoiceReminderPluginDiagnostic> Diagnostics { get; init; }
}

/// <summary>
/// Result of one Load; ActivePlugins keeps the order in which sources were read, bundled ones
/// first.
/// </summary>
public sealed class VoiceReminderPluginLoadResult
{
    public required IReadOnlyList<VoiceReminderPluginSource> ActivePlugins { get; init; }

    public required IReadOnlyList<VoiceReminderPluginFailure> DisabledPlugins { get; init; }
}

/// <summary>
/// Checks a voice reminder plugin: id, name and a semantic version are required, every voice needs
/// an id, a selection key unique within the plugin and an asset file that exists under the plugin's
/// assets folder, and the minimum web/API versions must not be newer than the running ones (when
/// those are configured).
/// </summary>
public sealed class VoiceReminderPluginManifestValidator
{
    /// <summary>
    /// Read once in the constructor; holds the running web and API versions that the manifest
    /// minimums are checked against.
    /// </summary>
    private readonly VoiceReminderPluginOptions _options;

    public VoiceReminderPluginManifestValidator(IOptions<VoiceReminderPluginOptions> options)
    {
        _options = options.Value;
    }

    /// <summary>
    /// Gathers every problem instead of stopping at the first, so one call reports them all; an
    /// empty list means the plugin passes.
    /// </summary>
    public IReadOnlyList<VoiceReminderPluginDiagnostic> Validate(VoiceReminderPluginSource source)
    {
        var manifest = source.Manifest;
        var diagnostics = new List<VoiceReminderPluginDiagnostic>();
        if (string.IsNullOrWhiteSpace(manifest.PluginId))
            diagnostics.Add(Diagnostic("manifest-plugin-id-missing", "Manifest pluginId is required."));
        if (string.IsNullOrWhiteSpace(manifest.DisplayName))
            diagnostics.Add(Diagnostic("manifest-display-name-missing", "Manifest displayName is required."));
        if (!SemVersion.TryParse(manifest.Version?.Trim() ?? string.Empty, SemVersionStyles.Any, out _))
            diagnostics.Add(Diagnostic("manifest-version-invalid", $"Manifest version '{manifest.Version}' is not a semantic version."));
        if (manifest.Voices.Count == 0)
            diagnostics.Add(Diagnostic("manifest-voices-missing", "The plugin declares no voice."));

        // Keys are trimmed and compared case-insensitively, so "Morning" and " morning" clash and
        // the second gets a duplicate diagnostic.
        var selectionKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var voice in manifest.Voices)
        {
            if (string.IsNullOrWhiteSpace(voice.VoiceId) || string.IsNullOrWhiteSpace(voice.SelectionKey))
            {
                diagnostics.Add(Diagnostic("voice-identity-missing", "Every voice needs a voiceId and a selectionKey."));
                // A voice without an id or key skips the duplicate and asset checks, so it yields
                // only this one diagnostic.
                continue;
            }

            if (!selectionKeys.Add(voice.SelectionKey.Trim()))
                diagnostics.Add(Diagnostic("voice-selection-key-duplicate", $"Selection key '{voice.SelectionKey}' is used twice."));
            if (!AssetExists(source, voice.AssetFile))
                diagnostics.Add(Diagnostic("voice-asset-missing", $"Voice '{voice.VoiceId}' names asset '{voice.AssetFile}', which is not in the plugin's assets folder."));
        }

        // The web and API checks produce separate codes, min-web-… and min-api-…, which the loader
        // inspects by their suffix.
        AddIfNewer(diagnostics, "web", manifest.MinWebVersion, _options.CurrentWebVersion);
        AddIfNewer(diagnostics, "api", manifest.MinApiVersion, _options.CurrentApiVersion);
        return diagnostics;
    }

    /// <summary>
    /// Adds nothing when either side is blank or the current version does not parse, an invalid
    /// code when the required one does not parse, and an unmet code when it ranks above the current
    /// one. Example: required 2.1.0 against current 2.0.5 compares greater than zero and is unmet,
    /// while 2.0.5 against 2.1.0 passes. Precedence follows semantic versioning, so 2.0.0-beta
    /// ranks below 2.0.0.
    /// </summary>
    private static void AddIfNewer(List<VoiceReminderPluginDiagnostic> diagnostics, string side, string required, string current)
    {
        if (string.IsNullOrWhiteSpace(required) || string.IsNullOrWhiteSpace(current))
        {
            return;
        }

        if (!SemVersion.TryParse(required.Trim(), SemVersionStyles.Any, out var requiredVersion))
        {
            diagnostics.Add(Diagnostic($"min-{side}-version-invalid", $"Minimum {side} version '{required}' is not a semantic version."));
        }
        else if (SemVersion.TryParse(current.Trim(), SemVersionStyles.Any, out var currentVersion)
                 && requiredVersion.ComparePrecedenceTo(currentVersion) > 0)
        {
            diagnostics.Add(Diagnostic($"min-{side}-version-unmet", $"The plugin needs {side} version {required}; this is {current}."));
        }
    }

    /// <summary>
    /// With no root path the file cannot be looked up and the voice passes. Otherwise backslashes
    /// become slashes and leading slashes are dropped, so "\voices\a.mp3" becomes "voices/a.mp3". A
    /// path that is then empty or contains "../" is refused before it is joined to the assets
    /// folder.
    /// </summary>
    private static bool AssetExists(VoiceReminderPluginSource source, string assetFile)
    {
        if (string.IsNullOrWhiteSpace(source.PluginRootPath))
        {
            return true;
        }

        var normalized = assetFile.Replace('\\', '/').TrimStart('/');
        if (normalized.Length == 0 || normalized.Contains("../", StringComparison.Ordinal))
        {
            return false;
        }

        // Both paths are made absolute, so the prefix test compares like with like and the file
        // has to lie under assets.
        var assetsRoot = Path.GetFullPath(Path.Combine(source.PluginRootPath, "assets"));
        var candidate = Path.GetFullPath(Path.Combine(assetsRoot, normalized));
        return candidate.StartsWith(assetsRoot, StringComparison.Ordinal) && File.Exists(candidate);
    }

    private static VoiceReminderPluginDiagnostic Diagnostic(string code, string message) => new() { Code = code, Message = message };
}

internal static class VoiceReminderPluginFolderReader
{
    /// <summary>
    /// Web defaults match camelCase JSON names such as pluginId without regard to case; comments
    /// are skipped and trailing commas are accepted.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    /// <summary>
    /// Returns an empty list when the root is blank or absent. Subfolders are visited in ordinal
    /// path order, so under the loader's first-wins id rule an earlier folder keeps a shared id. A
    /// folder without manifest.json is skipped silently, and one whose JSON or file access fails is
    /// logged and skipped. A manifest whose JSON is the literal null is skipped without a log.
    /// </summary>
    public static IReadOnlyList<VoiceReminderPluginSource> Read(string rootPath, string sourceKind, bool isBundled, ILogger logger)
    {
        var sources = new List<VoiceReminderPluginSource>();
        if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
        {
            return sources;
        }

        foreach (var pluginRoot in Directory.EnumerateDirectories(rootPath).OrderBy(path => path, StringComparer.Ordinal))
        {
            var manifestPath = Path.Combine(pluginRoot, "manifest.json");
            if (!File.Exists(manifestPath))
            {
                continue;
            }

            try
            {
                var manifest = JsonSerializer.Deserialize<VoiceReminderPluginManifest>(File.ReadAllText(manifestPath), JsonOptions);
                if (manifest is not null)
                {
                    // The folder name serves as both the source key and the id hint used when the
                    // manifest has no id.
                    sources.Add(new VoiceReminderPluginSource
                    {
                        SourceKey = Path.GetFileName(pluginRoot),
                        SourceKind = sourceKind,
                        IsBundled = isBundled,
                        PluginIdHint = Path.GetFileName(pluginRoot),
                        PluginRootPath = pluginRoot,
                        Manifest = manifest
                    });
                }
            }
            catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
            {
                logger.LogWarning(exception, "Voice reminder plugin manifest {ManifestPath} could not be read.", manifestPath);
            }
        }

        return sources;
    }
}

/// <summary>
/// The voice reminder plugins shipped with the program (BundledPluginsDirectoryPath).
/// </summary>
public sealed class BundledVoiceReminderPluginProvider(
    IOptions<VoiceReminderPluginOptions> options,
    ILogger<BundledVoiceReminderPluginProvider> logger)
{
    public IReadOnlyList<VoiceReminderPluginSource> GetBundledPlugins()
        => VoiceReminderPluginFolderReader.Read(options.Value.BundledPluginsDirectoryPath, "bundled", true, logger);
}

/// <summary>
/// The voice reminder plugins the user put into PluginsDirectoryPath.
/// </summary>
public sealed class FilesystemVoiceReminderPluginProvider(
    IOptions<VoiceReminderPluginOptions> options,
    ILogger<FilesystemVoiceReminderPluginProvider> logger)
{
    public IReadOnlyList<VoiceReminderPluginSource> GetFilesystemPlugins()
        => VoiceReminderPluginFolderReader.Read(options.Value.PluginsDirectoryPath, "filesystem", false, logger);
}

/// <summary>
/// Gathers the bundled and then the filesystem plugins and validates them. An invalid manifest, an
/// unmet minimum version, or a plugin id that an earlier plugin already uses keeps a plugin back.
/// </summary>
public sealed class VoiceReminderPluginLoader(
    BundledVoiceReminderPluginProvider bundledProvider,
    FilesystemVoiceReminderPluginProvider filesystemProvider,
    VoiceReminderPluginManifestValidator validator,
    ILogger<VoiceReminderPluginLoader> logger)
{
    /// <summary>
    /// Bundled sources come before filesystem ones, so a filesystem plugin that reuses a bundled id
    /// is the one that gets disabled. Ids are registered only for plugins with no diagnostics, so a
    /// broken plugin never blocks a later valid plugin with the same id.
    /// </summary>
    public VoiceReminderPluginLoadResult Load()
    {
        var active = new List<VoiceReminderPluginSource>();
        var disabled = new List<VoiceReminderPluginFailure>();
        var pluginIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var source in bundledProvider.GetBundledPlugins().Concat(filesystemProvider.GetFilesystemPlugins()))
        {
            var diagnostics = validator.Validate(source).ToList();
            var pluginId = source.Manifest.PluginId.Trim();
            // An unmet minimum version makes the plugin incompatible even when other errors are
            // present; any other diagnostic makes it a manifest error.
            var status = diagnostics.Any(diagnostic => diagnostic.Code.EndsWith("-version-unmet", StringComparison.Ordinal))
                ? "disabled-incompatible"
                : "disabled-manifest-error";
            // Example: bundled id "chime" is already active, and a filesystem manifest with id
            // "Chime" passes validation, but the case-insensitive Add fails, so that plugin is
            // disabled as a conflict.
            if (diagnostics.Count == 0 && !pluginIds.Add(pluginId))
            {
                diagnostics.Add(new VoiceReminderPluginDiagnostic { Code = "plugin-id-conflict", Message = $"Plugin id '{pluginId}' is already provided by another plugin." });
                status = "disabled-conflict";
            }

            if (diagnostics.Count == 0)
            {
                active.Add(source);
                continue;
            }

            logger.LogWarning(
                "Voice reminder plugin {SourceKey} from {SourceKind} is disabled: {Diagnostics}",
                source.SourceKey,
                source.SourceKind,
                string.Join(" | ", diagnostics.Select(diagnostic => $"{diagnostic.Code}: {diagnostic.Message}")));
            // A blank id or name falls back to the folder name, so the disabled entry can still be
            // listed.
            disabled.Add(new VoiceReminderPluginFailure
            {
                PluginId = string.IsNullOrWhiteSpace(pluginId) ? source.PluginIdHint : pluginId,
                DisplayName = string.IsNullOrWhiteSpace(source.Manifest.DisplayName) ? source.PluginIdHint : source.Manifest.DisplayName,
                Version = source.Manifest.Version,
                Description = source.Manifest.Description,
                SourceKind = source.SourceKind,
                Status = status,
                IsBundled = source.IsBundled,
                MinWebVersion = source.Manifest.MinWebVersion,
                MinApiVersion = source.Manifest.MinApiVersion,
                PluginRootPath = source.PluginRootPath,
                Diagnostics = diagnostics
            });
        }

        return new VoiceReminderPluginLoadResult { ActivePlugins = active, DisabledPlugins = disabled };
    }
}
