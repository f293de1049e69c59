/*
 * Resolves the default Git config profile asynchronously. The result is nullable, so callers must
 * handle a missing profile.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application.Services;

public interface IDefaultGitProfileResolver
{
    Task<GitConfigProfileDto?> ResolveAsync(CancellationToken cancellationToken = default);
}
