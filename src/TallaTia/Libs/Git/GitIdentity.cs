/*
 * Holds a git name and email, each with a config scope; it counts as complete only when both are
 * non-blank.
 */
namespace TallaTia.Libs.Git;

public sealed record GitIdentity(
    string? Name,
    GitConfigScope NameScope,
    string? Email,
    GitConfigScope EmailScope)
{
    public bool IsComplete => !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Email);
}
