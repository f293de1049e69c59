/*
 * Carries avatar id strings for a reorder; Required rejects only null, not an empty list.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class ReorderSharedCustomAvatarsDto
{
    [Required]
    public List<string> AvatarIds { get; set; } = new();
}
