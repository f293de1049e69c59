/*
 * Carries a purchase state string and a store URL for Turbo Engine purchase guidance.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TurboEnginePurchaseGuidanceDto
{
    [Id(0)] public string PurchaseState { get; set; } = string.Empty;
    [Id(1)] public string StoreUrl { get; set; } = string.Empty;
}
