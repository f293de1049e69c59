using TallaTia.Libs.Skills.Discovery;

namespace CalsaBex.Application.Services;

/// <summary>
/// Scans a user skill base recursively for skill folders, leaving out the folders the user excluded.
/// </summary>
public interface ISkillBaseScanner
{
    SkillFolderScanResult Scan(
        string baseFolder,
        IReadOnlyCollection<string> excludedFolders,
        CancellationToken cancellationToken = default);

    SkillBaseScanOutcome ScanWithIssues(
        string baseFolder,
        IReadOnlyCollection<string> excludedFolders,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// A skill base scan: the skills found plus the folders that could not be read (paths relative to the base).
/// </summary>
public sealed record SkillBaseScanOutcome(SkillFolderScanResult Result, IReadOnlyList<SkillBaseScanIssue> Issues);

/// <summary>
/// A folder of a skill base that could not be scanned; <see cref="Code"/> is one of the UserSkillBaseScanIssueCodes.
/// </summary>
public sealed record SkillBaseScanIssue(string Path, string Code);
