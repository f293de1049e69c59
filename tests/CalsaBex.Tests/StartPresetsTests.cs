/*
 * Reads a snapshot from each preset provider against a new temporary data directory, where the
 * systempresets vault starts empty, and checks that this seeds the bundled presets so both
 * providers return items.
 */
using CalsaBex.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CalsaBex.Tests;

public class StartPresetsTests
{
    [Fact]
    public async Task Bundled_presets_are_seeded_into_an_empty_systempresets_vault_and_pass_both_providers()
    {
        var root = Directory.CreateTempSubdirectory("start-presets").FullName;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DataDir"] = Path.Combine(root, "data") })
            .Build();
        var vaults = new SystemManagedVaultService(configuration, new VaultRegistryStore(configuration, TimeProvider.System));

        var agentClis = await new HeroAgentCliPresetProvider(vaults, new HeroAgentCliPresetValidator(), NullLogger<HeroAgentCliPresetProvider>.Instance).GetSnapshotAsync();
        var professions = await new HeroPrimaryProfessionPresetProvider(vaults, new HeroPrimaryProfessionPresetValidator(), NullLogger<HeroPrimaryProfessionPresetProvider>.Instance).GetSnapshotAsync();

        Assert.NotEmpty(agentClis.Items);
        Assert.NotEmpty(professions.Items);

        // Editing the seeded file and then ensuring the vault again checks that a later ensure
        // leaves a preset file already on disk as it is.
        File.WriteAllText(professions.FilePath, "edited");
        await vaults.EnsureSystemManagedVaultAsync("systempresets");
        Assert.Equal("edited", File.ReadAllText(professions.FilePath));
    }
}
