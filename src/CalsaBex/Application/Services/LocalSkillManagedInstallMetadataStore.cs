/*
 * Reads and writes a schema-versioned JSON record, named by MetadataFileName, in a skill's folder.
 * It uses the web serializer defaults (camelCase names, case-insensitive reading) and indented
 * output. The inventory listing reads it, and an install writes it from the normalized request.
 */
using System.Text.Json;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps the managed-install record of a skill as a JSON file inside the skill's own folder.
/// Reading or writing never throws: an unreadable or foreign file reads as no record, and a failed
/// write reports false.
/// </summary>
public sealed class LocalSkillManagedInstallMetadataStore : ILocalSkillManagedInstallMetadataStore
{
    internal const string MetadataFileName = ".managed-install.json";
    /// <summary>
    /// A record with any other schema version reads as no record, so a file from an older or newer
    /// layout is ignored rather than misread.
    /// </summary>
    internal const int SchemaVersion = 1;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public LocalSkillManagedInstallMetadata? TryRead(string skillDirectoryPath)
    {
        try
        {
            var path = Path.Combine(skillDirectoryPath, MetadataFileName);
            if (!File.Exists(path))
            {
                return null;
            }

            var metadata = JsonSerializer.Deserialize<LocalSkillManagedInstallMetadata>(File.ReadAllText(path), JsonOptions);
            // A record counts only when its version matches and SkillId is not blank. A JSON
            // "null" body also yields null here.
            return metadata is { SchemaVersion: SchemaVersion } && !string.IsNullOrWhiteSpace(metadata.SkillId) ? metadata : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
        {
            return null;
        }
    }

    public bool TryWrite(string skillDirectoryPath, NormalizedSkillInstallRequest request, DateTimeOffset recordedAtUtc)
    {
        try
        {
            // The skill folder is never created here, so a write into a missing folder reports
            // false.
            if (!Directory.Exists(skillDirectoryPath))
            {
                return false;
            }

            var metadata = new LocalSkillManagedInstallMetadata(
                SchemaVersion,
                request.SkillId,
                request.Source,
                request.SkillSlug,
                request.Version,
                request.NormalizedSkillKey,
                request.InstallReference,
                recordedAtUtc);
            // Any existing record is overwritten in full with the new request and timestamp.
            File.WriteAllText(Path.Combine(skillDirectoryPath, MetadataFileName), JsonSerializer.Serialize(metadata, JsonOptions));
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return false;
        }
    }
}
