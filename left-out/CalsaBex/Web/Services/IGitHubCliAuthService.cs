/*
 * Declares the cancellable asynchronous queries for gh CLI authentication status and for the
 * current session token.
 */
using CalsaBex.Web.Controllers;

namespace CalsaBex.Web.Services;

/// <summary>
/// GitHub CLI (gh) 鉴权服务：查询鉴权状态与当前会话令牌。
/// </summary>
public interface IGitHubCliAuthService
{
    Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<GitHubAuthTokenResponse> GetSessionTokenAsync(CancellationToken cancellationToken = default);
}
