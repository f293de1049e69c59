/*
 * Turns each immediate subdirectory of a root into a DlcCandidate. Each candidate records which of
 * the manifest, files-manifest and grant files exist there and which DLLs sit at its top level.
 * Scan orders subdirectories by name, ignoring case, and returns an empty list when the root does
 * not exist.
 */
namespace CalsaBex.Dlc;

internal static class DlcDirectoryScanner
{
    private const string ManifestFileName = "dlc.json";
    private const string FilesManifestFileName = "manifest.files.json";
    /// <summary>
    /// Unlike the other file names, this one is internal, so code outside this class can refer to
    /// it.
    /// </summary>
    internal const string GrantFileName = "grant.json";

    public static IReadOnlyList<DlcCandidate> Scan(string rootDirectory)
    {
        if (!Directory.Exists(rootDirectory))
        {
            return [];
        }

        return Directory
            .GetDirectories(rootDirectory)
            .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
            .Select(CreateCandidate)
            .ToArray();
    }

    private static DlcCandidate CreateCandidate(string directoryPath)
    {
        // Only top-level DLLs are taken, and CalsaBex.Dlc.dll is never listed as package code.
        var assemblies = Directory
            .GetFiles(directoryPath, "*.dll", SearchOption.TopDirectoryOnly)
            .Where(path => !string.Equals(Path.GetFileName(path), "CalsaBex.Dlc.dll", StringComparison.OrdinalIgnoreCase))
            .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Each optional path is kept only if its file exists and is null otherwise, so consumers
        // must null-check it before reading.
        var manifestPath = Path.Combine(directoryPath, ManifestFileName);
        var filesManifestPath = Path.Combine(directoryPath, FilesManifestFileName);
        var grantPath = Path.Combine(directoryPath, GrantFileName);
        return new DlcCandidate(
            Path.GetFileName(directoryPath),
            directoryPath,
            File.Exists(manifestPath) ? manifestPath : null,
            File.Exists(filesManifestPath) ? filesManifestPath : null,
            File.Exists(grantPath) ? grantPath : null,
            assemblies);
    }
}

/// <summary>
/// Name is the directory's own name, not a value read from any manifest.
/// </summary>
internal sealed record DlcCandidate(
    string Name,
    string DirectoryPath,
    string? ManifestPath,
    string? FilesManifestPath,
    string? GrantEnvelopePath,
    IReadOnlyList<string> AssemblyPaths);
