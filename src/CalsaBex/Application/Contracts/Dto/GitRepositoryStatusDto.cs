/*
 * Repository status with no fields. It serializes as an empty object.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitRepositoryStatusDto
{
}
