namespace CalsaBex.Models;

/// <summary>
/// A repository a session may work in, by its path in the project, with the access it is given
/// ("read" or "write").
/// </summary>
public sealed class TargetRepositoryDto
{
    public string Path { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public string AccessType { get; set; } = string.Empty;
}
