/*
 * Serializable request that sets a task source's enabled flag.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroTaskSourceEnabledRequestDto
{
    [Id(0)] public bool Enabled { get; set; }
}
