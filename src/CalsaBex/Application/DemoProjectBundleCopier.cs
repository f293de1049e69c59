namespace CalsaBex.Application;

/// <summary>
/// Copies the bundled demo project into its target folder, keeping the folder layout. Existing
/// files are never overwritten; the caller only copies into a missing or empty folder.
/// </summary>
internal static class DemoProjectBundleCopier
{
    public static void CopyBundle(string bundledDirectory, string targetDirectory)
    {
        Directory.CreateDirectory(targetDirectory);
        foreach (var file in Directory.EnumerateFiles(bundledDirectory))
        {
            File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)));
        }

        foreach (var directory in Directory.EnumerateDirectories(bundledDirectory))
        {
            CopyBundle(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)));
        }
    }
}
