namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Where the active save's primary database lives, its type and size, and how many archived
/// sessions it holds.
/// </summary>
[GenerateSerializer]
public class DatabaseInfoDto
{
    [Id(0)] public string ActiveSaveId { get; set; } = string.Empty;
    [Id(1)] public string SavesRootPath { get; set; } = string.Empty;
    [Id(2)] public string SystemDataRootPath { get; set; } = string.Empty;
    [Id(3)] public string DatabasePath { get; set; } = string.Empty;
    [Id(4)] public string ActiveSaveConfigRootPath { get; set; } = string.Empty;
    [Id(5)] public string DatabaseType { get; set; } = string.Empty;
    [Id(6)] public long SizeBytes { get; set; }
    [Id(7)] public string FormattedSize { get; set; } = string.Empty;
    [Id(8)] public int ArchivedSessionCount { get; set; }
    [Id(9)] public PathInfo Runtime { get; set; } = new();

    /// <summary>A path and the size of what it holds; defaults to an empty path so it is never null.</summary>
    [GenerateSerializer]
    public sealed class PathInfo
    {
        [Id(0)] public string Path { get; set; } = string.Empty;
        [Id(1)] public long SizeBytes { get; set; }
    }
}
