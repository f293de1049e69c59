using CalsaBex.Application.Contracts.Dto;
using System.Security.Cryptography;
using System.Text;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace CalsaBex.Application.Services;

/// <summary>
/// The <c>.tallatia/prompts/index.yaml</c> document: the prompt entries remembered at the last
/// save or sync, keyed by file name, and the scenario collections.
/// </summary>
internal sealed class ProjectPromptIndexFile
{
    private static readonly IDeserializer YamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    private static readonly ISerializer YamlSerializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();

    private static readonly UTF8Encoding Utf8NoBom = new(false);

    public string? UpdatedAt { get; set; }

    public List<ProjectPromptIndexCollection> Collections { get; set; } = [];

    public Dictionary<string, ProjectPromptIndexEntry> Prompts { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Lowercase hex SHA-256 of the raw bytes.</summary>
    public static string ComputeHash(byte[] bytes)
    {
        return Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
    }

    /// <summary>
    /// Reads the index file: "none" with an empty hash when it is absent, "invalid" with the
    /// file hash when it cannot be parsed, else "ok".
    /// </summary>
    public static ProjectPromptIndexReadResult Read(string path)
    {
        if (!File.Exists(path))
        {
            return new ProjectPromptIndexReadResult(ProjectPromptIndexStates.None, new ProjectPromptIndexFile(), string.Empty, null);
        }

        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return ProjectPromptIndexReadResult.Invalid(string.Empty, ex.Message);
        }

        var hash = ComputeHash(bytes);
        try
        {
            var text = ProjectPromptLibraryService.DecodeText(bytes);
            var index = YamlDeserializer.Deserialize<ProjectPromptIndexFile?>(text) ?? new ProjectPromptIndexFile();
            index.Collections ??= [];
            foreach (var collection in index.Collections)
            {
                collection.Prompts ??= [];
            }

            index.Prompts = new Dictionary<string, ProjectPromptIndexEntry>(
                index.Prompts ?? [],
                StringComparer.OrdinalIgnoreCase);
            return new ProjectPromptIndexReadResult(ProjectPromptIndexStates.Ok, index, hash, null);
        }
        catch (YamlException ex)
        {
            return ProjectPromptIndexReadResult.Invalid(hash, ex.Message);
        }
    }

    /// <summary>Serializes the index and swaps it in atomically.</summary>
    public static void Write(string path, ProjectPromptIndexFile index)
    {
        var yaml = YamlSerializer.Serialize(index).TrimEnd() + Environment.NewLine;
        WriteAtomically(path, Utf8NoBom.GetBytes(yaml));
    }

    /// <summary>
    /// Writes to a uniquely named temporary file next to the target and then moves it over the
    /// target, so readers never see a half-written file.
    /// </summary>
    public static void WriteAtomically(string path, byte[] bytes)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        File.WriteAllBytes(temporaryPath, bytes);
        try
        {
            File.Move(temporaryPath, path, overwrite: true);
        }
        catch
        {
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }

            throw;
        }
    }
}

/// <summary>A prompt file as the index remembers it.</summary>
internal sealed class ProjectPromptIndexEntry
{
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Version { get; set; }
    public long Size { get; set; }
    public string Sha256 { get; set; } = string.Empty;
    public string? ModifiedAt { get; set; }
}

/// <summary>A scenario collection: an ordered list of prompt file names.</summary>
internal sealed class ProjectPromptIndexCollection
{
    public string Id { get; set; } = string.Empty;
    public string? Title { get; set; }
    public string? Description { get; set; }
    public List<string> Prompts { get; set; } = [];
}
