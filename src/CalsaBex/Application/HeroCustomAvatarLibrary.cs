using System.Collections.Concurrent;
using System.Text.Json;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application;

/// <summary>
/// The uploaded custom avatar stored for the shared library: its id, the uploaded file name, the
/// stored content type and when it was written.
/// </summary>
public sealed record HeroCustomAvatarMetadata(string AvatarId, string FileName, string ContentType, DateTime UpdatedAtUtc);

/// <summary>
/// One stored avatar size to send: where it is on disk, its content type and the download name.
/// </summary>
public sealed record HeroCustomAvatarContentDescriptor(string PhysicalPath, string ContentType, string FileName);

/// <summary>
/// The on-disk layout of the shared custom avatar library: one folder per avatar under
/// <c>heroes/custom-avatar-library</c> of the active save's config, holding <c>metadata.json</c> and one
/// AVIF file per size (older entries hold WebP files instead).
/// </summary>
internal static class HeroCustomAvatarLibrary
{
    internal const string LegacyWebpExtension = ".webp";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> EntryLocks = new(StringComparer.OrdinalIgnoreCase);

    public static string GetLibraryRootPath(SaveLayout layout)
        => Path.Combine(layout.ActiveSaveConfigRootPath, HeroCustomAvatarStorageService.HeroRootDirectoryName, HeroCustomAvatarStorageService.SharedAvatarLibraryDirectoryName);

    public static string GetLibraryRootPath(IConfiguration configuration)
        => GetLibraryRootPath(SaveLayoutResolver.Resolve(configuration));

    public static string GetAvatarDirectoryPath(IConfiguration configuration, string avatarId)
        => Path.Combine(GetLibraryRootPath(configuration), avatarId);

    /// <summary>
    /// Null when the folder has no readable metadata file.
    /// </summary>
    public static async Task<HeroCustomAvatarMetadata?> ReadMetadataAsync(string directoryPath, CancellationToken cancellationToken)
    {
        var path = Path.Combine(directoryPath, HeroCustomAvatarStorageService.MetadataFileName);
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            await using var stream = File.OpenRead(path);
            var metadata = await JsonSerializer.DeserializeAsync<HeroCustomAvatarMetadata>(stream, JsonOptions, cancellationToken);
            return metadata is null || string.IsNullOrWhiteSpace(metadata.AvatarId) ? null : metadata;
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes a temporary file beside the metadata and moves it over, so a reader never sees half a file.
    /// </summary>
    public static async Task WriteMetadataAtomicallyAsync(string directoryPath, HeroCustomAvatarMetadata metadata, CancellationToken cancellationToken)
    {
        var path = Path.Combine(directoryPath, HeroCustomAvatarStorageService.MetadataFileName);
        var tempPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            await File.WriteAllTextAsync(tempPath, JsonSerializer.Serialize(metadata, JsonOptions), cancellationToken);
            File.Move(tempPath, path, overwrite: true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    public static bool HasValidAvifSet(string directoryPath, HeroCustomAvatarMetadata metadata)
        => string.Equals(metadata.ContentType, HeroAvatarFormat.AvifContentType, StringComparison.OrdinalIgnoreCase)
           && HeroAvatarFormat.Sizes.All(size => File.Exists(Path.Combine(directoryPath, HeroAvatarFormat.BuildSizeFileName(size))));

    public static bool HasLegacyWebpSet(string directoryPath)
        => HeroAvatarFormat.Sizes.All(size => File.Exists(Path.Combine(directoryPath, BuildLegacyWebpFileName(size))));

    public static string BuildLegacyWebpFileName(int size) => $"avatar-{size}{LegacyWebpExtension}";

    /// <summary>
    /// Serializes work on one avatar entry across the process; dispose the result to release it.
    /// </summary>
    public static async Task<IDisposable> AcquireEntryLockAsync(string avatarId, CancellationToken cancellationToken)
    {
        var gate = EntryLocks.GetOrAdd(avatarId, static _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(cancellationToken);
        return new Release(gate);
    }

    public static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A folder that cannot be removed now is left for the next cleanup.
        }
    }

    private sealed class Release(SemaphoreSlim gate) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                gate.Release();
            }
        }
    }
}
