/*
 * Serializable response whose only field is a Guid identifier.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CalreroInputMessageResponseDto
{
    [Id(0)] public Guid Id { get; set; }
}
