namespace CalsaBex.Web.Controllers;

/// <summary>
/// GitHub CLI (gh) 鉴权相关接口返回体中 <c>errorCode</c> 字段的取值。
/// </summary>
public static class GitHubAuthErrorCodes
{
    /// <summary>
    /// These strings are part of the response contract; clients match on the exact values.
    /// </summary>
    public const string GhNotInstalled = "gh_not_installed";
    public const string GhNotLoggedIn = "gh_not_logged_in";
    public const string GhCommandFailed = "gh_command_failed";
    public const string GitHubUserLookupFailed = "github_user_lookup_failed";
}
