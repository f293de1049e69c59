/*
 * Keeps the enabled flags of built-in skills in built-in-skills.yaml, in the frontend config
 * directory supplied by the vault service. One semaphore lets only one load or write run at a time
 * within this singleton, so two updates cannot lose each other's entry. A write reads the current
 * file, changes one entry, and rewrites the whole document through a temporary file that is then
 * moved over the target. Loading treats a missing or unreadable file as holding no entries, which
 * callers read as every skill enabled.
 */
using Volo.Abp;
using Volo.Abp.DependencyInjection;

using Microsoft.Extensions.Logging;
using System.Text;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

public sealed class BuiltInSkillAvailabilityStore : IBuiltInSkillAvailabilityStore, ISingletonDependency
{
    /// <summary>
    /// Written into every saved document. Reading ignores it.
    /// </summary>
    private const string CurrentSchemaVersion = "1.0";
    private const string FileName = "built-in-skills.yaml";

    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);
    /// <summary>
    /// Unknown keys in the file are ignored rather than failing the load. The camelCase convention
    /// maps the properties to schemaVersion, skills and enabled.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    /// <summary>
    /// Count of 1, so at most one load or write runs at a time, across both the async methods and
    /// the synchronous one.
    /// </summary>
    private readonly SemaphoreSlim _gate;

    private ISystemManagedVaultService _systemManagedVaultService;
    private ILogger<BuiltInSkillAvailabilityStore> _logger;

    public BuiltInSkillAvailabilityStore(ISystemManagedVaultService systemManagedVaultService, ILogger<BuiltInSkillAvailabilityStore> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
        _gate = new SemaphoreSlim(1, 1);
    }

    public async Task<IReadOnlyDictionary<string, bool>> LoadEntriesAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            string filePath = await GetConfigFilePathAsync(cancellationToken);
            return ReadEntriesForLoad(filePath);
        }
        finally
        {
            _gate.Release();
        }
    }

    // Synchronous twin of LoadEntriesAsync: blocks on the same gate and reads
    // through the synchronous vault path. For sync callers that cannot await.
    public IReadOnlyDictionary<string, bool> LoadEntries()
    {
        _gate.Wait();
        try
        {
            // Unlike GetConfigFilePathAsync, this only builds the path and does not ensure the
            // directory exists. A missing file then reads as no entries.
            string filePath = Path.Combine(_systemManagedVaultService.GetFrontendConfigDirectoryPhysicalPath(), FileName);
            return ReadEntriesForLoad(filePath);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SetEntryAsync(string slug, bool enabled, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            string filePath = await GetConfigFilePathAsync(cancellationToken);
            // Unlike loads, an IOException here propagates to the caller. Only YAML errors are
            // tolerated.
            Dictionary<string, bool> entries = ReadEntriesForWrite(filePath);
            // The lookup ignores case, so asking for "Foo" when "foo" is stored with the same
            // value writes nothing.
            if (entries.TryGetValue(slug, out bool current) && current == enabled)
            {
                return;
            }

            // Assigning to an existing key keeps the spelling already stored, so updating "Foo"
            // when "foo" exists rewrites the "foo" entry.
            entries[slug] = enabled;

            // The temp file is created beside the target, so the directory must exist first.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            // A unique name for each write keeps leftover temp files from clashing with a new one.
            string tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
            try
            {
                string payload = YamlSerializer.Serialize(CreateDocument(entries)).TrimEnd() + Environment.NewLine;
                await File.WriteAllTextAsync(tempPath, payload, Utf8NoBom, cancellationToken);
                // The target is only ever replaced by a fully written file, never written in
                // place.
                File.Move(tempPath, filePath, overwrite: true);
            }
            catch
            {
                // Removes the temp file on any failure, including cancellation, and then rethrows
                // the original error.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> GetConfigFilePathAsync(CancellationToken cancellationToken)
    {
        // The vault service ensures the directory exists before the path is built.
        string directoryPath = (await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken)).DirectoryPath;
        return Path.Combine(directoryPath, FileName);
    }

    // Write path: a corrupt file degrades to "every built-in skill enabled" so the
    // next save can overwrite it instead of failing.
    private Dictionary<string, bool> ReadEntriesForWrite(string filePath)
    {
        try
        {
            return ReadEntries(filePath);
        }
        catch (YamlException ex)
        {
            _logger.LogWarning(ex, "Replacing unreadable built-in skill availability file at '{Path}'.", filePath);
            // After a corrupt file, the next save writes only the new entry, so every earlier
            // entry is dropped.
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
    }

    // Read path (availability query / catalog projection): a corrupt or unreadable
    // file must not take the enabled-only filter down with it, so it also degrades
    // to "every built-in skill enabled".
    private Dictionary<string, bool> ReadEntriesForLoad(string filePath)
    {
        try
        {
            return ReadEntries(filePath);
        }
        catch (Exception ex) when (ex is IOException or YamlException)
        {
            _logger.LogWarning(ex, "Ignored built-in skill availability file at '{Path}'. Every built-in skill reads as enabled.", filePath);
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private static Dictionary<string, bool> ReadEntries(string filePath)
    {
        // Keys compare without case, matching the catalog lookup in the service.
        Dictionary<string, bool> entries = new(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(filePath))
        {
            return entries;
        }

        string content = File.ReadAllText(filePath, Encoding.UTF8);
        BuiltInSkillAvailabilityDocument? document = YamlDeserializer.Deserialize<BuiltInSkillAvailabilityDocument>(content);
        // A file without a skills mapping, or one that deserializes to nothing, counts as no
        // entries.
        if (document?.Skills is null)
        {
            return entries;
        }

        foreach ((string rawSlug, BuiltInSkillAvailabilityEntry? entry) in document.Skills)
        {
            string slug = rawSlug?.Trim() ?? string.Empty;
            // Entries with a blank slug or no enabled value are skipped, so those skills read as
            // enabled.
            if (string.IsNullOrEmpty(slug) || entry?.Enabled is null)
            {
                continue;
            }

            entries[slug] = entry.Enabled.Value;
        }

        return entries;
    }

    private static BuiltInSkillAvailabilityDocument CreateDocument(IReadOnlyDictionary<string, bool> entries)
    {
        return new BuiltInSkillAvailabilityDocument
        {
            SchemaVersion = CurrentSchemaVersion,
            Skills = entries
                .OrderBy(entry => entry.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    entry => entry.Key,
                    entry => new BuiltInSkillAvailabilityEntry { Enabled = entry.Value },
                    StringComparer.OrdinalIgnoreCase),
        };
    }

    private sealed class BuiltInSkillAvailabilityDocument
    {
        public string? SchemaVersion { get; set; }
        public Dictionary<string, BuiltInSkillAvailabilityEntry> Skills { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    }

    private sealed class BuiltInSkillAvailabilityEntry
    {
        /// <summary>
        /// Nullable, so an entry without an enabled key is told apart from false and skipped on
        /// read.
        /// </summary>
        public bool? Enabled { get; set; }
    }
}
