/*
 * Builds browser launch URLs for a code-server from a launch context, a target path and an
 * optional language. Each public builder puts its target under its own query key (file, folder or
 * workspace), beside the connection token and language, and then passes the set to
 * AppendQueryString. Windows drive paths are rewritten into a slash-separated form whose slashes
 * survive encoding, while any other path is escaped in full. Null or blank values are dropped, so
 * a missing token or language leaves no empty key in the URL.
 */
using System.Text;

namespace CalsaBex.DomainServices;

internal static class VsCodeServerLaunchUrlBuilder
{
    public static string BuildFileLaunchUrl(
        VsCodeServerLaunchContext context,
        string filePath,
        string? language)
    {
        return AppendQueryString(
            context.BaseUrl,
            new Dictionary<string, QueryStringParameter>
            {
                ["file"] = CreateLaunchTargetParameter(
                    filePath,
                    treatAsDirectory: false),
                ["tkn"] = new(context.ConnectionToken),
                ["vscode-lang"] = new(language)
            });
    }

    public static string BuildFolderLaunchUrl(
        VsCodeServerLaunchContext context,
        string folderPath,
        string? language)
    {
        return AppendQueryString(
            context.BaseUrl,
            new Dictionary<string, QueryStringParameter>
            {
                ["folder"] = CreateLaunchTargetParameter(
                    folderPath,
                    treatAsDirectory: true),
                ["tkn"] = new(context.ConnectionToken),
                ["vscode-lang"] = new(language)
            });
    }

    /// <summary>
    /// Workspace paths are normalized the same way as file paths, so no trailing slash is forced.
    /// </summary>
    public static string BuildWorkspaceLaunchUrl(
        VsCodeServerLaunchContext context,
        string workspacePath,
        string? language)
    {
        return AppendQueryString(
            context.BaseUrl,
            new Dictionary<string, QueryStringParameter>
            {
                ["workspace"] = CreateLaunchTargetParameter(
                    workspacePath,
                    treatAsDirectory: false),
                ["tkn"] = new(context.ConnectionToken),
                ["vscode-lang"] = new(language)
            });
    }

    /// <summary>
    /// Only a path recognised as a Windows drive path gets the normalized form with slashes kept;
    /// anything else, such as "/home/u/repo", is passed on as is and escaped completely.
    /// </summary>
    private static QueryStringParameter CreateLaunchTargetParameter(string path, bool treatAsDirectory)
    {
        return TryNormalizeWindowsBrowserPath(path, treatAsDirectory, out var browserPath)
            ? new QueryStringParameter(browserPath, PreserveForwardSlashes: true)
            : new QueryStringParameter(path);
    }

    private static bool TryNormalizeWindowsBrowserPath(
        string path,
        bool treatAsDirectory,
        out string browserPath)
    {
        browserPath = string.Empty;
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Trimming comes before the drive check, so " c:\repo " is still recognised.
        var trimmed = path.Trim();
        if (!IsWindowsDriveAbsolutePath(trimmed))
        {
            return false;
        }

        // Example: "c:\repo\src" gives drive 'C' and remainder "repo/src", which becomes
        // "/C:/repo/src". TrimStart keeps "C:\\repo" from producing a doubled slash.
        var driveLetter = char.ToUpperInvariant(trimmed[0]);
        var remainder = trimmed[2..].Replace('\\', '/').TrimStart('/');

        var normalized = new StringBuilder()
            .Append('/')
            .Append(driveLetter)
            .Append(':');

        if (!string.IsNullOrEmpty(remainder))
        {
            normalized.Append('/').Append(remainder);
        }

        // "C:\" leaves an empty remainder, so the result is "/C:"; as a directory it becomes
        // "/C:/". A folder given as "C:\repo\" already ends in '/' and gets no second one.
        if (treatAsDirectory && normalized[^1] != '/')
        {
            normalized.Append('/');
        }

        browserPath = normalized.ToString();
        return true;
    }

    /// <summary>
    /// A letter, a colon and a separator are all required, so "C:" alone or the drive-relative
    /// "C:repo" fall back to the raw path.
    /// </summary>
    private static bool IsWindowsDriveAbsolutePath(string path)
    {
        return path.Length >= 3 &&
               char.IsAsciiLetter(path[0]) &&
               path[1] == ':' &&
               (path[2] == '\\' || path[2] == '/');
    }

    /// <summary>
    /// If every value is blank, the base URL is returned unchanged. Otherwise the query is joined
    /// with '&amp;' if the base already holds a '?', and with '?' if it does not.
    /// </summary>
    private static string AppendQueryString(
        string baseUrl,
        IReadOnlyDictionary<string, QueryStringParameter> parameters)
    {
        var query = string.Join(
            "&",
            parameters
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Value.Value))
                .Select(pair => $"{Uri.EscapeDataString(pair.Key)}={EncodeQueryValue(pair.Value)}"));
        if (string.IsNullOrWhiteSpace(query))
        {
            return baseUrl;
        }

        return baseUrl.Contains('?', StringComparison.Ordinal)
            ? $"{baseUrl}&{query}"
            : $"{baseUrl}?{query}";
    }

    /// <summary>
    /// EscapeDataString also encodes '/', so slashes are restored afterwards: "/C:/repo" becomes
    /// "%2FC%3A%2Frepo" and then "/C%3A/repo". The colon stays encoded.
    /// </summary>
    private static string EncodeQueryValue(QueryStringParameter parameter)
    {
        var encoded = Uri.EscapeDataString(parameter.Value);
        return parameter.PreserveForwardSlashes
            ? encoded.Replace("%2F", "/", StringComparison.Ordinal)
            : encoded;
    }

    /// <summary>
    /// PreserveForwardSlashes defaults to false, so token and language values are always escaped in
    /// full.
    /// </summary>
    private readonly record struct QueryStringParameter(
        string Value,
        bool PreserveForwardSlashes = false);
}
