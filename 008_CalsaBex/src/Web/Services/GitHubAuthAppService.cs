using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

/// <summary>
/// Public GitHub auth seam over the GitHub CLI auth service. The session token that service reads
/// stays on the server: the token response handed out carries everything but the token itself.
/// </summary>
public sealed class GitHubAuthAppService(IGitHubCliAuthService gitHubCliAuth) : IGitHubAuthAppService
{
    public Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default)
        => gitHubCliAuth.GetStatusAsync(cancellationToken);

    public async Task<GitHubAuthTokenResponse> GetTokenAsync(CancellationToken cancellationToken = default)
    {
        var response = await gitHubCliAuth.GetSessionTokenAsync(cancellationToken);
        response.AccessToken = string.Empty;
        return response;
    }
}
