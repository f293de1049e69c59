/*
 * Reads and writes hero avatar rotation settings as YAML in a heroes folder under the active
 * save's config root. Both operations first resolve the layout through
 * SaveLayoutResolver.EnsureInitialized, then pass the document through NormalizeDocument. Reads
 * fall back to a default document when the file is missing or its YAML fails to parse. Writes
 * stamp the current schema version and UTC time, then swap a temporary file into place.
 */
using System.Linq;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Services;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application;

/// <summary>
/// Persists avatar rotation settings for heroes in <c>heroes/avatar-rotation-settings.yaml</c>.
/// </summary>
public sealed class HeroAvatarRotationSettingsYamlStore
{
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);
    /// <summary>
    /// Keys in the file that match no property are skipped rather than failing the read.
    /// </summary>
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .IgnoreUnmatchedProperties()
        .Build();
    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .Build();

    internal const int SchemaVersion = 1;
    internal const string SettingsFileName = "avatar-rotation-settings.yaml";

    private readonly IConfiguration _configuration;
    private readonly ILogger<HeroAvatarRotationSettingsYamlStore> _logger;

    public HeroAvatarRotationSettingsYamlStore(
        IConfiguration configuration,
        ILogger<HeroAvatarRotationSettingsYamlStore> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public async Task<HeroAvatarRotationSettingsDocument> ReadAsync(CancellationToken cancellationToken = default)
    {
        var layout = SaveLayoutResolver.EnsureInitialized(_configuration);
        var settingsPath = GetSettingsPath(layout);
        // A missing file yields defaults and is not created here.
        if (!File.Exists(settingsPath))
        {
            return new HeroAvatarRotationSettingsDocument();
        }

        try
        {
            var yaml = await File.ReadAllTextAsync(settingsPath, cancellationToken);
            // An empty file can deserialize to null, which NormalizeDocument turns into a default
            // document.
            var document = YamlDeserializer.Deserialize<HeroAvatarRotationSettingsDocument>(yaml);
            return NormalizeDocument(document);
        }
        catch (YamlException ex)
        {
            _logger.LogWarning(ex, "Failed to parse hero avatar rotation settings at {SettingsPath}", settingsPath);
            return new HeroAvatarRotationSettingsDocument();
        }
    }

    public async Task WriteAsync(HeroAvatarRotationSettingsDocument document, CancellationToken cancellationToken = default)
    {
        var layout = SaveLayoutResolver.EnsureInitialized(_configuration);
        var settingsPath = GetSettingsPath(layout);
        // A non-null argument is normalized in place, so the caller's instance is changed too.
        var normalized = NormalizeDocument(document);
        // Any stored schema version is replaced with the current one, so a document read with
        // version 3 is written back as 1.
        normalized.SchemaVersion = SchemaVersion;
        normalized.UpdatedAtUtc = DateTime.UtcNow;

        Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);

        var yaml = YamlSerializer.Serialize(normalized).TrimEnd() + Environment.NewLine;
        // The temporary file sits beside the target with a unique 32-hex-digit suffix, so
        // concurrent writers do not collide before the move.
        var tempPath = $"{settingsPath}.{Guid.NewGuid():N}.tmp";

        try
        {
            await File.WriteAllTextAsync(tempPath, yaml, Utf8NoBom, cancellationToken);
            File.Move(tempPath, settingsPath, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is gone; this only removes it when
            // writing or moving failed.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private static string GetSettingsPath(SaveLayout layout)
    {
        return Path.Combine(layout.ActiveSaveConfigRootPath, "heroes", SettingsFileName);
    }

    private static HeroAvatarRotationSettingsDocument NormalizeDocument(HeroAvatarRotationSettingsDocument? document)
    {
        var normalized = document ?? new HeroAvatarRotationSettingsDocument();
        // Zero or negative versions become SchemaVersion, while positive ones are kept.
        normalized.SchemaVersion = normalized.SchemaVersion <= 0 ? SchemaVersion : normalized.SchemaVersion;
        // For example, [" A ", "a", ""] becomes ["A"]: the blank entry is dropped, " A " is
        // trimmed, and "a" is a case-insensitive duplicate.
        normalized.GroupKeys = (normalized.GroupKeys ?? new List<string>())
            .Where(key => !string.IsNullOrWhiteSpace(key))
            .Select(key => key.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        return normalized;
    }
}

/// <summary>
/// YAML representation for hero avatar rotation settings.
/// </summary>
public sealed class HeroAvatarRotationSettingsDocument
{
    [YamlMember(Alias = "schemaVersion", Order = 1)]
    public int SchemaVersion { get; set; } = HeroAvatarRotationSettingsYamlStore.SchemaVersion;

    [YamlMember(Alias = "updatedAtUtc", Order = 2)]
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    [YamlMember(Alias = "groupKeys", Order = 3)]
    public List<string> GroupKeys { get; set; } = new();

    /// <summary>
    /// Left as read; normalization never changes it, and it defaults to false.
    /// </summary>
    [YamlMember(Alias = "allowRepeat", Order = 4)]
    public bool AllowRepeat { get; set; }
}
