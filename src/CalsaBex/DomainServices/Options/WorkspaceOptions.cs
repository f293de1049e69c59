/*
 * Workspace settings bound from the "Workspace" section; auto-creation defaults to on.
 */
namespace CalsaBex.DomainServices.Options;

public class WorkspaceOptions
{
    public const string SectionName = "Workspace";
    public string? WorkspaceRoot { get; set; }
    public bool AutoCreateDirectory { get; set; } = true;
}
