/*
 * Persists a PromoteSnapshot as indented web-style JSON in one file under a root directory, and
 * names an images subdirectory beside it. TryRead returns null for a missing file, unreadable JSON
 * or any schema version other than 1, so callers treat all three as "no snapshot". Write
 * serializes to a uniquely named temporary file in the same directory and then moves it over the
 * target. The two types after the store only carry image metadata.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.DTOs;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and atomically writes the local promote snapshot file.
/// </summary>
internal sealed class PromoteSnapshotStore
{
    public const string SnapshotFileName = "tallatia-promotes.json";
    public const string ImagesDirectoryName = "images";

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching; one shared
    /// instance keeps reads and writes in the same shape.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly ILogger _logger;

    public PromoteSnapshotStore(string directory, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        RootDirectory = directory;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string RootDirectory { get; }

    public string SnapshotPath => Path.Combine(RootDirectory, SnapshotFileName);

    public string ImagesDirectory => Path.Combine(RootDirectory, ImagesDirectoryName);

    /// <summary>
    /// Static so a caller can locate the directory before building a store; it passes "cache" and
    /// "promote" to the resolved layout.
    /// </summary>
    public static string ResolveDirectory(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return SaveLayoutResolver
            .Resolve(configuration, null)
            .ResolveSystemDataPath("cache", "promote");
    }

    public PromoteSnapshot? TryRead()
    {
        try
        {
            if (!File.Exists(SnapshotPath))
            {
                return null;
            }

            var snapshot = JsonSerializer.Deserialize<PromoteSnapshot>(
                File.ReadAllText(SnapshotPath),
                JsonOptions);
            // A JSON literal null also lands here and is logged as an unknown schema.
            if (snapshot is null || snapshot.SchemaVersion != 1)
            {
                _logger.LogWarning("Ignoring promote snapshot {Path}: unknown schema version", SnapshotPath);
                return null;
            }

            // Drops null entries and turns a missing list into an empty one, so callers can
            // enumerate Entries without null checks.
            snapshot.Entries = snapshot.Entries?.Where(entry => entry is not null).ToList() ?? [];
            return snapshot;
        }
        catch (Exception ex)
        {
            // Any IO or JSON failure is logged and reported as absent rather than thrown.
            _logger.LogWarning(ex, "Ignoring unreadable promote snapshot {Path}", SnapshotPath);
            return null;
        }
    }

    public void Write(PromoteSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        Directory.CreateDirectory(RootDirectory);
        // The "N" format gives 32 hex digits with no hyphens, so concurrent writers get distinct
        // temp files in the same directory as the target.
        var tempPath = Path.Combine(RootDirectory, $"{SnapshotFileName}.{Guid.NewGuid():N}.tmp");
        try
        {
            File.WriteAllText(tempPath, JsonSerializer.Serialize(snapshot, JsonOptions));
            // Replaces the target in one move, so readers of SnapshotPath do not see a
            // half-written file.
            File.Move(tempPath, SnapshotPath, overwrite: true);
        }
        finally
        {
            // After a successful move the temp path no longer exists, so this only clears
            // leftovers of a failed write; that exception still propagates.
            TryDelete(tempPath);
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Best-effort cleanup for an unpublished temporary file.
        }
    }
}

/// <summary>
/// Metadata of a locally stored promote image.
/// </summary>
internal sealed class PromoteSnapshotImage
{
    public string Key { get; set; } = string.Empty;

    public string File { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public long Bytes { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }
}

/// <summary>
/// Source and pixel size of a promote image.
/// </summary>
internal sealed record PromoteImageDescriptor(string Src, int Width, int Height);
