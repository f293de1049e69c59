namespace TallaTia.Libs.Skills.Discovery;

/// <summary>Lists the skills held in a folder.</summary>
public interface ISkillFolderScanner
{
    SkillFolderScanResult Scan(string folderPath, CancellationToken cancellationToken = default);

    Task<SkillFolderScanResult> ScanAsync(string folderPath, CancellationToken cancellationToken = default);
}
