using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Réponse renvoyée par le service : la liste est initialisée à une séquence vide (et non null).
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Application.Contracts.Dto.PromotesResponseDto")]
public class PromotesResponseDto
{
    [Id(0)]
    public string? Locale { get; set; }

    [Id(1)]
    public string? UpdatedAt { get; set; }

    /// <summary>
    /// Initialisée vide par le constructeur, mais le setter public permet encore d'y affecter null.
    /// </summary>
    [Id(2)]
    public List<PromoteItemDto> Items { get; set; } = new();
}
