/*
 * Carries one keyed field rule with required and read-only flags; data annotations limit Key to
 * 200 and Description to 1000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Configuration;

public class HeroModelFieldConstraintConfiguration
{
    [Required]
    [StringLength(200)]
    public string Key { get; set; } = string.Empty;

    public bool IsRequired { get; set; }

    public bool IsReadOnly { get; set; }

    [StringLength(1000)]
    public string? Description { get; set; }
}
