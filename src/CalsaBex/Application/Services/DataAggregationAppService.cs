using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Microsoft.Extensions.Caching.Memory;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Aggregates the dashboard data: every project as the project service reads it, with metadata on
/// when and from how many projects it was built. The result is kept for a short time unless a
/// refresh is forced.
/// </summary>
public sealed class DataAggregationAppService(IProjectAppService projectAppService, IMemoryCache cache)
    : ApplicationService, IDataAggregationAppService
{
    private const string CacheKey = "DataAggregation";
    private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);

    public async Task<DataAggregationResponseDto> GetAggregatedDataAsync(bool forceRefresh = false)
    {
        if (!forceRefresh && cache.TryGetValue(CacheKey, out DataAggregationResponseDto? cached) && cached is not null)
        {
            return cached;
        }

        var projects = await projectAppService.GetListAsync(new PagedAndSortedResultRequestDto { MaxResultCount = int.MaxValue });
        var response = new DataAggregationResponseDto
        {
            Projects = projects.Items.ToList(),
            Metadata = new AggregationMetadataDto
            {
                Timestamp = DateTime.UtcNow,
                TotalProjects = projects.Items.Count,
                TotalRepositories = projects.Items.Sum(project => project.SubRepositories.Count)
            }
        };
        cache.Set(CacheKey, response, CacheDuration);
        return response;
    }
}
