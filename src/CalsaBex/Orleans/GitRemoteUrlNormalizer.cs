namespace CalsaBex.Orleans;

/// <summary>
/// Turns a git remote URL into the https address a browser can open, so one repository reached
/// over https or ssh yields the same entry.
/// </summary>
internal static class GitRemoteUrlNormalizer
{
    internal readonly record struct NormalizedGitRemote(string Url, string Host, bool IsGitHub);

    /// <summary>
    /// Accepts https/http, ssh:// and scp-like (git@host:owner/repo) remotes; credentials, ports
    /// and a trailing ".git" are dropped. Local paths, file:// remotes and remotes without a
    /// repository path give false.
    /// </summary>
    public static bool TryNormalize(string? remoteUrl, out NormalizedGitRemote remote)
    {
        remote = default;
        if (string.IsNullOrWhiteSpace(remoteUrl))
        {
            return false;
        }

        var value = remoteUrl.Trim();
        string host;
        string path;
        if (value.Contains("://", StringComparison.Ordinal))
        {
            if (!Uri.TryCreate(value, UriKind.Absolute, out var uri)
                || uri.Scheme is not ("https" or "http" or "ssh" or "git")
                || string.IsNullOrEmpty(uri.Host))
            {
                return false;
            }

            host = uri.Host;
            path = uri.AbsolutePath;
        }
        else
        {
            // scp-like syntax: [user@]host:owner/repo
            var colon = value.IndexOf(':');
            if (colon <= 0 || value.IndexOf('/') is var slash && slash >= 0 && slash < colon)
            {
                return false;
            }

            var authority = value[..colon];
            host = authority[(authority.LastIndexOf('@') + 1)..];
            path = value[(colon + 1)..];
        }

        path = path.Trim('/');
        if (path.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
        {
            path = path[..^4].TrimEnd('/');
        }

        if (host.Length == 0 || path.Length == 0)
        {
            return false;
        }

        host = host.ToLowerInvariant();
        remote = new NormalizedGitRemote(
            $"https://{host}/{path}",
            host,
            host is "github.com" or "www.github.com");
        return true;
    }
}
