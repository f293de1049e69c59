/*
 * Request to execute a proposal, naming the hero by id.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ExecuteProposalRequestDto
{
    [Id(0)] public string HeroId { get; set; } = string.Empty;
}
