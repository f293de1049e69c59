/*
 * Serializable search request whose only field is an optional pattern.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class AgentsSearchRequestDto
{
    [Id(0)] public string? Pattern { get; set; }
}
