/*
 * Two repository counts for a MonoSpecs project: the total and how many are enabled.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsMetadataDto
{
    [Id(0)] public int TotalRepositories { get; set; }
    [Id(1)] public int EnabledCount { get; set; }
}
