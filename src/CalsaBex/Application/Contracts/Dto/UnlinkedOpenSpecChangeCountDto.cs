/*
 * Carries one count of unlinked open spec changes for Orleans serialization.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UnlinkedOpenSpecChangeCountDto
{
    [Id(0)] public int Count { get; set; }
}
