namespace TallaTia.Libs.Git;

/// <summary>
/// Controls repository-tree scanning behavior.
/// </summary>
public sealed record GitScanOptions(int MaxDepth = 3, bool ExcludeHidden = true, IReadOnlyCollection<string>?  ExcludePatterns = null, int MaxFoldersPerLevel = 1000);
