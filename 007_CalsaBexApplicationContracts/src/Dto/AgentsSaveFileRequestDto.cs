namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AgentsSaveFileRequestDto
{
    [Id(0)] public string? Pattern { get; set; }
}
