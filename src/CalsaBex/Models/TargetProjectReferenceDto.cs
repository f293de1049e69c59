namespace CalsaBex.Models;

/// <summary>
/// Another project a session may reach: the whole project, a list of its repositories, or a
/// select-all scope over them.
/// </summary>
public sealed class TargetProjectReferenceDto
{
    public Guid ProjectId { get; set; }
    /// <summary>
    /// Blank means write access.
    /// </summary>
    public string? AccessType { get; set; }
    public List<TargetProjectRepositoryDto>? Repositories { get; set; }
    public TargetRepositoryScopeDto? RepositoryScope { get; set; }
}

public sealed class TargetProjectRepositoryDto
{
    public string? Path { get; set; }
    public string AccessType { get; set; } = string.Empty;
}
