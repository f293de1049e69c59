namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Stable HTTP error codes for GitHub authenticated API proxy.
/// Renderer branches on these strings, NOT on .NET exception message text.
/// </summary>
public static class GitHubAuthErrorCodes
{
    /// <summary>
    /// Each value is a wire string the renderer compares verbatim, so the values must not be
    /// reworded.
    /// </summary>
    public const string GhNotInstalled = "gh_not_installed";
    public const string GhNotLoggedIn = "gh_not_logged_in";
    public const string GhCommandFailed = "gh_command_failed";
    public const string GitHubUserLookupFailed = "github_user_lookup_failed";
}
