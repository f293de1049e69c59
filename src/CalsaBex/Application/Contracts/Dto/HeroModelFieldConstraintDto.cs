/*
 * One constraint on a keyed field: required and read-only flags plus a description.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class HeroModelFieldConstraintDto
{
    public string Key { get; set; } = string.Empty;

    public bool IsRequired { get; set; }

    public bool IsReadOnly { get; set; }

    public string Description { get; set; }
}
