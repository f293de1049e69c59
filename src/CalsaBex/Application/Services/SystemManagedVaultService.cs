/*
 * Resolves every vault path through the save layout again on each call. Ensuring one vault runs
 * three steps in order: it creates the folder for built-ins only, seeds presets for the system
 * presets vault, then upserts a registry entry of the system-managed type. The bootstrap call
 * ensures only the three built-ins. The full call also ensures the configured directories, one at
 * a time. Built-ins are listed first, so an entry whose id repeats a built-in one, ignoring case,
 * is dropped.
 */
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps the system-managed vaults: the project data, personal data and system presets vaults
/// under the save layout, and the folders listed under SystemManagedVaults:AdditionalDirectories.
/// Ensuring a vault creates its built-in folder and upserts its registry entry; the system presets
/// vault also gets the bundled preset files it lacks.
/// </summary>
public sealed class SystemManagedVaultService : ISystemManagedVaultService
{
    /// <summary>
    /// Each child of this section is read for its Id, Name and PhysicalPath keys.
    /// </summary>
    private const string AdditionalDirectoriesSection = "SystemManagedVaults:AdditionalDirectories";
    private const string VaultsFolderName = "vaults";
    private const string FrontendConfigFolderName = "frontend-config";
    private const string FrontendConfigFileName = "config.yaml";
    private const string ScheduledPlansFolderName = "scheduled-plans";
    /// <summary>
    /// Resolved against AppContext.BaseDirectory, the program's own folder.
    /// </summary>
    private const string BundledSystemPresetsFolder = "Resources/SystemPresets";

    private readonly IConfiguration _configuration;
    private readonly IVaultRegistryStore _vaultRegistryStore;

    public SystemManagedVaultService(IConfiguration configuration, IVaultRegistryStore vaultRegistryStore)
    {
        _configuration = configuration;
        _vaultRegistryStore = vaultRegistryStore;
    }

    /// <summary>
    /// Project and personal data live under the data path, while system presets use the system data
    /// path.
    /// </summary>
    public string GetProjectDataVaultPhysicalPath() =>
        Layout().ResolveDataPath(VaultsFolderName, SystemManagedVaultConstants.ProjectDataVaultId);

    /// <summary>
    /// BuiltIns always lists this id, so the null-forgiving operator holds.
    /// </summary>
    public Task<VaultRegistryEntry> EnsureProjectDataVaultAsync(CancellationToken cancellationToken = default) =>
        EnsureAsync(BuiltIn(SystemManagedVaultConstants.ProjectDataVaultId)!, cancellationToken);

    public string GetPersonalDataVaultPhysicalPath() =>
        Layout().ResolveDataPath(VaultsFolderName, SystemManagedVaultConstants.PersonalDataVaultId);

    public Task<VaultRegistryEntry> EnsurePersonalDataVaultAsync(CancellationToken cancellationToken = default) =>
        EnsureAsync(BuiltIn(SystemManagedVaultConstants.PersonalDataVaultId)!, cancellationToken);

    /// <summary>
    /// Trims the id and ignores case, and covers both built-ins and configured directories.
    /// </summary>
    public bool IsSystemManagedVaultId(string id) => Find(id) is not null;

    /// <summary>
    /// Returns null for an id that names no system-managed vault; callers check for that.
    /// </summary>
    public async Task<VaultRegistryEntry> EnsureSystemManagedVaultAsync(
        string id,
        CancellationToken cancellationToken = default)
    {
        var descriptor = Find(id);
        return descriptor is null ? null! : await EnsureAsync(descriptor, cancellationToken);
    }

    public Task<IReadOnlyList<VaultRegistryEntry>> EnsureBootstrapSystemManagedVaultsAsync(
        CancellationToken cancellationToken = default) =>
        EnsureManyAsync(BuiltIns(), cancellationToken);

    /// <summary>
    /// Built-ins come first, so EnsureManyAsync keeps them over any configured entry with the same
    /// id.
    /// </summary>
    public Task<IReadOnlyList<VaultRegistryEntry>> EnsureAllSystemManagedVaultsAsync(CancellationToken cancellationToken = default) =>
        EnsureManyAsync([.. BuiltIns(), .. AdditionalDirectories()], cancellationToken);

    public string GetFrontendConfigDirectoryPhysicalPath() => Layout().ResolveConfigPath(FrontendConfigFolderName);

    public Task<FrontendConfigDirectoryInfo> EnsureFrontendConfigDirectoryAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // CreateDirectory leaves an existing folder as it is and returns its absolute path. Only
        // the config file's path is built; the file itself is not created.
        var directory = Directory.CreateDirectory(GetFrontendConfigDirectoryPhysicalPath()).FullName;
        return Task.FromResult(new FrontendConfigDirectoryInfo(directory, Path.Combine(directory, FrontendConfigFileName)));
    }

    public string GetScheduledPlansDirectoryPhysicalPath() => Layout().ResolveDataPath(ScheduledPlansFolderName);

    public Task<ScheduledPlansDirectoryInfo> EnsureScheduledPlansDirectoryAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new ScheduledPlansDirectoryInfo(
            Directory.CreateDirectory(GetScheduledPlansDirectoryPhysicalPath()).FullName));
    }

    /// <summary>
    /// Called on every path lookup; the service stores no layout of its own.
    /// </summary>
    private SaveLayout Layout() => SaveLayoutResolver.EnsureInitialized(_configuration);

    private List<VaultDescriptor> BuiltIns() =>
    [
        new(SystemManagedVaultConstants.ProjectDataVaultId, "Project Data", GetProjectDataVaultPhysicalPath(), true),
        new(SystemManagedVaultConstants.PersonalDataVaultId, "Personal Data", GetPersonalDataVaultPhysicalPath(), true),
        new(SystemManagedVaultConstants.SystemPresetsVaultId, "System Presets",
            Layout().ResolveSystemDataPath(VaultsFolderName, SystemManagedVaultConstants.SystemPresetsVaultId), true),
    ];

    /// <summary>
    /// Rebuilds the three built-in descriptors each time and compares ids ignoring case.
    /// </summary>
    private VaultDescriptor? BuiltIn(string id) =>
        BuiltIns().FirstOrDefault(descriptor => string.Equals(descriptor.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Configured folders (added at startup for logs and task option groups) are registered as
    /// they are; entries missing an id or an absolute path are skipped.
    /// </summary>
    private List<VaultDescriptor> AdditionalDirectories() =>
        _configuration.GetSection(AdditionalDirectoriesSection)
            .GetChildren()
            .Select(section => (Id: section["Id"]?.Trim(), Name: section["Name"]?.Trim(), Path: section["PhysicalPath"]?.Trim()))
            .Where(item => !string.IsNullOrEmpty(item.Id) && !string.IsNullOrEmpty(item.Path) && System.IO.Path.IsPathRooted(item.Path))
            .Select(item => new VaultDescriptor(item.Id!, string.IsNullOrEmpty(item.Name) ? item.Id! : item.Name, System.IO.Path.GetFullPath(item.Path!), false))
            .ToList();

    private VaultDescriptor? Find(string? id)
    {
        var trimmed = id?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        // Built-ins are checked first, so a configured entry reusing a built-in id is never
        // returned.
        return BuiltIn(trimmed)
            ?? AdditionalDirectories().FirstOrDefault(descriptor => string.Equals(descriptor.Id, trimmed, StringComparison.OrdinalIgnoreCase));
    }

    private async Task<IReadOnlyList<VaultRegistryEntry>> EnsureManyAsync(
        IEnumerable<VaultDescriptor> descriptors,
        CancellationToken cancellationToken)
    {
        var entries = new List<VaultRegistryEntry>();
        // Keeps the first descriptor per id, ignoring case. Vaults are ensured one after another,
        // and the returned list follows the same order.
        foreach (var descriptor in descriptors.DistinctBy(descriptor => descriptor.Id, StringComparer.OrdinalIgnoreCase))
        {
            entries.Add(await EnsureAsync(descriptor, cancellationToken));
        }

        return entries;
    }

    private async Task<VaultRegistryEntry> EnsureAsync(VaultDescriptor descriptor, CancellationToken cancellationToken)
    {
        // False for configured directories: they are registered at their path, but their folder is
        // not created here.
        if (descriptor.CreateFolder)
        {
            Directory.CreateDirectory(descriptor.PhysicalPath);
        }

        // Seeding runs on every ensure of this vault, after its folder exists, so presets that
        // later disappear from the vault are copied back.
        if (string.Equals(descriptor.Id, SystemManagedVaultConstants.SystemPresetsVaultId, StringComparison.OrdinalIgnoreCase))
        {
            SeedBundledSystemPresets(descriptor.PhysicalPath);
        }

        // An existing entry with this id is updated to the current name, type and path rather than
        // added twice.
        var result = await _vaultRegistryStore.UpsertSystemAsync(
            descriptor.Id,
            descriptor.Name,
            SystemManagedVaultConstants.SystemManagedVaultType,
            descriptor.PhysicalPath,
            cancellationToken);
        return result.Entry;
    }

    /// <summary>
    /// Copies each preset file shipped beside the program that the vault lacks; files already in
    /// the vault, edited or not, are kept.
    /// </summary>
    private static void SeedBundledSystemPresets(string vaultPath)
    {
        var bundled = Path.Combine(AppContext.BaseDirectory, BundledSystemPresetsFolder);
        if (!Directory.Exists(bundled))
        {
            return;
        }

        foreach (var source in Directory.EnumerateFiles(bundled, "*", SearchOption.AllDirectories))
        {
            // The layout of subfolders is kept: bundled "a/b.yaml" becomes "a/b.yaml" inside the
            // vault.
            var target = Path.Combine(vaultPath, Path.GetRelativePath(bundled, source));
            if (!File.Exists(target))
            {
                // Creates any missing subfolders before copying, since File.Copy does not create
                // them.
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(source, target);
            }
        }
    }

    /// <summary>
    /// CreateFolder is true only for the three built-in vaults.
    /// </summary>
    private sealed record VaultDescriptor(string Id, string Name, string PhysicalPath, bool CreateFolder);
}
