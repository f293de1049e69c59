/*
 * Options under the SeedProjects section name: a list of name, path and description records, empty
 * by default.
 */
namespace CalsaBex.Data.Relational;

public class SeedProjectOptions
{
    public const string SectionName = "SeedProjects";

    public List<SeedProjectEntry> Projects { get; set; } = new();
}

public record SeedProjectEntry(string Name, string Path, string Description);
