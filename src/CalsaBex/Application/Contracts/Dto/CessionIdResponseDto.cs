/*
 * Response carrying a single required cession id string.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class CessionIdResponseDto
{
    [Required]
    public string CessionId { get; set; } = string.Empty;
}
