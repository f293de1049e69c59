namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigSessionCreationOrderEntryDto
{
    [Id(0)] public string Kind { get; set; } = string.Empty;
    [Id(1)] public string? Id { get; set; }
    [Id(2)] public bool Visible { get; set; }
}
