/*
 * Defines Orleans-serializable DTOs for a promotion item and its optional image. Every item field
 * is nullable, so consumers must handle missing values.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Image rattachée à un item de promotion.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.PromoteImageDto")]
public class PromoteImageDto
{
    [Id(0)]
    public string? Url { get; set; }

    /// <summary>
    /// Width and Height are non-nullable ints, so an unset size reads as 0, not null.
    /// </summary>
    [Id(1)]
    public int Width { get; set; }

    [Id(2)]
    public int Height { get; set; }
}

/// <summary>
/// Item de promotion.
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.PromoteItemDto")]
public class PromoteItemDto
{
    [Id(0)]
    public string? Id { get; set; }

    [Id(1)]
    public string? Title { get; set; }

    [Id(2)]
    public string? Description { get; set; }

    [Id(3)]
    public string? CtaLabel { get; set; }

    [Id(4)]
    public string? Link { get; set; }

    [Id(5)]
    public PromoteImageDto? Image { get; set; }
}
