using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.SaveMigration;

public sealed record LegacySaveMigrationResult(SaveLayout Layout, IReadOnlyList<string> MovedPaths);

/// <summary>
/// Older versions kept a save's folders directly under the data root ("./data/messages" and so
/// on). Before the host starts, this moves each of them into the active save, where the layout
/// now looks for them, and initializes the save. It runs once a data root per process; later
/// calls return the first result.
/// </summary>
public static class LegacySaveMigrationStartupTask
{
    // Folders of the old data root that belong to a save's data folder.
    private static readonly string[] LegacyDataEntries =
    [
        "messages",
        "images",
        "historical-timeline",
        "hero-history",
        "hero-execution-statistics",
        "orleans",
        "token-monitor"
    ];

    // Folders of the old data root that belong to a save's config folder.
    private static readonly string[] LegacyConfigEntries = ["quavazo-statistics"];

    private static readonly object Gate = new();
    private static readonly Dictionary<string, LegacySaveMigrationResult> Results = new(StringComparer.Ordinal);

    public static LegacySaveMigrationResult Run(IConfiguration configuration, ILogger? logger)
    {
        var layout = SaveLayoutResolver.Resolve(configuration, logger);
        lock (Gate)
        {
            if (Results.TryGetValue(layout.SystemDataRootPath, out var done))
            {
                return done;
            }

            var moved = new List<string>();
            foreach (var entry in LegacyDataEntries)
            {
                MoveIfLegacy(Path.Combine(layout.SystemDataRootPath, entry), layout.ResolveDataPath(entry), moved, logger);
            }

            foreach (var entry in LegacyConfigEntries)
            {
                MoveIfLegacy(Path.Combine(layout.SystemDataRootPath, entry), layout.ResolveConfigPath(entry), moved, logger);
            }

            var result = new LegacySaveMigrationResult(SaveLayoutResolver.EnsureInitialized(configuration, logger), moved);
            Results[layout.SystemDataRootPath] = result;
            return result;
        }
    }

    // A folder is moved only when the save has none of that name yet, so data already in the save
    // is never overwritten and a second run moves nothing.
    private static void MoveIfLegacy(string legacyPath, string savePath, List<string> moved, ILogger? logger)
    {
        if (!Directory.Exists(legacyPath) || Directory.Exists(savePath) || File.Exists(savePath))
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(savePath)!);
        Directory.Move(legacyPath, savePath);
        moved.Add(savePath);
        logger?.LogInformation("Moved legacy save folder {LegacyPath} to {SavePath}", legacyPath, savePath);
    }
}
