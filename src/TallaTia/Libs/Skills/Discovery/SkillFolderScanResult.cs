namespace TallaTia.Libs.Skills.Discovery;

/// <summary>Why a folder could not be scanned.</summary>
public enum SkillFolderScanFailure
{
    FolderNotFound = 1,
    FolderUnreadable = 2
}

/// <summary>
/// A skill folder: <see cref="Slug"/> is the folder name. It <see cref="IsLoadable"/> when its SKILL.md opens with
/// a front matter block that names the skill and describes it.
/// </summary>
public sealed record DiscoveredSkill(string Slug, string Path, bool IsLoadable);

/// <summary>
/// The skills found in a folder, in name order. <see cref="Truncated"/> when the scan stopped at its limit;
/// <see cref="Failure"/> is set, and <see cref="Skills"/> empty, when the folder could not be read.
/// </summary>
public sealed class SkillFolderScanResult
{
    public SkillFolderScanResult(IReadOnlyList<DiscoveredSkill> skills, bool truncated = false, SkillFolderScanFailure? failure = null)
    {
        Skills = skills ?? throw new ArgumentNullException(nameof(skills));
        Truncated = truncated;
        Failure = failure;
    }

    public IReadOnlyList<DiscoveredSkill> Skills { get; }

    public bool Truncated { get; }

    public SkillFolderScanFailure? Failure { get; }

    public bool Succeeded => Failure is null;

    public static SkillFolderScanResult Failed(SkillFolderScanFailure failure) => new([], failure: failure);
}
