using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application.Services;

/// <summary>
/// Where the program keeps its files: the system data root ("data"), and next to it the saves
/// root ("saves"), whose active save holds a "config" and a "data" folder.
/// </summary>
public sealed record SaveLayout(
    string SystemDataRootPath,
    string SavesRootPath,
    string ActiveSaveId)
{
    public string ActiveSaveRootPath => Path.Combine(SavesRootPath, ActiveSaveId);

    public string ActiveSaveConfigRootPath => Path.Combine(ActiveSaveRootPath, "config");

    public string ActiveSaveDataRootPath => Path.Combine(ActiveSaveRootPath, RuntimePathResolver.DataDirectoryName);

    public string ResolveConfigPath(params string[] parts) => Path.Combine([ActiveSaveConfigRootPath, .. parts]);

    public string ResolveDataPath(params string[] parts) => Path.Combine([ActiveSaveDataRootPath, .. parts]);

    public string ResolveSystemDataPath(params string[] parts) => Path.Combine([SystemDataRootPath, .. parts]);
}
