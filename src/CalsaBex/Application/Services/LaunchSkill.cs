namespace CalsaBex.Application.Services;

/// <summary>
/// A skill chosen for one agent CLI launch: its slug, its folder on disk and a fingerprint of its
/// contents, so a staged copy is rebuilt when the contents change under the same slug.
/// </summary>
public sealed record LaunchSkill(string Slug, string Path, string Fingerprint)
{
    /// <summary>
    /// Throws when a skill folder lies outside the catalog root, so staging never links or copies
    /// folders from elsewhere on disk.
    /// </summary>
    public static void RequireUnderCatalogRoot(IReadOnlyList<LaunchSkill> skills, string catalogRoot)
    {
        var root = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(catalogRoot));
        foreach (var skill in skills)
        {
            var relative = System.IO.Path.GetRelativePath(root, System.IO.Path.GetFullPath(skill.Path));
            if (relative == "." || relative == ".." || relative.StartsWith(".." + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal) || System.IO.Path.IsPathRooted(relative))
            {
                throw new InvalidOperationException($"Skill '{skill.Slug}' at '{skill.Path}' is not inside the catalog root '{catalogRoot}'.");
            }
        }
    }
}
