/*
 * Filter and paging input for the marketplace list, where DataAnnotations limit text lengths and
 * page ranges.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class SoulMarketplaceListQueryDto
{
    [StringLength(200)]
    public string? Query { get; set; }

    [StringLength(100)]
    public string? StyleType { get; set; }

    /// <summary>
    /// A page number from 1 to 10000 passes validation, and the default is 1.
    /// </summary>
    [Range(1, 10000)]
    public int PageNumber { get; set; } = 1;

    /// <summary>
    /// The default of 24 items per page lies inside the allowed 1 to 100.
    /// </summary>
    [Range(1, 100)]
    public int PageSize { get; set; } = 24;
}
