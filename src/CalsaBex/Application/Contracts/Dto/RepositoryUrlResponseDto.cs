/*
 * Response shape holding one nullable repository URL string.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class RepositoryUrlResponseDto
{
    public string? RepositoryUrl { get; set; }
}
