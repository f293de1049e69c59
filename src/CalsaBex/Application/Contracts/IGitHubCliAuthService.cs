using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Internal GitHub auth seam.
/// </summary>
public interface IGitHubCliAuthService
{
    Task<GitHubAuthStatusResponse> GetStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Server-memory-only token intended for outbound GitHub API requests.
    /// Must never be returned through API responses.
    /// Null/whitespace means no usable token is available.
    /// </summary>
    Task<GitHubAuthTokenResponse> GetSessionTokenAsync(CancellationToken cancellationToken = default);
}
