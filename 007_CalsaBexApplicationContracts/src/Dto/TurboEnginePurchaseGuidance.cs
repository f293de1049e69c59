namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class TurboEnginePurchaseGuidance
{
    [Id(0)] public string PurchaseState { get; set; } = string.Empty;
}
