/*
 * Loads the AgentCLI preset list from a YAML file in the 'systempresets' system-managed vault,
 * validates it and keeps the result for the life of the provider. GetSnapshotAsync is the only
 * entry point: the first caller loads under a one-slot semaphore, and later callers get the same
 * snapshot without touching the file again. Loading resolves the vault path and reads the file. It
 * then parses it into raw entry documents and hands them to HeroAgentCliPresetValidator, which
 * throws on any bad entry. A failed load stores nothing, so the next call tries again.
 */
using Microsoft.Extensions.Logging;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

public sealed class HeroAgentCliPresetProvider : IHeroAgentCliPresetProvider
{
    public const string AgentCliPresetFileName = "agent-cli-presets.yaml";

    /// <summary>
    /// Unknown YAML keys are skipped rather than failing the parse, so extra fields in the file do
    /// not break loading.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .IgnoreUnmatchedProperties()
        .Build();

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly HeroAgentCliPresetValidator _validator;
    private readonly ILogger<HeroAgentCliPresetProvider> _logger;
    /// <summary>
    /// One-slot semaphore, so only one caller at a time can run LoadSnapshotAsync; guards writes to
    /// _snapshot.
    /// </summary>
    private readonly SemaphoreSlim _snapshotLock = new(1, 1);
    private HeroAgentCliPresetSnapshot? _snapshot;

    public HeroAgentCliPresetProvider(
        ISystemManagedVaultService systemManagedVaultService,
        HeroAgentCliPresetValidator validator,
        ILogger<HeroAgentCliPresetProvider> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _validator = validator;
        _logger = logger;
    }

    public async Task<HeroAgentCliPresetSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Fast path: once a snapshot exists it is returned without waiting on the semaphore.
        if (_snapshot != null)
        {
            return _snapshot;
        }

        await _snapshotLock.WaitAsync(cancellationToken);
        try
        {
            // Checked again because another caller may have finished loading while this one waited
            // for the semaphore.
            if (_snapshot != null)
            {
                return _snapshot;
            }

            _snapshot = await LoadSnapshotAsync(cancellationToken);
            return _snapshot;
        }
        finally
        {
            // Released in finally so a load that throws does not leave later callers blocked
            // forever.
            _snapshotLock.Release();
        }
    }

    private async Task<HeroAgentCliPresetSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken)
    {
        var vaultEntry = await _systemManagedVaultService.EnsureSystemManagedVaultAsync(
            "systempresets",
            cancellationToken);
        if (vaultEntry == null)
        {
            throw new InvalidOperationException(
                "System-managed vault 'systempresets' is not registered.");
        }

        var filePath = Path.Combine(vaultEntry.PhysicalPath, AgentCliPresetFileName);
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException(
                $"AgentCLI preset file '{filePath}' was not found.",
                filePath);
        }

        List<HeroAgentCliPresetEntryDocument>? documents;
        try
        {
            var content = await File.ReadAllTextAsync(filePath, cancellationToken);
            // The file is expected to be a top-level YAML sequence of entries; a null result is
            // rejected by the validator as a missing list.
            documents = YamlDeserializer.Deserialize<List<HeroAgentCliPresetEntryDocument>>(content);
        }
        catch (YamlException ex)
        {
            throw new InvalidOperationException(
                $"Failed to parse AgentCLI preset file '{filePath}': {ex.Message}",
                ex);
        }

        // Throws InvalidOperationException on the first invalid entry, an empty list, or a
        // duplicate id or family; the file path is used as the prefix of each message.
        var agentClis = _validator.ValidateAndMap(filePath, documents);

        _logger.LogInformation(
            "Loaded {AgentCliCount} AgentCLI presets from '{PresetFilePath}'.",
            agentClis.Count,
            filePath);

        return new HeroAgentCliPresetSnapshot(filePath, agentClis);
    }

}

/// <summary>
/// YAML document shape for a single HeroAgentCli preset entry.
/// Keeps raw imported documents separate from the strongly-typed configuration model.
/// </summary>
public sealed class HeroAgentCliPresetEntryDocument
{
    /// <summary>
    /// Every property is nullable so the validator can tell a key left out of the YAML from a
    /// supplied value; for example, a missing SortOrder is an error, and a missing DefaultEnabled
    /// becomes true.
    /// </summary>
    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? Family { get; set; }

    public string? Icon { get; set; }

    public string? SourceLabel { get; set; }

    public string? ProviderType { get; set; }

    public int? SortOrder { get; set; }

    public bool? DefaultEnabled { get; set; }

    public bool? IsBeta { get; set; }

    public Dictionary<string, string>? DefaultParameters { get; set; }

    public List<string>? Features { get; set; }

    public string? BuiltInSkillsReasonCode { get; set; }
}
