/*
 * Holds five settable properties: four strings that start empty instead of null, and an optional
 * icon.
 */
namespace CalsaBex.Web.Controllers;

public class MonoSpecsRepositoryDto
{
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string? Icon { get; set; }
}
