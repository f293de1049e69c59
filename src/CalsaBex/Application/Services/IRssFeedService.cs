/*
 * Contract for asynchronously fetching RSS feed items; maxItems is optional, and null leaves the
 * item count up to the implementation.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public interface IRssFeedService
{
    Task<RssFeedResponseDto> GetFeedItemsAsync(
        int? maxItems = null,
        CancellationToken cancellationToken = default);
}
