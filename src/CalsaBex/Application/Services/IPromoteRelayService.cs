/*
 * Fetches promotes for an optional locale, and fetches one image by key with a nullable result.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public interface IPromoteRelayService
{
    Task<PromotesResponseDto> GetPromotesAsync(string? locale, CancellationToken cancellationToken = default);

    Task<PromoteImageFile?> GetImageAsync(string key, CancellationToken cancellationToken = default);
}
