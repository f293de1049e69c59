/*
 * Loads the main profession presets from a YAML file in the "systempresets" system-managed vault
 * and caches the validated result for the life of the provider. GetSnapshotAsync returns the
 * cached snapshot, and on first use it loads the snapshot under a one-slot semaphore.
 * LoadSnapshotAsync resolves the vault, reads the file, deserializes it into entry documents and
 * passes them to the validator, which maps them to configuration records. A failed load leaves the
 * cache empty, so a later call tries the load again.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Configuration;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.Services;

public sealed class HeroPrimaryProfessionPresetProvider : IHeroPrimaryProfessionPresetProvider
{
    public const string MainProfessionPresetFileName = "main-professions.yaml";
    /// <summary>
    /// YAML keys with no matching property are skipped instead of failing the parse. One static
    /// deserializer is shared by all instances.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .IgnoreUnmatchedProperties()
        .Build();

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly HeroPrimaryProfessionPresetValidator _validator;
    private readonly ILogger<HeroPrimaryProfessionPresetProvider> _logger;
    /// <summary>
    /// Lets only one load run at a time, so concurrent first callers do not read and parse the file
    /// twice.
    /// </summary>
    private readonly SemaphoreSlim _snapshotLock;
    private HeroPrimaryProfessionPresetSnapshot? _snapshot;

    public HeroPrimaryProfessionPresetProvider(
        ISystemManagedVaultService systemManagedVaultService,
        HeroPrimaryProfessionPresetValidator validator,
        ILogger<HeroPrimaryProfessionPresetProvider> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _validator = validator;
        _logger = logger;
        _snapshotLock = new SemaphoreSlim(1, 1);
    }

    public async Task<HeroPrimaryProfessionPresetSnapshot> GetSnapshotAsync(
        CancellationToken cancellationToken = default)
    {
        // This fast path skips the lock once a snapshot exists. The second check inside the lock
        // covers callers that queued while another caller was loading.
        if (_snapshot is not null)
        {
            return _snapshot;
        }

        await _snapshotLock.WaitAsync(cancellationToken);
        try
        {
            if (_snapshot is not null)
            {
                return _snapshot;
            }

            _snapshot = await LoadSnapshotAsync(cancellationToken);
            return _snapshot;
        }
        finally
        {
            // Released in finally so an exception from the load cannot leave the semaphore held
            // and block every later caller.
            _snapshotLock.Release();
        }
    }

    private async Task<HeroPrimaryProfessionPresetSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken)
    {
        var registryEntry = await _systemManagedVaultService.EnsureSystemManagedVaultAsync(
            "systempresets",
            cancellationToken);
        if (registryEntry is null)
        {
            throw new InvalidOperationException(
                "System-managed vault 'systempresets' is not registered.");
        }

        var presetFilePath = Path.Combine(registryEntry.PhysicalPath, MainProfessionPresetFileName);
        if (!File.Exists(presetFilePath))
        {
            throw new FileNotFoundException(
                $"Main profession preset file '{presetFilePath}' was not found.",
                presetFilePath);
        }

        List<HeroPrimaryProfessionPresetEntryDocument>? documents;
        IReadOnlyList<HeroPrimaryProfessionSettingConfiguration> professions;
        try
        {
            var yaml = await File.ReadAllTextAsync(presetFilePath, cancellationToken);
            // If the YAML yields no list, the null result reaches the validator, which rejects it
            // as missing. Only YAML parse errors are wrapped here; file read errors propagate
            // unchanged.
            documents = YamlDeserializer.Deserialize<List<HeroPrimaryProfessionPresetEntryDocument>>(yaml);
        }
        catch (YamlException ex)
        {
            throw new InvalidOperationException(
                $"Failed to parse main profession preset file '{presetFilePath}': {ex.Message}",
                ex);
        }

        // The file path is passed as the source, so validation messages name both the file and the
        // entry, e.g. ".../main-professions.yaml:mage:SortOrder is required."
        professions = _validator.ValidateAndMap(presetFilePath, documents);
        _logger.LogInformation(
            "Loaded {PrimaryProfessionCount} main profession presets from '{PresetFilePath}'.",
            professions.Count,
            presetFilePath);

        return new HeroPrimaryProfessionPresetSnapshot(
            presetFilePath,
            professions);
    }
}

/// <summary>
/// All members are nullable so the validator can tell a missing YAML key from a supplied value and
/// apply its own defaults and required checks.
/// </summary>
public sealed class HeroPrimaryProfessionPresetEntryDocument
{
    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? Family { get; set; }

    public string? Summary { get; set; }

    public string? Icon { get; set; }

    public string? SourceLabel { get; set; }

    public string? ProviderType { get; set; }

    public int? SortOrder { get; set; }

    public bool? DefaultEnabled { get; set; }

    public bool? IsBeta { get; set; }

    public Dictionary<string, string>? DefaultParameters { get; set; }
}
