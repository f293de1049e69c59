/*
 * Option values that name the two built-in skill modes, Packaged and Source.
 */
namespace CalsaBex.Application.Options;

public enum BuiltInSkillsMode
{
    Packaged,
    Source
}
