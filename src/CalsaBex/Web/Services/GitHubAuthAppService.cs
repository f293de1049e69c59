using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Web.Services;

/// <summary>
/// Public GitHub auth seam over the GitHub CLI auth service.
/// </summary>
public sealed class GitHubAuthAppService(IGitHubCliAuthService gitHubCliAuth) : IGitHubAuthAppService
{
    public Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default)
        => gitHubCliAuth.GetStatusAsync(cancellationToken);

    public Task<GitHubAuthTokenResponse> GetTokenAsync(CancellationToken cancellationToken = default)
        => gitHubCliAuth.GetSessionTokenAsync(cancellationToken);
}
