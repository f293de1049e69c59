namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// Path and size of the runtime database; the nested PathInfo defaults to an empty path so it is
/// never null.
/// </summary>
public class DatabaseInfoDto
{
    public PathInfo Runtime { get; set; } = new();
    public sealed class PathInfo
    {
        public string Path { get; set; } = "";
        public long SizeBytes { get; set; }
    }
}
