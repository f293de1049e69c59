namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Path and size of the runtime database; the nested PathInfo defaults to an empty path so it is
/// never null.
/// </summary>
public class DatabaseInfoDto
{
    public PathInfo Runtime { get; set; } = new();
    public string ActiveSaveId { get; set; } = "";
    public string SavesRootPath { get; set; } = "";
    public string SystemDataRootPath { get; set; } = "";
    public string DatabasePath { get; set; } = "";
    public string ActiveSaveConfigRootPath { get; set; } = "";
    public string DatabaseType { get; set; } = "";
    public long SizeBytes { get; set; }
    public string FormattedSize { get; set; } = "";
    public int ArchivedSessionCount { get; set; }
    public sealed class PathInfo
    {
        public string Path { get; set; } = "";
        public long SizeBytes { get; set; }
    }
}
