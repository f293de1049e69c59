using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and writes <c>skills-base.lock.json</c> at the root of a user skills base: version 1, with one entry per
/// gallery skill copied into the base, keyed by its slug.
/// </summary>
public sealed class SkillBaseLockStore
{
    internal const string FileName = "skills-base.lock.json";
    internal const int CurrentVersion = 1;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    // One gate for every base: a read-modify-write of one lock file never interleaves with another.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// The entries of the base's lock, empty when the file does not exist. Throws <see cref="InvalidDataException"/>
    /// when the file is not a version 1 lock.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, SkillBaseLockEntry>> ReadAsync(string basePath, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            return await ReadCoreAsync(Path.Combine(basePath, FileName), cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Adds or replaces the entry of <see cref="SkillBaseLockEntry.Slug"/>; other entries stay.</summary>
    public async Task UpsertAsync(string basePath, SkillBaseLockEntry entry, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = Path.Combine(basePath, FileName);
            var skills = new SortedDictionary<string, SkillBaseLockEntry>(
                new Dictionary<string, SkillBaseLockEntry>(await ReadCoreAsync(filePath, cancellationToken)),
                StringComparer.Ordinal)
            {
                [entry.Slug] = entry
            };

            // Written beside the target and moved over it, so a reader never sees half a file.
            var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
            try
            {
                await File.WriteAllTextAsync(
                    tempPath,
                    JsonSerializer.Serialize(new LockDocument { Version = CurrentVersion, Skills = new(skills) }, JsonOptions),
                    cancellationToken);
                File.Move(tempPath, filePath, overwrite: true);
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// SHA-256 over every file of the folder, in ordinal order of the relative path: each file adds its path, a NUL,
    /// its bytes and a NUL. Written as "sha256:" and lowercase hex.
    /// </summary>
    public static string ComputeContentHash(string folder)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Select(file => (Relative: Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/'), Full: file))
            .OrderBy(file => file.Relative, StringComparer.Ordinal);
        foreach (var (relative, full) in files)
        {
            hash.AppendData(Encoding.UTF8.GetBytes(relative));
            hash.AppendData([0]);
            hash.AppendData(File.ReadAllBytes(full));
            hash.AppendData([0]);
        }

        return "sha256:" + Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }

    private static async Task<IReadOnlyDictionary<string, SkillBaseLockEntry>> ReadCoreAsync(string filePath, CancellationToken cancellationToken)
    {
        if (!File.Exists(filePath))
        {
            return new Dictionary<string, SkillBaseLockEntry>(StringComparer.Ordinal);
        }

        LockDocument? document;
        try
        {
            document = JsonSerializer.Deserialize<LockDocument>(await File.ReadAllTextAsync(filePath, cancellationToken), JsonOptions);
        }
        catch (JsonException exception)
        {
            throw new InvalidDataException($"'{filePath}' is not valid JSON.", exception);
        }

        if (document is null || document.Version != CurrentVersion)
        {
            throw new InvalidDataException($"'{filePath}' is not a version {CurrentVersion} skills base lock.");
        }

        return new Dictionary<string, SkillBaseLockEntry>(document.Skills ?? [], StringComparer.Ordinal);
    }

    private sealed class LockDocument
    {
        public int Version { get; set; }

        public Dictionary<string, SkillBaseLockEntry>? Skills { get; set; }
    }
}
