/*
 * Picks the first path, in list order, whose file name without extension begins with kiro-cli,
 * ignoring case. It returns null when no path matches and throws on a null list.
 */
namespace CalsaBex.Web.Services;

/// <summary>
/// Shared executable-selection policy for Kiro status and ACP runtime.
/// </summary>
internal static class KiroExecutablePathPolicy
{
    public static string? SelectPreferredPath(IReadOnlyList<string> executablePaths)
    {
        ArgumentNullException.ThrowIfNull(executablePaths);

        return executablePaths.FirstOrDefault(static path =>
        {
            // The extension is stripped, so kiro-cli and kiro-cli.exe both match.
            var fileName = Path.GetFileNameWithoutExtension(path);
            return !string.IsNullOrWhiteSpace(fileName) &&
                   fileName.StartsWith("kiro-cli", StringComparison.OrdinalIgnoreCase);
        });
    }
}
