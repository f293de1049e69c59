namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class FrontendConfigStatusBarScrollDto
{
    [Id(0)] public bool Enabled { get; set; }
    [Id(1)] public FrontendConfigStatusBarScrollSourcesDto Sources { get; set; }
}
