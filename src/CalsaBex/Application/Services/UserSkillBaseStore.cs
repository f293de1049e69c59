using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// A user-added skill base: its id, physical path, display label, the time it was added and the folders excluded from discovery.
/// </summary>
/// <param name="ExcludedFolders">
/// Folder paths within this base (relative to the base root) that skill discovery must not descend into.
/// Null or empty (the default) means no folder of this base is excluded.
/// </param>
public sealed record UserSkillBaseRecord(string Id, string Path, string Label, DateTimeOffset AddedAtUtc, IReadOnlyList<string>? ExcludedFolders = null);

/// <summary>The persisted user skill base configuration plus its user-made enable / disable decisions.</summary>
/// <param name="GlobalStates">
/// Enable / disable decisions for skills inside user skill bases, keyed by "baseId/slug". A missing key means the default:
/// enabled.
/// </param>
public sealed record UserSkillBaseSettings(
    IReadOnlyList<UserSkillBaseRecord> Bases,
    IReadOnlyDictionary<string, bool> GlobalStates)
{
    /// <summary>The state used when no configuration has ever been persisted.</summary>
    public static UserSkillBaseSettings Empty { get; } = new(
        Array.Empty<UserSkillBaseRecord>(),
        new Dictionary<string, bool>(StringComparer.Ordinal));
}

/// <summary>
/// Raised when a mutation targets the user skill bases file while it is present but cannot be parsed. Loading
/// (<see cref="IUserSkillBaseStore.LoadAsync"/>) degrades to defaults instead, so the picker stays usable; mutations refuse to
/// overwrite a file they could not parse.
/// </summary>
public sealed class UserSkillBaseStoreUnreadableException : InvalidOperationException
{
    /// <param name="message">The failure message surfaced to the operator.</param>
    public UserSkillBaseStoreUnreadableException(string message) : base(message)
    {
    }
}

/// <summary>
/// File-backed store for user skill base configuration (<c>user-skill-bases.yaml</c>) in the frontend config directory.
/// The file is parsed only through a private typed projection built on YamlDotNet.
/// </summary>
public sealed class UserSkillBaseStore : IUserSkillBaseStore
{
    /// <summary>
    /// The file is written without a byte order mark. On read, UTF-8 detection also accepts a file
    /// that has one.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// YAML projection used read-side. CamelCase maps the YAML keys onto the projection's properties
    /// (<c>bases</c> → <c>Bases</c>, <c>skills</c> → <c>Skills</c>); unmatched keys are ignored.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// YAML projection used write-side. CamelCase keeps the file's keys; null values are omitted, so absent exclude lists
    /// are not written.
    /// </summary>
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<UserSkillBaseStore> _logger;
    /// <summary>
    /// One gate serializes every read and mutation on this instance, so each read, change and write
    /// runs as a single step. It does not coordinate with other instances or processes.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Always written on save, but never checked on read.
    /// </summary>
    internal const string CurrentSchemaVersion = "1.0";
    internal const string FileName = "user-skill-bases.yaml";

    /// <summary>The on-disk shape of the user skill bases file: <c>schemaVersion</c>, ordered <c>bases</c> list, <c>skills</c> state map.</summary>
    private sealed class UserSkillBaseDocument
    {
        public string? SchemaVersion { get; set; }
        public List<UserSkillBaseEntry> Bases { get; set; } = new();
        public Dictionary<string, UserSkillStateEntry?> Skills { get; set; } =
            new(StringComparer.Ordinal);
    }

    private sealed class UserSkillBaseEntry
    {
        public string? Id { get; set; }
        public string? Path { get; set; }
        public string? Label { get; set; }
        public string? AddedAtUtc { get; set; }

        /// <summary>Relative folder paths (within this base) excluded from skill discovery; absent / empty means no exclusions.</summary>
        public List<string>? ExcludedFolders { get; set; }
    }

    /// <summary>
    /// A skill's projected state. <c>Enabled</c> is nullable; a null state is ignored on read and leaves the default (enabled) in place.
    /// </summary>
    private sealed class UserSkillStateEntry
    {
        public bool? Enabled { get; set; }
    }

    /// <param name="systemManagedVaultService">The service supplying the frontend config directory that holds the file.</param>
    /// <param name="logger">The logger used to report an unreadable file.</param>
    public UserSkillBaseStore(ISystemManagedVaultService systemManagedVaultService, ILogger<UserSkillBaseStore> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    /// <summary>
    /// Synchronous read. Any read / parse failure degrades to <see cref="UserSkillBaseSettings.Empty"/>; mutation paths refuse to
    /// overwrite an unreadable document instead. A base missing a valid timestamp reads as the Unix epoch and a missing exclude
    /// list means no folder exclusions.
    /// </summary>
    public UserSkillBaseSettings Load()
    {
        // This is a blocking wait on the same gate the async methods use. It uses the physical
        // path getter and does not ensure the directory exists, so a missing file reads as Empty.
        _gate.Wait();
        try
        {
            var configDir = _systemManagedVaultService.GetFrontendConfigDirectoryPhysicalPath();
            var filePath = Path.Combine(configDir, FileName);
            return ReadForLoad(filePath);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<UserSkillBaseSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var configDirectory = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
            var filePath = Path.Combine(configDirectory.DirectoryPath, FileName);
            return ReadForLoad(filePath);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task AddBaseAsync(UserSkillBaseRecord record, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(record);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            var settings = ReadForWrite(filePath);
            // Nothing here checks for duplicate ids. If the id already exists, the new base is
            // written, but on the next read only the first entry with that id survives.
            var bases = settings.Bases.Append(record).ToList();
            await WriteAsync(filePath, settings with { Bases = bases }, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<bool> RemoveBaseAsync(string baseId, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            var settings = ReadForWrite(filePath);

            // This returns before any write, so removing an unknown id leaves the file exactly as
            // it was, byte for byte.
            if (settings.Bases.All(record => !string.Equals(record.Id, baseId, StringComparison.Ordinal)))
            {
                return false;
            }

            // Drop the base's skill states with it.
            var prefix = baseId + "/";
            var globalStates = settings.GlobalStates
                .Where(entry => !entry.Key.StartsWith(prefix, StringComparison.Ordinal))
                .ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);

            var bases = settings.Bases.Where(record => !string.Equals(record.Id, baseId, StringComparison.Ordinal)).ToList();
            await WriteAsync(filePath, new UserSkillBaseSettings(bases, globalStates), cancellationToken);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<bool> SetGlobalStateAsync(string baseId, string slug, bool enabled, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            var settings = ReadForWrite(filePath);

            // The key is built the same way RemoveBaseAsync builds its prefix. A slug containing
            // "/" is still stored under this base, so it is dropped when the base is removed.
            var key = baseId + "/" + slug;
            // A missing key counts as enabled, so the value returned is the state in effect before
            // this call. When it already equals the requested state, nothing is written.
            var previous = !settings.GlobalStates.TryGetValue(key, out var stored) || stored;

            if (previous == enabled)
            {
                return previous;
            }

            // Store only disables — an enabling write REMOVES the key rather than storing `true`.
            var states = settings.GlobalStates.ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);
            if (enabled)
            {
                states.Remove(key);
            }
            else
            {
                states[key] = false;
            }

            await WriteAsync(filePath, settings with { GlobalStates = states }, cancellationToken);
            return previous;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<bool> SetExcludedFoldersAsync(string baseId, IReadOnlyList<string> folders, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(folders);

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var filePath = await GetConfigFilePathAsync(cancellationToken);
            var settings = ReadForWrite(filePath);

            var bases = settings.Bases.ToList();
            var baseIndex = bases.FindIndex(record => string.Equals(record.Id, baseId, StringComparison.Ordinal));
            if (baseIndex < 0)
            {
                return false;
            }

            // Caller passes the full desired set; store it verbatim.
            bases[baseIndex] = bases[baseIndex] with { ExcludedFolders = folders.ToArray() };
            await WriteAsync(filePath, settings with { Bases = bases }, cancellationToken);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> GetConfigFilePathAsync(CancellationToken cancellationToken)
    {
        var configDirectory = await _systemManagedVaultService.EnsureFrontendConfigDirectoryAsync(cancellationToken);
        return Path.Combine(configDirectory.DirectoryPath, FileName);
    }

    /// <summary>
    /// Only a YamlException turns into UserSkillBaseStoreUnreadableException. IO and access errors
    /// pass through to the caller unchanged. A missing file still reads as empty settings, so the
    /// first mutation creates it.
    /// </summary>
    private UserSkillBaseSettings ReadForWrite(string filePath)
    {
        try
        {
            return ReadSettings(filePath);
        }
        catch (YamlException exception)
        {
            // Never rewrite an unparsable file: that would silently destroy the user's skill base / ordering / enablement
            // decisions. Refuse the MUTATION and tell the operator to repair the file.
            _logger.LogWarning(
                exception,
                "The user skill bases file at '{Path}' cannot be parsed. The change was not written.",
                filePath);
            throw new UserSkillBaseStoreUnreadableException(
                "The skill base settings file cannot be read, so nothing was changed.");
        }
    }

    /// <summary>
    /// This path catches IO, access and YAML errors alike and returns Empty, so any caller of Load
    /// or LoadAsync always gets a settings object back.
    /// </summary>
    private UserSkillBaseSettings ReadForLoad(string filePath)
    {
        try
        {
            return ReadSettings(filePath);
        }
        catch (Exception exception) when (exception is IOException or YamlException or UnauthorizedAccessException)
        {
            // Display + load path: an unparsable / unreadable file degrades to empty settings (the picker stays usable, the
            // paired mutation path refuses to overwrite it).
            _logger.LogWarning(
                exception,
                "Ignored the user skill bases file at '{Path}'. No skill base is loaded from it.",
                filePath);
            return UserSkillBaseSettings.Empty;
        }
    }

    private static UserSkillBaseSettings ReadSettings(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return UserSkillBaseSettings.Empty;
        }

        var content = File.ReadAllText(filePath, Encoding.UTF8);
        var document = YamlDeserializer.Deserialize<UserSkillBaseDocument>(content);
        // An empty file or a document holding only comments deserializes to null, and that reads
        // as Empty rather than as an error.
        if (document is null)
        {
            return UserSkillBaseSettings.Empty;
        }

        var records = new List<UserSkillBaseRecord>();
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var entry in document.Bases ?? new List<UserSkillBaseEntry>())
        {
            // Entries with a blank id or path are skipped here, so any later save erases them from
            // the file.
            if (string.IsNullOrWhiteSpace(entry?.Id) || string.IsNullOrWhiteSpace(entry.Path))
            {
                continue;
            }

            // The first entry wins for a repeated id, and later duplicates are dropped silently.
            // Since the file is rewritten from these records, the next save removes them from
            // disk.
            if (!seenIds.Add(entry.Id))
            {
                continue;
            }

            // A missing or unparsable timestamp becomes the Unix epoch, and a value without an
            // offset is taken as UTC. On save it is written back in round-trip "O" format, for
            // example "1970-01-01T00:00:00.0000000+00:00".
            var addedAt = DateTimeOffset.TryParse(
                entry.AddedAtUtc,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out var parsed)
                ? parsed
                : DateTimeOffset.UnixEpoch;

            // Blank folder names are filtered out here, but SetExcludedFoldersAsync stores
            // whatever it is given. Any blanks saved that way disappear on the next read.
            var excludedFolders = (entry.ExcludedFolders ?? new List<string>())
                .Where(folder => !string.IsNullOrWhiteSpace(folder))
                .ToArray();
            records.Add(new UserSkillBaseRecord(entry.Id, entry.Path, entry.Label ?? string.Empty, addedAt, excludedFolders));
        }

        var globalStates = new Dictionary<string, bool>(StringComparer.Ordinal);
        foreach (var (key, entry) in document.Skills ?? new Dictionary<string, UserSkillStateEntry?>())
        {
            // Keys are trimmed on read, so " a/x " and "a/x" collapse to the same key, and the
            // later entry in the file overwrites the earlier one.
            var trimmedKey = key?.Trim();
            if (string.IsNullOrEmpty(trimmedKey))
            {
                continue;
            }

            // A null / missing Enabled value is skipped and keeps the default (enabled).
            if (entry?.Enabled is bool enabled)
            {
                globalStates[trimmedKey] = enabled;
            }
        }

        return new UserSkillBaseSettings(records, globalStates);
    }

    /// <summary>
    /// Builds the persistence projection: ordered <c>bases</c> list plus a sorted <c>skills</c> map. Excluded-folder lists are
    /// left null when absent / empty so they are not written.
    /// </summary>
    private static UserSkillBaseDocument CreateDocument(UserSkillBaseSettings settings) => new()
    {
        SchemaVersion = CurrentSchemaVersion,
        Bases = settings.Bases.Select(record => new UserSkillBaseEntry
        {
            Id = record.Id,
            Path = record.Path,
            Label = record.Label,
            AddedAtUtc = record.AddedAtUtc.ToString("O", CultureInfo.InvariantCulture),
            ExcludedFolders = record.ExcludedFolders is { Count: > 0 } excluded ? excluded.ToList() : null
        }).ToList(),
        Skills = settings.GlobalStates
            .OrderBy(entry => entry.Key, StringComparer.Ordinal)
            .ToDictionary(entry => entry.Key, entry => (UserSkillStateEntry?)new UserSkillStateEntry { Enabled = entry.Value }, StringComparer.Ordinal)
    };

    private static async Task WriteAsync(string filePath, UserSkillBaseSettings settings, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(filePath)!;
        Directory.CreateDirectory(directory);

        // Write to a unique sibling temp file and rename it over the target, so a concurrent reader never
        // observes a truncated half-write.
        var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
        try
        {
            // Trailing whitespace from the serializer is trimmed and exactly one newline is added,
            // so the file always ends with a single line break.
            var content = YamlSerializer.Serialize(CreateDocument(settings)).TrimEnd() + Environment.NewLine;
            await File.WriteAllTextAsync(tempPath, content, Utf8NoBom, cancellationToken);
            // File.Move with overwrite replaces the target in one step, so readers see either the
            // old file or the new one. If the write or the move throws, the temp file is deleted
            // and the exception is rethrown, which leaves the target untouched.
            File.Move(tempPath, filePath, overwrite: true);
        }
        catch
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            throw;
        }
    }
}
