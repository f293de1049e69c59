using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ListScheduledPlansRequest
{
    [Id(0)] public bool HasProjectId { get; set; }
    [Id(1)] public string ProjectId { get; set; } = string.Empty;
}
