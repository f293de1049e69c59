/*
 * Keeps enable or disable overrides per plugin, keyed by catalog key, in one JSON file. Reading
 * and writing take the same per-instance lock, so the read, update and rewrite in
 * SetEnablementAsync cannot interleave with another call on that instance. A missing, unreadable
 * or malformed file reads as having no overrides.
 */
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application;

public sealed class HeroAvatarPluginStateStore
{
    /// <summary>
    /// Web defaults write camelCase property names, so the file holds a "plugins" object, and
    /// property names are matched ignoring case when read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly HeroAvatarPluginOptions _options;
    private readonly object _gate;

    public HeroAvatarPluginStateStore(IOptions<HeroAvatarPluginOptions> options)
    {
        _options = options.Value;
        _gate = new object();
    }

    public IReadOnlyDictionary<string, bool> ReadOverrides()
    {
        lock (_gate)
        {
            return ReadOverridesUnsafe(ResolveStateFilePath());
        }
    }

    /// <summary>
    /// The work runs synchronously under the lock and a completed task is returned, with
    /// cancellation checked only before the lock is taken. Keys are trimmed and compared ignoring
    /// case, so " Hero " overwrites "hero". Because unreadable state reads as empty, saving over a
    /// corrupt file keeps only the new key.
    /// </summary>
    public Task SetEnablementAsync(string catalogKey, bool isEnabled, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        lock (_gate)
        {
            string stateFilePath = ResolveStateFilePath();
            string? directory = Path.GetDirectoryName(stateFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            Dictionary<string, bool> overrides = ReadOverridesUnsafe(stateFilePath)
                .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);

            overrides[catalogKey.Trim()] = isEnabled;

            var document = new HeroAvatarPluginStateDocument
            {
                Plugins = overrides
            };

            File.WriteAllText(stateFilePath, JsonSerializer.Serialize(document, JsonOptions));
        }

        return Task.CompletedTask;
    }

    private string ResolveStateFilePath()
    {
        if (!string.IsNullOrWhiteSpace(_options.StateFilePath))
            return _options.StateFilePath!;

        return Path.Combine(_options.PluginsDirectoryPath, "state.json");
    }

    private static IReadOnlyDictionary<string, bool> ReadOverridesUnsafe(string stateFilePath)
    {
        if (!File.Exists(stateFilePath))
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        try
        {
            HeroAvatarPluginStateDocument? document =
                JsonSerializer.Deserialize<HeroAvatarPluginStateDocument>(File.ReadAllText(stateFilePath), JsonOptions);
            // The copy keeps lookups case-insensitive whatever comparer deserialisation gave the
            // dictionary, and a JSON null document becomes empty.
            return document?.Plugins.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase)
                   ?? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private sealed class HeroAvatarPluginStateDocument
    {
        public Dictionary<string, bool> Plugins { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
