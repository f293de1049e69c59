/*
 * Persists the shared avatar library as YAML at a path derived from the active save layout, which
 * is resolved again on each read and write. Reads and writes both pass through Normalize. A read
 * returns entries with non-blank, trimmed and de-duplicated avatar ids and a preview map on each.
 * A write stores that shape with the current schema version and a fresh UTC timestamp. A missing
 * or unparsable file reads as an empty library rather than an error. Writes go to a uniquely named
 * temp file that is then moved over the library file.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace CalsaBex.Application;

/// <summary>
/// Persists the shared custom avatar library (which uploaded avatars the library lists, in which
/// order) in <c>heroes/custom-avatar-library/shared-custom-avatar-library.yaml</c> of the active save's config,
/// beside the avatar folders it lists.
/// </summary>
public sealed class SharedCustomAvatarLibraryYamlStore
{
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);
    /// <summary>
    /// Unknown keys are skipped instead of failing the parse, so a key this class does not map does
    /// not turn the whole read into an empty library through the catch below.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .IgnoreUnmatchedProperties()
        .Build();
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .Build();

    /// <summary>
    /// Stamped on every written document; Normalize also uses it to replace a stored version of
    /// zero or below.
    /// </summary>
    internal const int SchemaVersion = 1;

    private readonly IConfiguration _configuration;
    private readonly ILogger<SharedCustomAvatarLibraryYamlStore> _logger;

    public SharedCustomAvatarLibraryYamlStore(
        IConfiguration configuration,
        ILogger<SharedCustomAvatarLibraryYamlStore> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<SharedCustomAvatarLibraryDocument> ReadAsync(CancellationToken cancellationToken = default)
    {
        var path = GetLibraryPath(SaveLayoutResolver.EnsureInitialized(_configuration));
        // A missing file is simply an empty library, so the first read of a fresh save needs no
        // setup.
        if (!File.Exists(path))
        {
            return new SharedCustomAvatarLibraryDocument();
        }

        try
        {
            var document = YamlDeserializer.Deserialize<SharedCustomAvatarLibraryDocument>(await File.ReadAllTextAsync(path, cancellationToken));
            // Normalize also accepts a null document and turns it into an empty one.
            return Normalize(document);
        }
        catch (YamlException ex)
        {
            // A malformed file is logged and read as empty; the file itself is left as is until a
            // later WriteAsync overwrites it.
            _logger.LogWarning(ex, "Failed to parse the shared custom avatar library at {LibraryPath}", path);
            return new SharedCustomAvatarLibraryDocument();
        }
    }

    public async Task WriteAsync(SharedCustomAvatarLibraryDocument document, CancellationToken cancellationToken = default)
    {
        var path = GetLibraryPath(SaveLayoutResolver.EnsureInitialized(_configuration));
        // Normalize changes and returns the caller's own object, so after the write the caller's
        // document also holds trimmed ids, dropped duplicates and the new version and timestamp.
        var normalized = Normalize(document);
        normalized.SchemaVersion = SchemaVersion;
        normalized.UpdatedAtUtc = DateTime.UtcNow;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        // Trailing whitespace from the serializer is cut and exactly one newline is added, so the
        // file always ends in a single line break.
        var yaml = YamlSerializer.Serialize(normalized).TrimEnd() + Environment.NewLine;
        // The temp file sits beside the target with a unique name, so two concurrent writers never
        // share a temp file.
        var tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            await File.WriteAllTextAsync(tempPath, yaml, Utf8NoBom, cancellationToken);
            // The library file is replaced by one move rather than rewritten in place, so a write
            // that fails before this point leaves the previous file untouched.
            File.Move(tempPath, path, overwrite: true);
        }
        finally
        {
            // After a successful move the temp file no longer exists; this only removes a leftover
            // from a failed write or move.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private static string GetLibraryPath(SaveLayout layout)
        => Path.Combine(HeroCustomAvatarLibrary.GetLibraryRootPath(layout), HeroCustomAvatarStorageService.SharedAvatarLibraryManifestFileName);

    /// <summary>
    /// Entries without an avatar id are dropped, and of several entries with one id (ignoring
    /// case) the first is kept.
    /// </summary>
    private static SharedCustomAvatarLibraryDocument Normalize(SharedCustomAvatarLibraryDocument? document)
    {
        var normalized = document ?? new SharedCustomAvatarLibraryDocument();
        // An explicit version of 0 or -3 becomes 1; a file without the key keeps the property
        // initializer's value.
        normalized.SchemaVersion = normalized.SchemaVersion <= 0 ? SchemaVersion : normalized.SchemaVersion;
        // A null list, as from an avatars key with no value, counts as empty.
        normalized.Avatars = (normalized.Avatars ?? [])
            .Where(entry => entry is not null && !string.IsNullOrWhiteSpace(entry.AvatarId))
            .Select(entry =>
            {
                // Ids are trimmed before DistinctBy, so " a1" and "A1" count as one id and the
                // first in list order wins: [" a1", "A1", ""] becomes ["a1"].
                entry.AvatarId = entry.AvatarId.Trim();
                entry.PreviewUrlsBySize ??= new Dictionary<string, string>(StringComparer.Ordinal);
                return entry;
            })
            .DistinctBy(entry => entry.AvatarId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return normalized;
    }
}

/// <summary>
/// YAML representation of the shared custom avatar library.
/// </summary>
public sealed class SharedCustomAvatarLibraryDocument
{
    /// <summary>
    /// Order fixes the key order of written YAML, and the aliases give the camelCase key names.
    /// </summary>
    [YamlMember(Alias = "schemaVersion", Order = 1)]
    public int SchemaVersion { get; set; } = SharedCustomAvatarLibraryYamlStore.SchemaVersion;

    [YamlMember(Alias = "updatedAtUtc", Order = 2)]
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    [YamlMember(Alias = "avatars", Order = 3)]
    public List<SharedCustomAvatarLibraryEntryDocument> Avatars { get; set; } = [];
}

public sealed class SharedCustomAvatarLibraryEntryDocument
{
    [YamlMember(Alias = "avatarId", Order = 1)]
    public string AvatarId { get; set; } = string.Empty;

    [YamlMember(Alias = "fileName", Order = 2)]
    public string FileName { get; set; } = string.Empty;

    [YamlMember(Alias = "contentType", Order = 3)]
    public string ContentType { get; set; } = string.Empty;

    [YamlMember(Alias = "updatedAtUtc", Order = 4)]
    public DateTime? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Stored as given; Normalize neither sorts by it nor renumbers it, so list order and this
    /// value can disagree.
    /// </summary>
    [YamlMember(Alias = "sortOrder", Order = 5)]
    public int SortOrder { get; set; }

    [YamlMember(Alias = "previewUrlsBySize", Order = 6)]
    public Dictionary<string, string> PreviewUrlsBySize { get; set; } = new(StringComparer.Ordinal);
}
