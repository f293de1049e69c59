/*
 * Checks that the frontend config store normalizes a short interface language code when it saves
 * it, and that the saved value also decides the AI language. The store gets a config-builder with
 * no keys, a vault stub that supplies only folders under a temp root, and a no-op logger, so its
 * data lives only in that temp folder.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CalsaBex.Tests;

public class AppSessionTests
{
    /// <summary>Only the frontend config folder is served; the store needs nothing else here.</summary>
    private sealed class ConfigFolderVaults(string root) : ISystemManagedVaultService
    {
        public string GetFrontendConfigDirectoryPhysicalPath() => Path.Combine(root, "frontend-config");
        public Task<FrontendConfigDirectoryInfo> EnsureFrontendConfigDirectoryAsync(CancellationToken cancellationToken = default)
        {
            // Directory.CreateDirectory succeeds when the folder already exists, so repeated
            // Ensure calls return the same path without error.
            var directory = Directory.CreateDirectory(GetFrontendConfigDirectoryPhysicalPath()).FullName;
            return Task.FromResult(new FrontendConfigDirectoryInfo(directory, Path.Combine(directory, "config.yaml")));
        }
        public string GetProjectDataVaultPhysicalPath() => Path.Combine(root, "project-data");
        public string GetPersonalDataVaultPhysicalPath() => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsureProjectDataVaultAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsurePersonalDataVaultAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public bool IsSystemManagedVaultId(string id) => throw new NotSupportedException();
        public Task<VaultRegistryEntry> EnsureSystemManagedVaultAsync(string id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<VaultRegistryEntry>> EnsureBootstrapSystemManagedVaultsAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<VaultRegistryEntry>> EnsureAllSystemManagedVaultsAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public string GetScheduledPlansDirectoryPhysicalPath() => throw new NotSupportedException();
        public Task<ScheduledPlansDirectoryInfo> EnsureScheduledPlansDirectoryAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    [Fact]
    public async Task FrontendConfig_saved_interface_language_is_read_back_and_drives_the_ai_language()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var store = new FrontendConfigStore(
            new ConfigurationBuilder().Build(),
            new ConfigFolderVaults(root),
            NullLogger<FrontendConfigStore>.Instance);

        // Only UiLanguage is set in the request; "zh" is the short form the store is expected to
        // widen.
        await store.UpdateAsync(new UpdateFrontendConfigRequestDto { UiLanguage = "zh" });

        var stored = await store.GetAsync();
        // The value read back is "zh-CN", not the "zh" that was sent, so normalization happens on
        // save or on read.
        Assert.Equal("zh-CN", stored.Snapshot!.UiLanguage);
        // With no separate AI language stored, the effective AI language follows the saved
        // interface language.
        Assert.Equal("zh-CN", await store.GetEffectiveAiLanguageAsync());
    }
}
