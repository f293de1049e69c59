/*
 * Carries a request to apply avatar assignments to one or more group keys, with validation
 * requiring one to a hundred assignments.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class ApplyHeroAvatarRotationDto
{
    [Required]
    [MinLength(1)]
    public List<string> GroupKeys { get; set; } = new();

    public bool AllowRepeat { get; set; }

    [Required]
    [MinLength(1)]
    [MaxLength(100)]
    public List<HeroAvatarAssignmentDto> Assignments { get; set; } = new();
}
