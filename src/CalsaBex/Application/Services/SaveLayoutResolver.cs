using System.Text.Json;
using CalsaBex.Application.Contracts.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

/// <summary>
/// Resolves the save layout from ServerData:Home and DataDir. Resolve only computes paths;
/// EnsureInitialized also creates the active save's folders and its active marker.
/// </summary>
public static class SaveLayoutResolver
{
    public static SaveLayout Resolve(IConfiguration configuration, ILogger? logger = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var home = RuntimePathsOptions.ResolveConfiguredHome(configuration);
        var dataRootPath = RuntimePathResolver.ResolveDataRoot(home, configuration["DataDir"]);
        var savesRootPath = Path.Combine(
            RuntimePathResolver.ResolveRuntimeRootFromDataRoot(dataRootPath),
            RuntimePathResolver.SavesDirectoryName);
        var activeSaveDataRootPath = RuntimePathResolver.ResolveActiveSaveDataRoot(home, configuration["DataDir"]);
        var activeSaveId = Path.GetFileName(Path.GetDirectoryName(activeSaveDataRootPath)) ?? RuntimePathResolver.DefaultSaveId;
        return new SaveLayout(dataRootPath, savesRootPath, activeSaveId);
    }

    public static SaveLayout EnsureInitialized(IConfiguration configuration, ILogger? logger = null)
    {
        var layout = Resolve(configuration, logger);
        Directory.CreateDirectory(layout.SystemDataRootPath);
        Directory.CreateDirectory(layout.ActiveSaveConfigRootPath);
        Directory.CreateDirectory(layout.ActiveSaveDataRootPath);

        // The active save is the one holding the marker; the default save gets it when none has.
        var markerPath = Path.Combine(layout.ActiveSaveRootPath, RuntimePathResolver.ActiveMarkerFileName);
        if (!File.Exists(markerPath))
        {
            File.WriteAllText(markerPath, JsonSerializer.Serialize(new { saveId = layout.ActiveSaveId, activatedAtUtc = DateTime.UtcNow }));
            logger?.LogInformation("Marked save {SaveId} as active at {MarkerPath}", layout.ActiveSaveId, markerPath);
        }

        return layout;
    }
}
