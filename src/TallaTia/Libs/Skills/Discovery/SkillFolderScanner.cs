using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace TallaTia.Libs.Skills.Discovery;

/// <summary>
/// Finds the skills directly inside a folder: every child folder (hidden ones and links excepted) that holds a
/// SKILL.md file. Nested folders are not searched.
/// </summary>
public sealed class SkillFolderScanner : ISkillFolderScanner
{
    public const string SkillFileName = "SKILL.md";
    internal const int MaxSkills = 500;

    // The front matter of a SKILL.md is read only up to this size; a longer file is still a skill.
    private const int MaxFrontMatterBytes = 64 * 1024;

    private static readonly IDeserializer FrontMatterReader = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

    public SkillFolderScanResult Scan(string folderPath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folderPath);
        cancellationToken.ThrowIfCancellationRequested();
        var root = System.IO.Path.GetFullPath(folderPath);
        if (!Directory.Exists(root))
        {
            return SkillFolderScanResult.Failed(SkillFolderScanFailure.FolderNotFound);
        }

        List<string> children;
        try
        {
            children = Directory.EnumerateDirectories(root).ToList();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return SkillFolderScanResult.Failed(SkillFolderScanFailure.FolderUnreadable);
        }

        children.Sort(StringComparer.Ordinal);
        var skills = new List<DiscoveredSkill>();
        var truncated = false;
        foreach (var child in children)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var slug = System.IO.Path.GetFileName(child);
            var skillFile = System.IO.Path.Combine(child, SkillFileName);
            if (slug.StartsWith('.') || IsLink(child) || !File.Exists(skillFile))
            {
                continue;
            }

            if (skills.Count == MaxSkills)
            {
                truncated = true;
                break;
            }

            skills.Add(new DiscoveredSkill(slug, child, HasValidFrontMatter(skillFile)));
        }

        return new SkillFolderScanResult(skills, truncated);
    }

    public Task<SkillFolderScanResult> ScanAsync(string folderPath, CancellationToken cancellationToken = default)
        => Task.Run(() => Scan(folderPath, cancellationToken), cancellationToken);

    /// <summary>The file opens with "---", a YAML block with non-blank name and description, and a closing "---".</summary>
    internal static bool HasValidFrontMatter(string skillFile)
    {
        string text;
        try
        {
            using var reader = new StreamReader(skillFile);
            var buffer = new char[MaxFrontMatterBytes];
            text = new string(buffer, 0, reader.ReadBlock(buffer, 0, buffer.Length));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }

        var lines = text.Replace("\r\n", "\n").Split('\n');
        if (lines.Length == 0 || lines[0].Trim() != "---")
        {
            return false;
        }

        var end = Array.FindIndex(lines, 1, line => line.Trim() == "---");
        if (end < 0)
        {
            return false;
        }

        try
        {
            var fields = FrontMatterReader.Deserialize<Dictionary<string, object?>>(string.Join('\n', lines[1..end]));
            return fields is not null
                && fields.TryGetValue("name", out var name) && !string.IsNullOrWhiteSpace(name?.ToString())
                && fields.TryGetValue("description", out var description) && !string.IsNullOrWhiteSpace(description?.ToString());
        }
        catch (YamlException)
        {
            return false;
        }
    }

    private static bool IsLink(string folder)
    {
        try
        {
            return new DirectoryInfo(folder).LinkTarget is not null;
        }
        catch (IOException)
        {
            return true;
        }
    }
}
