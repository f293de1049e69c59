using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Ensures the configured shard count still matches the layout the shard file set was created with.
/// </summary>
/// <remarks>
/// Shard selection hashes the grain id modulo ShardCount, so changing ShardCount silently re-routes
/// every existing grain to a different shard file while leaving its original file stranded with its
/// old routing key. The guard persists a small manifest in the shard root on first use and refuses to
/// start when a later configuration disagrees with it.
/// </remarks>
public class SqliteGrainShardLayoutGuard
{
    internal const string ManifestFileName = "shard-layout.json";

    private static readonly JsonSerializerOptions ManifestJsonOptions = new() { WriteIndented = true };
    private readonly ILogger<SqliteGrainShardLayoutGuard> _logger;
    private readonly SqliteGrainStorageOptions _options;

    // The check reads from disk once, so it is deferred until the first shard operation rather than
    // running (and being able to throw) at factory construction time.
    private readonly Lazy<bool> _verified;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqliteGrainShardLayoutGuard"/> class.
    /// </summary>
    /// <param name="options">Orleans grain storage options.</param>
    /// <param name="logger">Logger.</param>
    public SqliteGrainShardLayoutGuard(
        IOptions<SqliteGrainStorageOptions> options,
        ILogger<SqliteGrainShardLayoutGuard> logger)
    {
        _options = options.Value;
        _logger = logger;
        // Lazy with the default thread-safe mode runs Verify once; if it throws, the exception is
        // cached and rethrown on every later call until restart.
        _verified = new Lazy<bool>(Verify);
    }

    /// <summary>
    /// Verifies the shard layout manifest, creating it on first use.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the configured ShardCount disagrees with the manifest, or the manifest is unreadable.
    /// </exception>
    public void EnsureCurrentLayout()
    {
        _ = _verified.Value;
    }

    private bool Verify()
    {
        // Created here as well because the guard can run before the factory's EnsureBaseDirectory.
        Directory.CreateDirectory(_options.ShardRootPath);

        var manifestPath = Path.Combine(_options.ShardRootPath, ManifestFileName);
        var manifest = ReadManifest(manifestPath);
        if (manifest is null)
        {
            // Absent manifest means first use, so the current ShardCount is recorded as the
            // layout; pointing at an existing shard directory whose manifest was deleted accepts
            // whatever count is configured.
            WriteManifest(manifestPath);
            _logger.LogInformation(
                "Orleans grain shard layout manifest written to {ManifestPath}: {ShardCount} shards",
                manifestPath,
                _options.ShardCount);

            return true;
        }

        // Only the count is compared; CreatedUtc is informational.
        if (manifest.ShardCount != _options.ShardCount)
        {
            throw new InvalidOperationException(
                $"Orleans grain shards at '{_options.ShardRootPath}' were created with ShardCount={manifest.ShardCount}, " +
                $"but Orleans:ShardCount is {_options.ShardCount}. Changing the shard count re-routes existing grains to different " +
                $"shard files and makes their state unreadable. Set Orleans:ShardCount back to {manifest.ShardCount}.");
        }

        return true;
    }

    private static ShardLayoutManifest? ReadManifest(string manifestPath)
    {
        // Only a missing file counts as first use; an empty or corrupt file falls through to the
        // error below.
        if (!File.Exists(manifestPath)) return null;

        try
        {
            return JsonSerializer.Deserialize<ShardLayoutManifest>(File.ReadAllText(manifestPath))
                   ?? throw new JsonException("The manifest is empty.");
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException(
                $"Orleans grain shard layout manifest '{manifestPath}' is unreadable. " +
                "Restore it, or delete it only if the shard files were created with the current ShardCount.", ex);
        }
    }

    private void WriteManifest(string manifestPath)
    {
        var manifest = new ShardLayoutManifest(_options.ShardCount, DateTime.UtcNow);

        // Write to a temp file and move it into place so a crash mid-write cannot leave a truncated manifest.
        var tempPath = $"{manifestPath}.tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(manifest, ManifestJsonOptions));
        // Overwrite replaces any temp left from an earlier crash's rename race; the move is what
        // makes the manifest appear whole.
        File.Move(tempPath, manifestPath, overwrite: true);
    }

    private sealed record ShardLayoutManifest(int ShardCount, DateTime CreatedUtc);
}
