/*
 * Stores Steam settings as indented JSON in the active save's config folder. One single-slot
 * semaphore per instance serializes reads and saves. This keeps a save's read-merge-write from
 * interleaving with another call. A save merges the update over the stored state, protects a new
 * API key, writes the file and returns the merged state.
 */
using System.Text.Json;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application;

/// <summary>
/// Keeps the Steam settings entered at runtime in config/steam/steam-config.json of the active
/// save. The API key is stored only protected. In an update a null value keeps the stored one and
/// a blank one clears it.
/// </summary>
public sealed class SteamConfigurationStore : ISteamConfigurationStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly IConfiguration _configuration;
    private readonly ISteamCredentialProtector _credentialProtector;
    /// <summary>
    /// ReadUnsafeAsync takes no lock itself and must only run while this is held.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SteamConfigurationStore(IConfiguration configuration, ISteamCredentialProtector credentialProtector)
    {
        _configuration = configuration;
        _credentialProtector = credentialProtector;
    }

    public async Task<SteamConfigurationState> GetAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            return await ReadUnsafeAsync(cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<SteamConfigurationState> SaveAsync(SteamConfigurationUpdate update, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(update);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var current = await ReadUnsafeAsync(cancellationToken);
            // For example, an update of (0, null, " ") over stored (480, "x", p) gives (null, "x",
            // null). Zero and blank clear a value, while null keeps it. A user id of spaces trims
            // to empty and also clears.
            var next = new SteamConfigurationState(
                update.SteamAppId is null ? current.SteamAppId : update.SteamAppId > 0 ? update.SteamAppId : null,
                update.SteamUserId is null ? current.SteamUserId : NullWhenBlank(update.SteamUserId.Trim()),
                update.ApiKey is null
                    ? current.ProtectedApiKey
                    : string.IsNullOrWhiteSpace(update.ApiKey) ? null : _credentialProtector.Protect(update.ApiKey));
            var path = ResolvePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The file is overwritten in place, not through a temp file and move.
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(next, JsonOptions), cancellationToken);
            return next;
        }
        finally
        {
            _gate.Release();
        }
    }

    private string ResolvePath() => SaveLayoutResolver.Resolve(_configuration).ResolveConfigPath("steam", "steam-config.json");

    private async Task<SteamConfigurationState> ReadUnsafeAsync(CancellationToken cancellationToken)
    {
        var path = ResolvePath();
        if (!File.Exists(path))
        {
            return new SteamConfigurationState(null, null, null);
        }

        // A file holding the JSON literal null reads as an empty state.
        return JsonSerializer.Deserialize<SteamConfigurationState>(await File.ReadAllTextAsync(path, cancellationToken), JsonOptions)
            ?? new SteamConfigurationState(null, null, null);
    }

    /// <summary>
    /// Callers pass trimmed text, so an empty check is enough to treat blanks as null.
    /// </summary>
    private static string? NullWhenBlank(string value) => value.Length == 0 ? null : value;
}
