/*
 * Detects a default Git identity asynchronously and returns a nullable result.
 */
#pragma warning disable CS8618
#nullable disable

namespace CalsaBex.Application.Services;

public interface IGitDefaultIdentityDetector
{
    Task<GitDefaultIdentity?> DetectAsync(CancellationToken cancellationToken = default);
}
