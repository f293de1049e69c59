/*
 * Request for creating a project: a required name and path within length limits, plus an optional
 * description.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class CreateProjectDto
{
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    [Required]
    [StringLength(1000)]
    public string Path { get; set; } = string.Empty;

    [StringLength(1000)]
    public string? Description { get; set; }
}
