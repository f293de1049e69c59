/*
 * Vault entries are stored as one JSON array in a registry file under the save's config folder.
 * Every public method takes the instance semaphore, reads the whole file, and, for changes, writes
 * the whole list back before releasing. Ids are matched ignoring case after trimming the given id.
 * New ids are generated GUIDs, except for system vaults, which are upserted under the id their
 * caller supplies. Writes go through a temporary file that is then moved over the registry.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps the registered vaults in a JSON file under the active save's config folder
/// (config/vaults/registry.json). One semaphore per instance serializes every read-modify-write.
/// </summary>
public sealed class VaultRegistryStore : IVaultRegistryStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly IConfiguration _configuration;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// This gate serializes callers of this instance only; it does not coordinate with other
    /// instances or processes using the same file.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public VaultRegistryStore(IConfiguration configuration, TimeProvider timeProvider)
    {
        _configuration = configuration;
        _timeProvider = timeProvider;
    }

    public async Task<IReadOnlyList<VaultRegistryEntry>> ListAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Sorting happens on every read; the file itself keeps insertion order.
            return (await ReadUnsafeAsync(cancellationToken)).OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<VaultRegistryEntry?> FindAsync(string id, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // If several entries match the id, the first in file order is returned; a miss gives
            // null.
            return (await ReadUnsafeAsync(cancellationToken)).FirstOrDefault(entry => IsId(entry, id));
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<VaultRegistryEntry> CreateAsync(
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default,
        string? gitUrl = null)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var entries = await ReadUnsafeAsync(cancellationToken);
            var now = _timeProvider.GetUtcNow();
            // The "N" format gives 32 hex digits with no hyphens. Creation and update times start
            // equal.
            var entry = new VaultRegistryEntry(Guid.NewGuid().ToString("N"), name, type, physicalPath, gitUrl, now, now);
            entries.Add(entry);
            await WriteUnsafeAsync(entries, cancellationToken);
            return entry;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<VaultRegistryEntry?> UpdateAsync(
        string id,
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default,
        string? gitUrl = null)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var entries = await ReadUnsafeAsync(cancellationToken);
            var index = entries.FindIndex(entry => IsId(entry, id));
            if (index < 0)
            {
                return null;
            }

            // The with-expression keeps Id and CreatedAtUtc. GitUrl is always replaced, so passing
            // no gitUrl stores null.
            var updated = entries[index] with
            {
                Name = name,
                Type = type,
                PhysicalPath = physicalPath,
                GitUrl = gitUrl,
                UpdatedAtUtc = _timeProvider.GetUtcNow()
            };
            entries[index] = updated;
            await WriteUnsafeAsync(entries, cancellationToken);
            return updated;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// System vaults keep the id their owner gives them; an existing entry keeps its creation time.
    /// </summary>
    public async Task<VaultRegistryUpsertResult> UpsertSystemAsync(
        string id,
        string name,
        string type,
        string physicalPath,
        CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var entries = await ReadUnsafeAsync(cancellationToken);
            var now = _timeProvider.GetUtcNow();
            var index = entries.FindIndex(entry => IsId(entry, id));
            VaultRegistryUpsertResult result;
            if (index < 0)
            {
                // A newly created system entry has no git URL, and the true flag reports that it
                // was created.
                var created = new VaultRegistryEntry(id, name, type, physicalPath, null, now, now);
                entries.Add(created);
                result = new VaultRegistryUpsertResult(created, true);
            }
            else
            {
                // An existing entry keeps its id, GitUrl and CreatedAtUtc; only the name, type,
                // path and update time change.
                var updated = entries[index] with { Name = name, Type = type, PhysicalPath = physicalPath, UpdatedAtUtc = now };
                entries[index] = updated;
                result = new VaultRegistryUpsertResult(updated, false);
            }

            // The file is written in both cases, so even an unchanged upsert refreshes
            // UpdatedAtUtc.
            await WriteUnsafeAsync(entries, cancellationToken);
            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var entries = await ReadUnsafeAsync(cancellationToken);
            // Every entry with a matching id is removed. If none matched, the file is not
            // rewritten.
            if (entries.RemoveAll(entry => IsId(entry, id)) == 0)
            {
                return false;
            }

            await WriteUnsafeAsync(entries, cancellationToken);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The given id is trimmed, and a null id matches only an entry whose Id is also null.
    /// </summary>
    private static bool IsId(VaultRegistryEntry entry, string id)
        => string.Equals(entry.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The path is resolved on every call rather than stored on the instance.
    /// </summary>
    private string ResolveRegistryPath()
        => SaveLayoutResolver.Resolve(_configuration).ResolveConfigPath("vaults", "registry.json");

    /// <summary>
    /// Caller holds the gate. A missing file is an empty registry.
    /// </summary>
    private async Task<List<VaultRegistryEntry>> ReadUnsafeAsync(CancellationToken cancellationToken)
    {
        var path = ResolveRegistryPath();
        if (!File.Exists(path))
        {
            // A missing file is an empty list, so the first create writes a new registry.
            return [];
        }

        await using var stream = File.OpenRead(path);
        // A file holding the JSON literal null also yields an empty list.
        return await JsonSerializer.DeserializeAsync<List<VaultRegistryEntry>>(stream, JsonOptions, cancellationToken) ?? [];
    }

    /// <summary>
    /// Caller holds the gate. Writes a temporary file first and moves it over the registry, so a
    /// failed write never leaves a half-written registry.
    /// </summary>
    private async Task WriteUnsafeAsync(List<VaultRegistryEntry> entries, CancellationToken cancellationToken)
    {
        var path = ResolveRegistryPath();
        // The config folder is created on first write.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The temporary file sits next to the registry, so the move below stays in the same
        // folder.
        var temporaryPath = path + ".tmp";
        await using (var stream = File.Create(temporaryPath))
        {
            await JsonSerializer.SerializeAsync(stream, entries, JsonOptions, cancellationToken);
        }

        // Overwrite replaces the old registry with the fully written temporary file in one move.
        File.Move(temporaryPath, path, overwrite: true);
    }
}
