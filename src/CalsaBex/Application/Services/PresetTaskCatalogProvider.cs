using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalsaBex.Application.Contracts.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads the task presets of the configured preset groups: every sub-folder of a group folder
/// holding a <c>manifest.json</c> is one preset. Relative group folders resolve against the program
/// folder. A manifest that cannot be read, has no id or no script key (the scenario catalog keys its
/// entry by it), or repeats an id that an earlier group already provides is listed as disabled with
/// a diagnostic. The snapshot is kept until a manifest is added,
/// removed or changed.
/// </summary>
public sealed class PresetTaskCatalogProvider : IPresetTaskCatalogProvider
{
    internal const string ManifestFileName = "manifest.json";

    private static readonly JsonSerializerOptions ManifestJsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new PresetTaskTextValueJsonConverter() },
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private readonly IOptions<TaskPresetPluginOptions> _options;
    private readonly ILogger<PresetTaskCatalogProvider> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private PresetTaskCatalogSnapshot? _snapshot;

    private readonly ICalreroTaskSourceRegistry? _sourceRegistry;

    public PresetTaskCatalogProvider(
        IOptions<TaskPresetPluginOptions> options,
        ILogger<PresetTaskCatalogProvider> logger,
        ICalreroTaskSourceRegistry? sourceRegistry = null)
    {
        _options = options;
        _logger = logger;
        _sourceRegistry = sourceRegistry;
    }

    public IReadOnlyList<PresetTaskEffectiveGroup> GetEffectiveGroups()
        => _options.Value.PresetGroups
            .Where(group => !string.IsNullOrWhiteSpace(group.DirectoryPath))
            .Select(group => new PresetTaskEffectiveGroup(
                group.GroupId,
                RuntimePathResolver.ResolveProgramPath(group.DirectoryPath, AppContext.BaseDirectory),
                group.SourceKind,
                group.Optional,
                group.IncludeInCatalog))
            .Concat(GetEnabledSourceGroups())
            .ToList();

    /// <summary>The enabled user sources, in the user's order, after the configured groups.</summary>
    private IEnumerable<PresetTaskEffectiveGroup> GetEnabledSourceGroups()
    {
        if (_sourceRegistry is null)
        {
            return [];
        }

        var records = _sourceRegistry.List().Where(record => record.Enabled).ToDictionary(record => record.Id, StringComparer.Ordinal);
        return _sourceRegistry.GetSourceOrder()
            .Where(records.ContainsKey)
            .Select(id => new PresetTaskEffectiveGroup(
                CalreroTaskSourceConstants.BuildGroupId(id),
                records[id].Path,
                CalreroTaskSourceConstants.SourceKind,
                Optional: false,
                IncludeInCatalog: true));
    }

    public async Task<PresetTaskCatalogSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        var groups = GetEffectiveGroups();
        var manifests = groups
            .Select(group => (Group: group, Paths: ListManifestPaths(group.DirectoryPath)))
            .ToList();
        var fingerprint = ComputeFingerprint(manifests.SelectMany(entry => entry.Paths));

        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (_snapshot is not null && string.Equals(_snapshot.Fingerprint, fingerprint, StringComparison.Ordinal))
            {
                return _snapshot;
            }

            _snapshot = Load(manifests, fingerprint, cancellationToken);
            return _snapshot;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<PresetTaskCatalogRefreshResult> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            _snapshot = null;
        }
        finally
        {
            _gate.Release();
        }

        try
        {
            var snapshot = await GetSnapshotAsync(cancellationToken);
            return new PresetTaskCatalogRefreshResult(true, snapshot, snapshot.DisabledItems.SelectMany(item => item.Diagnostics).ToList());
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(exception, "The task preset catalog could not be refreshed.");
            return new PresetTaskCatalogRefreshResult(false, null, [new PresetTaskPluginDiagnostic("catalog-refresh-failed", exception.Message, null)]);
        }
    }

    public static PresetTaskPackageValidationResult ValidatePackageDirectory(string packageDirectory, string groupId, string sourceKind)
    {
        var manifestPath = Path.Combine(packageDirectory, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return PresetTaskPackageValidationResult.Invalid(new PresetTaskPluginDiagnostic("preset-manifest-missing", "The package has no manifest.json.", packageDirectory));
        }

        PresetTaskDefinition? definition;
        try
        {
            definition = JsonSerializer.Deserialize<PresetTaskDefinition>(File.ReadAllText(manifestPath), ManifestJsonOptions);
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return PresetTaskPackageValidationResult.Invalid(new PresetTaskPluginDiagnostic("preset-manifest-invalid", exception.Message, manifestPath));
        }

        if (definition is null || string.IsNullOrWhiteSpace(definition.Id))
        {
            return PresetTaskPackageValidationResult.Invalid(new PresetTaskPluginDiagnostic("preset-id-missing", "The manifest names no preset id.", manifestPath));
        }

        if (string.IsNullOrWhiteSpace(definition.ScriptKey))
        {
            return PresetTaskPackageValidationResult.Invalid(new PresetTaskPluginDiagnostic("preset-script-key-missing", "The manifest names no script key.", manifestPath));
        }

        return new PresetTaskPackageValidationResult(
            true,
            definition with { Id = definition.Id.Trim(), GroupId = groupId, SourceKind = sourceKind, PluginRootPath = packageDirectory },
            []);
    }

    private PresetTaskCatalogSnapshot Load(
        IReadOnlyList<(PresetTaskEffectiveGroup Group, IReadOnlyList<string> Paths)> manifests,
        string fingerprint,
        CancellationToken cancellationToken)
    {
        var items = new List<PresetTaskDefinition>();
        var disabled = new List<PresetTaskDisabledDefinition>();
        var management = new List<PresetTaskCatalogManagementItem>();
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (group, paths) in manifests)
        {
            if (paths.Count == 0 && !group.Optional && !Directory.Exists(group.DirectoryPath))
            {
                disabled.Add(new PresetTaskDisabledDefinition(
                    group.GroupId, group.GroupId, group.SourceKind, "group-missing", group.DirectoryPath,
                    [new PresetTaskPluginDiagnostic("preset-group-missing", $"Preset group folder '{group.DirectoryPath}' does not exist.", group.DirectoryPath)]));
                continue;
            }

            foreach (var manifestPath in paths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var pluginRoot = Path.GetDirectoryName(manifestPath)!;
                var fallbackId = Path.GetFileName(pluginRoot);
                PresetTaskDefinition? definition;
                try
                {
                    definition = JsonSerializer.Deserialize<PresetTaskDefinition>(File.ReadAllText(manifestPath), ManifestJsonOptions);
                }
                catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
                {
                    _logger.LogWarning(exception, "Task preset manifest {ManifestPath} could not be read.", manifestPath);
                    disabled.Add(Disabled(fallbackId, group, pluginRoot, "invalid", "preset-manifest-invalid", exception.Message, manifestPath));
                    continue;
                }

                if (definition is null || string.IsNullOrWhiteSpace(definition.Id))
                {
                    disabled.Add(Disabled(fallbackId, group, pluginRoot, "invalid", "preset-id-missing", "The manifest names no preset id.", manifestPath));
                    continue;
                }

                if (string.IsNullOrWhiteSpace(definition.ScriptKey))
                {
                    disabled.Add(Disabled(definition.Id.Trim(), group, pluginRoot, "invalid", "preset-script-key-missing", "The manifest names no script key.", manifestPath));
                    continue;
                }

                definition = definition with
                {
                    Id = definition.Id.Trim(),
                    GroupId = group.GroupId,
                    SourceKind = group.SourceKind,
                    PluginRootPath = pluginRoot
                };
                if (!seenIds.Add(definition.Id))
                {
                    disabled.Add(Disabled(definition.Id, group, pluginRoot, "duplicate", "preset-id-duplicate",
                        $"Preset id '{definition.Id}' is already provided by an earlier preset group.", manifestPath));
                    continue;
                }

                management.Add(new PresetTaskCatalogManagementItem(definition, group.IncludeInCatalog));
                if (group.IncludeInCatalog)
                {
                    items.Add(definition);
                }
            }
        }

        items.Sort((left, right) => left.SortOrder != right.SortOrder
            ? left.SortOrder.CompareTo(right.SortOrder)
            : StringComparer.Ordinal.Compare(left.Id, right.Id));
        return new PresetTaskCatalogSnapshot(
            string.Join(Path.PathSeparator, manifests.Select(entry => entry.Group.DirectoryPath)),
            fingerprint,
            items,
            disabled,
            management);
    }

    /// <summary>
    /// The background image slot of the task's default scene; null when the task declares no
    /// scene or no registration for its default scene key.
    /// </summary>
    public static int? ResolvePresetTaskBackgroundImageSlot(PresetTaskDefinition presetTask)
        => presetTask.Scene?.Registrations
            .FirstOrDefault(registration => string.Equals(registration.SceneKey, presetTask.Scene.DefaultSceneKey, StringComparison.Ordinal))
            ?.BackgroundImageSlot;

    private static PresetTaskDisabledDefinition Disabled(
        string id,
        PresetTaskEffectiveGroup group,
        string pluginRoot,
        string status,
        string code,
        string message,
        string path)
        => new(id, group.GroupId, group.SourceKind, status, pluginRoot, [new PresetTaskPluginDiagnostic(code, message, path)]);

    private static IReadOnlyList<string> ListManifestPaths(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            return [];
        }

        return Directory.EnumerateDirectories(directoryPath)
            .Select(directory => Path.Combine(directory, ManifestFileName))
            .Where(File.Exists)
            .OrderBy(path => path, StringComparer.Ordinal)
            .ToList();
    }

    private static string ComputeFingerprint(IEnumerable<string> manifestPaths)
    {
        var builder = new StringBuilder();
        foreach (var path in manifestPaths)
        {
            var info = new FileInfo(path);
            builder.Append(path).Append('|').Append(info.Length).Append('|').Append(info.LastWriteTimeUtc.Ticks).Append('\n');
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    /// <summary>
    /// A manifest text is a plain string, an object with a "key" into the locale bundles (and
    /// optionally a "text" fallback), or an object of texts by locale.
    /// </summary>
    private sealed class PresetTaskTextValueJsonConverter : JsonConverter<PresetTaskTextValue>
    {
        public override PresetTaskTextValue? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.String:
                    return new PresetTaskTextValue(Text: reader.GetString());
                case JsonTokenType.StartObject:
                    var values = JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options)
                        ?? new Dictionary<string, string>();
                    var byKey = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
                    byKey.Remove("key", out var key);
                    byKey.Remove("text", out var text);
                    return new PresetTaskTextValue(text, key, byKey.Count > 0 ? byKey : null);
                default:
                    throw new JsonException($"A preset text must be a string or an object, not {reader.TokenType}.");
            }
        }

        public override void Write(Utf8JsonWriter writer, PresetTaskTextValue value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            if (value.Key is not null) writer.WriteString("key", value.Key);
            if (value.Text is not null) writer.WriteString("text", value.Text);
            foreach (var (locale, text) in value.ByLocale ?? new Dictionary<string, string>())
            {
                writer.WriteString(locale, text);
            }

            writer.WriteEndObject();
        }
    }
}

/// <summary>
/// Catalog operations the management views call through <see cref="IPresetTaskCatalogProvider"/>: a provider that keeps
/// no snapshot has nothing to drop on refresh, and a package folder is checked the same way for every provider.
/// </summary>
public static class PresetTaskCatalogProviderExtensions
{
    public static async Task<PresetTaskCatalogRefreshResult> RefreshAsync(this IPresetTaskCatalogProvider provider, CancellationToken cancellationToken = default)
    {
        if (provider is PresetTaskCatalogProvider caching)
        {
            return await caching.RefreshAsync(cancellationToken);
        }

        var snapshot = await provider.GetSnapshotAsync(cancellationToken);
        return new PresetTaskCatalogRefreshResult(true, snapshot, snapshot.DisabledItems.SelectMany(item => item.Diagnostics).ToList());
    }

    public static PresetTaskPackageValidationResult ValidatePackageDirectory(this IPresetTaskCatalogProvider provider, string packageDirectory, string groupId, string sourceKind)
        => PresetTaskCatalogProvider.ValidatePackageDirectory(packageDirectory, groupId, sourceKind);
}
