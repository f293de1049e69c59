/*
 * Exposes GitHub authentication status and a token response to application callers, with each call
 * optionally cancellable.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface IGitHubAuthAppService
{
    Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default);
    Task<GitHubAuthTokenResponse> GetTokenAsync(CancellationToken cancellationToken = default);
}
